// Stand-in for MVTec HALCON's HImage (HalconDotNet): pixel buffers with a domain, written from
// the calls that Brarilia.Halcon makes.
using System;
using System.Linq;

namespace HalconDotNet
{
    [Serializable]
    public class HImage : HObject
    {
        public HImage() { }

        public HImage(HObject obj) : base(obj)
        {
            if (obj != null && obj.IsInitialized() && obj.Elements.Any(e => !(e is HImageData)))
                throw new HalconException("Wrong type of object: image expected");
        }

        public HImage(string fileName)
        {
            HOperatorSet.ReadImage(out HObject image, fileName);
            Elements = image.Elements;
        }

        /// <summary>A one-channel image copied from width * height pixels at pixelPointer.</summary>
        public HImage(string type, int width, int height, IntPtr pixelPointer)
        {
            HOperatorSet.GenImage1(out HObject image, type, width, height, pixelPointer);
            Elements = image.Elements;
        }

        internal HImageData Data => Images.First();

        internal System.Collections.Generic.IEnumerable<HImageData> Images => All<HImageData>("image");

        public void GenImageInterleaved(IntPtr pixelPointer, string colorFormat, int originalWidth, int originalHeight,
            int alignment, string type, int imageWidth, int imageHeight, int startRow, int startColumn, int bitsPerChannel, int bitShift)
        {
            HOperatorSet.GenImageInterleaved(out HObject image, pixelPointer, colorFormat, originalWidth, originalHeight,
                alignment, type, imageWidth, imageHeight, startRow, startColumn, bitsPerChannel, bitShift);
            Elements = image.Elements;
        }

        public void GetImageSize(out int width, out int height)
        {
            width = Data.Width;
            height = Data.Height;
        }

        public void GetImageSize(out HTuple width, out HTuple height)
        {
            HOperatorSet.GetImageSize(this, out width, out height);
        }

        public IntPtr GetImagePointer1(out string type, out int width, out int height)
        {
            HImageData data = Data;
            type = data.PixelType;
            width = data.Width;
            height = data.Height;
            return data.Pointer(0);
        }

        public HImage CopyImage() => new HImage(Clone());

        public HImage ConcatObj(HImage other) => new HImage(base.ConcatObj(other));

        public HImage CropPart(int row, int column, int width, int height)
        {
            HOperatorSet.CropPart(this, out HObject part, row, column, width, height);
            return new HImage(part);
        }

        public HImage ZoomImageSize(int width, int height, string interpolation)
        {
            HOperatorSet.ZoomImageSize(this, out HObject zoomed, width, height, interpolation);
            return new HImage(zoomed);
        }

        public void WriteImage(HTuple format, HTuple fillColor, HTuple fileName)
        {
            HOperatorSet.WriteImage(this, format, fillColor, fileName);
        }

        public HObject Threshold(HTuple minGray, HTuple maxGray)
        {
            HOperatorSet.Threshold(this, out HObject region, minGray, maxGray);
            return region;
        }

        public HImage ReduceDomain(HObject region)
        {
            HOperatorSet.ReduceDomain(this, region, out HObject reduced);
            return new HImage(reduced);
        }

        public HImage ScaleImage(HTuple mult, HTuple add)
        {
            HOperatorSet.ScaleImage(this, out HObject scaled, mult, add);
            return new HImage(scaled);
        }
    }
}
