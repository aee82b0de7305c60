/*
 * Carries the tiled image in Data plus both source images, the right one as received, to
 * GrabImageCompleted subscribers.
 */
using HalconDotNet;

using Brarilia.Common;

using System.Windows.Forms;

namespace Brarilia.Halcon
{
    public class HorizontalImageConcatedEventArgs : WorkCompletedEventArgs<object>
    {
        /// <summary>
        /// 左侧图
        /// </summary>
        public HImage Image1 { get; set; }

        /// <summary>
        /// 右侧图(未平移)
        /// </summary>
        public HImage Image2 { get; set; }
    }
}
