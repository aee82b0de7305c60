/*
 * Converts line-scan camera buffers into HALCON images, optionally joining each buffer with the
 * previous one first. Static helpers join 8-bit gray HImages row-wise through their raw pixel
 * pointers. The step from byte buffer to HImage is delegated to CameraImageData2HImage.
 */
using Brarilia.Common;
using System;
using System.Collections.Generic;
using System.Linq;




using HalconDotNet;
namespace Brarilia.Halcon
{
    /// <summary>
    /// 相机内存图像数据转Halcon的HImage
    /// </summary>
    public class LineScanCameraImageData2HImage : LineScanImageConcat, IImageTransform<ICameraImageData<byte>, HImage>
    {
        public LineScanCameraImageData2HImage()
        {
            // One converter instance is reused for every Transform call.
            m_imgDataConverter = new CameraImageData2HImage();
        }

        public void Transform(ICameraImageData<byte> src, out HImage target)
        {
            // IsMergeLast and ConcatLastData come from the LineScanImageConcat base, which keeps
            // the previous data between calls.
            if (IsMergeLast)
            {
                // 拼接上一次的数据
                CameraImageDataByte imageData;
                ConcatLastData(src, out imageData);

                m_imgDataConverter.Transform(imageData, out target);
            }
            else
            {
                m_imgDataConverter.Transform(src, out target);
            }
        }
        private CameraImageData2HImage m_imgDataConverter;

        /// <summary>
        /// 图像数据拼接
        /// </summary>
        /// <param name="images"></param>
        /// <param name="concatRowCount"></param>
        /// <param name="concatedImage"></param>
        /// <returns></returns>
        static public bool ConcatGrayImage(HImage[] images, int concatRowCount, out HImage concatedImage)
        {
            // An empty array returns false with a null image.
            if (images.Length == 0)
            {
                concatedImage = null;
                return false;
            }
            List<IntPtr> vIntPtrs = new List<IntPtr>();

            // 一定要加上异常处理,此处需要获取每张图像的高度,无法确认第一张图像就不为空
            // 因此需要保证此函数只要传入外部异常就能捕获到
            int width = 0;
            int height = 0;
            foreach (var img in images)
            {
                // A null image is passed on as a zero pointer so its place in the sequence is
                // kept.
                if (img == null)
                {
                    vIntPtrs.Add(IntPtr.Zero);
                }
                else
                {
                    // Width and height are overwritten by each non-null image, so the last one's
                    // size is used for all; the images are read as single-channel byte data.
                    IntPtr imgPtr = img.GetImagePointer1(out string type, out width, out height);
                    vIntPtrs.Add(imgPtr);
                }
            }
            // Each image contributes height minus concatRowCount rows: three images of 1000 rows
            // with concatRowCount 50 give 2850 rows.
            LineScanImageConcat.ConcatGrayContinuesIntptr(vIntPtrs.ToArray(), width, height, concatRowCount, out byte[] imgConcated);

            // 转换为HImage
            new CameraImageData2HImage().Transform(new CameraImageDataByte(width, images.Length * (height - concatRowCount), PixelType.Mono8, imgConcated), out concatedImage);

            return true;
        }

        /// <summary>
        /// 将两张图像拼接为一张大图
        /// </summary>
        /// <param name="lastImage"></param>
        /// <param name="curImage"></param>
        /// <param name="concatRowCount">渐小的行数</param>
        /// <param name="concatedImage"></param>
        /// <returns></returns>
        public static bool ConcatGrayImage(HImage lastImage, HImage curImage, int concatRowCount, out HImage concatedImage)
        {
            // Returns false when there is no current image; a null lastImage is passed on as a
            // zero pointer.
            if (curImage == null || (lastImage == null && curImage == null))
            {
                concatedImage = null;
                return false;
            }


            int width, height;
            int width2, height2;

            IntPtr imgPtrLast=IntPtr.Zero;
            if (lastImage != null)
            {
                imgPtrLast = lastImage.GetImagePointer1(out string typeLast, out width, out height);
            }

            IntPtr imgPtr = curImage.GetImagePointer1(out string type, out width2, out height2);

            // Output height is the current height plus concatRowCount, e.g. 1000 + 200 = 1200
            // rows, at the current image's width.
            int heightImageConcated = height2 + concatRowCount;

            // 拼接图像
            LineScanImageConcat.ConcatGrayIntptr(imgPtrLast, imgPtr, width2, height2, concatRowCount, out byte[] imgConcated);

            // 转换为HImage
            new CameraImageData2HImage().Transform(new CameraImageDataByte(width2, heightImageConcated, PixelType.Mono8, imgConcated), out concatedImage);

            return true;
        }



    }
}
