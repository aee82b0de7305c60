/*
 * Reads, writes, crops, copies and scales Halcon images for the generic image-saving base class.
 * It also acts as an object-typed reader that returns a 3D model handle for STL and OM3 files.
 * Write2File scales by the base class's ZoomRate before writing, and splits a tuple of images into
 * one file per object. Write2FileOriginal creates the target folder and writes with the format
 * string from GetExtension, which is the only place the JPEG quality takes effect.
 */
using HalconDotNet;
using Brarilia.Common;
using System.Drawing;
using System.IO;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 以文件的形式保存图片，支持多种格式
    /// </summary>
    public class HcImageSaveHelper : ImageSaveHelper<HImage>, IImageReadWrite, IImageReadWrite<object>
    {
        private uint m_uiJpegRate = 50;

        /// <summary>
        /// Jpeg图片质量(0-100): 该值越大，图片质量越好
        /// </summary>
        public uint JpegRate
        {
            get { return m_uiJpegRate; }
            // Values above 100 are cut to 100; because the type is unsigned, the rate cannot go
            // below 0.
            set { m_uiJpegRate = value; if (m_uiJpegRate > 100) { m_uiJpegRate = 100; } }
        }

        /// <summary>
        /// 获取Halcon图片后缀
        /// </summary>
        /// <returns></returns>
        public string GetExtension()
        {
            // JPEG gets its quality appended, so rate 50 gives "jpeg 50" while 0 gives plain
            // "jpeg"; other formats use the enum name as written.
            if (Format == Common.ImageFormat.jpg)
            {
                if (JpegRate == 0)
                { return "jpeg"; }
                return string.Format("jpeg {0}", JpegRate);
            }
            return Format.ToString();
        }

        /// <summary>
        /// 复制图片
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public override HImage Copy(HImage src)
        {
            return src.CopyImage();
        }

        /// <summary>
        /// 裁剪图像
        /// </summary>
        /// <param name="src"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override HImage Cut(HImage src, Rectangle rect)
        {
            src.GetImageSize(out int w, out int h);
            // The rectangle is first fitted to the image size; CropPart takes row, column, width
            // and height, so Y comes before X.
            rect = AdjustRectByImageSize(new Size(w, h), rect);
            return src.CropPart(rect.Y, rect.X, rect.Width, rect.Height);
        }

        /// <summary>
        /// Halcon图像读取
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public override HImage ReadFromFile(string filepath)
        {
            return new HImage(filepath);
        }

        /// <summary>
        /// Halcon 写文件
        /// </summary>
        /// <param name="src"></param>
        /// <param name="filepath"></param>
        public override void Write2File(HImage src, string filepath)
        {
            HTuple count;
            HOperatorSet.CountObj(src, out count);
            // A single image is written to the given path; for any other count each object is
            // written separately, and a count of 0 writes nothing.
            if (count == 1)
            {
                HImage zoomedSrc = Zoom(src, ZoomRate);
                Write2FileOriginal(zoomedSrc, filepath);
                // At rate 1 Zoom hands back src itself, which stays the caller's.
                if (zoomedSrc != src)
                    zoomedSrc.Dispose();
            }
            else
            {
                // Halcon object indices start at 1. The index is inserted as a folder level before
                // the last '.', so "out/img.bmp" for object 2 becomes "out/img\2.bmp"; the path
                // must contain a '.' for this insert to work.
                for (int i = 1; i <= count; i++)
                {
                    HObject obj;
                    HOperatorSet.SelectObj(src, out obj, i);
                    HImage image = new HImage(obj);
                    HImage zoomedSrc = Zoom(image, ZoomRate);
                    string origFilepath = filepath.Insert(filepath.LastIndexOf('.'), "\\" + i.ToString());
                    Write2FileOriginal(zoomedSrc, origFilepath);
                    // The selected object, its image and the zoomed copy (the image itself at rate
                    // 1) are released once written.
                    zoomedSrc.Dispose();
                    image.Dispose();
                    obj.Dispose();
                }
            }
        }

        /// <summary>
        /// 向文件写入图片。
        /// </summary>
        /// <param name="src"></param>
        /// <param name="filepath"></param>
        public virtual void Write2FileOriginal(HImage src, string filepath)
        {
            FenvozaFile.CheckAndCreateFilepathDirectory(filepath, false);
            // The 0 is the fill value for pixels outside the image's domain.
            HOperatorSet.WriteImage(src, GetExtension(), 0, filepath);
        }

        /// <summary>
        /// 缩放图像
        /// </summary>
        /// <param name="src"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public override HImage Zoom(HImage src, double scale)
        {
            // At scale 1 the same object is returned, not a copy. Otherwise sizes are truncated,
            // so a 641 by 480 image at 0.5 becomes 320 by 240, using constant interpolation.
            if (scale == 1) { return src; }
            src.GetImageSize(out HTuple width, out HTuple height);
            return src.ZoomImageSize((int)(width.I * scale), (int)(height.I * scale), "constant");
        }

        void IImageReadWrite<object>.Write2File(object src, string filepath)
        {
            // Any object that is not an HImage is passed on as null.
            Write2File(src as HImage, filepath);
        }

        object IImageReadWrite<object>.ReadFromFile(string filepath)
        {
            FileInfo fileInfo = new FileInfo(filepath);
            string ext = fileInfo.Extension.ToLower();
            // The test is whether the lower-cased extension contains "stl" or "om3". Such files
            // are read with scale "m" and the raw handle tuple is returned; any other file goes to
            // the image reader.
            if (ext.Contains("stl") || ext.Contains("om3"))
            {
                HOperatorSet.ReadObjectModel3d(filepath, "m", new HTuple(), new HTuple(), out HTuple objModel3d, out HTuple status);
                HObjectModel3D model3d = new HObjectModel3D(objModel3d.H);
                return objModel3d;
            }
            return ReadFromFile(filepath);
        }
    }
}
