/*
 * Specializes FileImageGatherers with a Halcon image save helper, and can optionally set the base
 * directory after construction.
 */
using Brarilia.Common;

namespace Brarilia.Halcon
{
    public class HcFileImageGatherers:FileImageGatherers
    {

        public HcFileImageGatherers():base(new HcImageSaveHelper())
        {
           
        }

        public HcFileImageGatherers(string baseDirectory):this()
        {
            BaseDirectory = baseDirectory;
        }


       

        
    }
}
