using Brarilia.Common;
using System;


using System.IO;

using System.Drawing;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// HImage转Bitmap格式的图像类
    /// </summary>
    public class HImage2Bitmap : IImageTransform<HImage, Bitmap>
    {
        public void Transform(HImage src, out Bitmap target)
        {
            // The conversion goes through a temporary BMP file in the working directory, with a
            // name of its own for each call.
            string imageFile = @".\" + Guid.NewGuid().ToString("N") + ".bmp";

            src.WriteImage("bmp", 0, imageFile);

            target = FenvozaFile.ReadImage(imageFile) as Bitmap;

            File.Delete(imageFile);
        }
    }
}
