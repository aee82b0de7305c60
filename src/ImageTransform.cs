/*
 * Converts images from several sources into HImage. Any2HImage dispatches on the runtime type: an
 * HImage is returned as is and an HObject is wrapped. A Bitmap or byte camera data go to
 * Bitmap2HImage or CameraImageData2HImage, and any other input gives null. CameraImageData2HImage
 * builds Mono8 images directly from pixel memory and BGR8 images by staging the bytes in a locked
 * bitmap.
 */
using HalconDotNet;
using System;
using System.Runtime.InteropServices;
using Brarilia.Common;
using System.Drawing;
using System.Drawing.Imaging;

namespace Brarilia.Halcon
{
    public class Any2HImage : IImageTransform<object, HImage>, IImageTransform, IImageTransform<object, object>
    {
        Bitmap2HImage m_bmp2Himg;
        CameraImageData2HImage m_camData2Himg;
        public Any2HImage()
        {
            m_bmp2Himg = new Bitmap2HImage();
            m_camData2Himg = new CameraImageData2HImage();
        }
        public virtual void Transform(object src, out HImage target)
        {
            if (src is HImage)
            {

                // The cast returns the same object, so the caller and the source share one
                // instance.
                target = (HImage)src;
                return;
            }

            if (src is HObject)
            {
                target = new HImage((HObject)src);
                return;
            }

            if (src is Bitmap)
            {
                m_bmp2Himg.Transform((Bitmap)src, out target);
                return;
            }

            if (src is ICameraImageData<byte>)
            {
                m_camData2Himg.Transform((ICameraImageData<byte>)src, out target);
                return;
            }
            target = null;
        }

        /// <summary>
        /// This explicit object-to-object implementation forwards to the typed Transform and
        /// returns its HImage as object.
        /// </summary>
        void IImageTransform<object, object>.Transform(object src, out object target)
        {
            HImage tmpTarget;
            this.Transform(src, out tmpTarget);
            target = tmpTarget;
        }
    }

    /// <summary>
    /// bitmap -> HImage
    /// </summary>
    public class Bitmap2HImage : IImageTransform<Bitmap, HImage>
    {
        public void Transform(Bitmap src, out HImage target)
        {
            Rectangle rectangle = new Rectangle(0, 0, src.Width, src.Height);
            HImage hImage;
            BitmapData bmpData;
            // 8bpp indexed is read as single-channel bytes; any other format is locked as 24bpp
            // RGB.
            if (src.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                // LockBits converts other formats, such as 32bpp, into a 24bpp buffer for reading.
                bmpData = src.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                hImage = new HImage();
                // The Bitmap 24bpp layout stores bytes in BGR order, so the channels are read as
                // "bgr".
                hImage.GenImageInterleaved(bmpData.Scan0, "bgr", src.Width, src.Height, 0, "byte", 0, 0, 0, 0, -1, 0);
            }
            else
            {
                bmpData = src.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                // Rows lie Stride bytes apart; the padding after Width is cropped off.
                using (HImage rows = new HImage("byte", bmpData.Stride, src.Height, bmpData.Scan0))
                    hImage = rows.CropPart(0, 0, src.Width, src.Height);
            }

            target = hImage;

            // The bitmap is unlocked only after the HImage is generated, because generation reads
            // through Scan0.
            src.UnlockBits(bmpData);
        }
    }

    public class CameraImageData2HImage : IImageTransform<ICameraImageData<byte>, HImage>
    {
        public virtual void Transform(ICameraImageData<byte> src, out HImage target)
        {
            target = null;
            try
            {
                // Pixel types other than Mono8 and BGR8 leave target null, though src is still
                // disposed.
                if (src.Type == PixelType.Mono8)
                {
                    var addrPtr = IntPtr.Zero;
                    // An existing native pointer is used first; otherwise a pointer is obtained
                    // from the managed pixel array.
                    if (src.PixelDataPtr != IntPtr.Zero)
                    {
                        addrPtr = src.PixelDataPtr;
                    }
                    else
                    {
                        addrPtr = src.GetPtrFromPixelData();
                    }
                    target = new HImage("byte", src.Width, src.Height, addrPtr);
                }
                else if (src.Type == PixelType.BGR8)
                {
                    Bitmap bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
                    BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    byte[] rgbValues = src.PixelData;
                    // The whole PixelData array is copied in one block to the start of the locked
                    // bitmap buffer.
                    Marshal.Copy(rgbValues, 0, bmpData.Scan0, src.PixelData.Length);
                    var himg = new HImage();
                    // Channels are read as "bgr" to match the BGR8 byte order.
                    himg.GenImageInterleaved(bmpData.Scan0, "bgr", src.Width, src.Height, 0, "byte", 0, 0, 0, 0, -1, 0);
                    bmp.UnlockBits(bmpData);
                    target = himg;
                    bmp.Dispose();
                }
                // src is disposed on every path that does not throw, including unsupported pixel
                // types. When an exception occurs, it is not disposed here.
                src.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are logged and reported through a null target instead of an exception.
                LogManage.LogException(LogLevel.Error, "convert image failed", ex);
                target = null;
                return;
            }
        }
    }

}
