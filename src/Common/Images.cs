/*
 * Defines how images are converted, read, written and edited, and carries camera frames with their
 * pixel memory. CameraImageDataByte pins its managed pixel array on demand so that pointer-based
 * copies can read it. LineScanImageConcat joins consecutive line-scan frames: each frame is
 * copied, prefixed with the overlap rows of the frame before, and the copy is kept for the next
 * call. The static concatenation methods work on raw pointers with one byte per pixel.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brarilia.Common
{
    /// <summary>
    /// 将一种图像转换为另一种
    /// </summary>
    public interface IImageTransform { }

    public interface IImageTransform<TSrc, TDst>
    {
        void Transform(TSrc src, out TDst target);
    }

    public interface IImageReadWrite { }

    public interface IImageReadWrite<T> : IImageReadWrite
    {
        T ReadFromFile(string filepath);
        void Write2File(T src, string filepath);
    }

    /// <summary>
    /// 文件格式，名称与图像库所用的一致
    /// </summary>
    public enum ImageFormat
    {
        bmp,
        jpg,
        png,
        tiff
    }

    /// <summary>
    /// 读取、写入和编辑一种类型的图像；写入时使用格式和缩放比例
    /// </summary>
    public abstract class ImageSaveHelper<T> : IImageReadWrite<T>
    {
        public ImageFormat Format { get; set; } = ImageFormat.bmp;

        public double ZoomRate { get; set; } = 1;

        public abstract T Copy(T src);
        public abstract T Cut(T src, Rectangle rect);
        public abstract T ReadFromFile(string filepath);
        public abstract void Write2File(T src, string filepath);
        public abstract T Zoom(T src, double scale);

        /// <summary>
        /// rect位于给定尺寸图像内的部分
        /// </summary>
        public static Rectangle AdjustRectByImageSize(Size imageSize, Rectangle rect)
        {
            // Rectangle.Intersect gives Rectangle.Empty when rect lies fully outside the image;
            // for a 100x50 image, (90, 40, 20, 20) becomes (90, 40, 10, 10).
            return Rectangle.Intersect(new Rectangle(Point.Empty, imageSize), rect);
        }
    }

    public enum PixelType
    {
        Mono8,
        BGR8
    }

    /// <summary>
    /// 相机输出的一帧：像素位于托管内存中或由指针给出
    /// </summary>
    public interface ICameraImageData<T> : IDisposable
    {
        int Width { get; }
        int Height { get; }
        PixelType Type { get; }
        T[] PixelData { get; }
        IntPtr PixelDataPtr { get; }
        IntPtr GetPtrFromPixelData();
    }

    public class CameraImageDataByte : ICameraImageData<byte>
    {
        private GCHandle m_pin;

        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public PixelType Type { get; protected set; }
        public byte[] PixelData { get; protected set; }
        public IntPtr PixelDataPtr { get; protected set; }

        public CameraImageDataByte(int width, int height, PixelType type, byte[] pixelData)
        {
            Width = width;
            Height = height;
            Type = type;
            PixelData = pixelData;
        }

        /// <summary>
        /// PixelData的地址，在帧释放前保持固定
        /// </summary>
        public IntPtr GetPtrFromPixelData()
        {
            // The handle is allocated once and reused, so repeated calls return the same address;
            // the array stays pinned until Dispose is called.
            if (!m_pin.IsAllocated)
                m_pin = GCHandle.Alloc(PixelData, GCHandleType.Pinned);
            return m_pin.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            if (m_pin.IsAllocated)
                m_pin.Free();
        }
    }

    /// <summary>
    /// 线扫相机的帧拼接。相邻帧重叠concatRowCount行：上一帧的最后几行重新出现在下一张拼接图像的开头
    /// </summary>
    public class LineScanImageConcat
    {
        private byte[] m_lastData;

        /// <summary>
        /// 是否将每一帧与上一帧的重叠行拼接
        /// </summary>
        public bool IsMergeLast { get; set; }

        /// <summary>
        /// 相邻两帧共有的行数
        /// </summary>
        public int ConcatRowCount { get; set; }

        /// <summary>
        /// 在src前面加上上一帧的最后ConcatRowCount行（第一帧之前为0）：共height + ConcatRowCount行。src保留为下一次的上一帧
        /// </summary>
        public void ConcatLastData(ICameraImageData<byte> src, out CameraImageDataByte imageData)
        {
            // One byte per pixel is assumed, as for Mono8. A frame that exposes PixelDataPtr is
            // read from there; otherwise its array is pinned through GetPtrFromPixelData.
            byte[] current = new byte[src.Width * src.Height];
            IntPtr source = src.PixelDataPtr != IntPtr.Zero ? src.PixelDataPtr : src.GetPtrFromPixelData();
            Marshal.Copy(source, current, 0, current.Length);
            // On the first frame, or when the frame size differs from the previous one, a new
            // zero-filled buffer is used, so the leading overlap rows are all 0.
            GCHandle last = GCHandle.Alloc(m_lastData != null && m_lastData.Length == current.Length ? m_lastData : new byte[current.Length], GCHandleType.Pinned);
            GCHandle cur = GCHandle.Alloc(current, GCHandleType.Pinned);
            try
            {
                // Both arrays are pinned only for this call, because the static method reads them
                // through pointers; finally releases the handles even if the copy throws.
                ConcatGrayIntptr(last.AddrOfPinnedObject(), cur.AddrOfPinnedObject(), src.Width, src.Height, ConcatRowCount, out byte[] joined);
                imageData = new CameraImageDataByte(src.Width, src.Height + ConcatRowCount, PixelType.Mono8, joined);
            }
            finally
            {
                last.Free();
                cur.Free();
            }
            // Stored only after a successful join, so a failed call leaves the previous frame as
            // the overlap source.
            m_lastData = current;
        }

        /// <summary>
        /// 上一帧的最后concatRowCount行，接着整个当前帧：共height + concatRowCount行。上一帧指针为零时，这些行全为0
        /// </summary>
        public static void ConcatGrayIntptr(IntPtr last, IntPtr current, int width, int height, int concatRowCount, out byte[] imgConcated)
        {
            imgConcated = new byte[width * (height + concatRowCount)];
            if (last != IntPtr.Zero)
                Marshal.Copy(last + width * (height - concatRowCount), imgConcated, 0, width * concatRowCount);
            Marshal.Copy(current, imgConcated, width * concatRowCount, width * height);
        }

        /// <summary>
        /// 将n帧上下拼接，每帧去掉下一帧重复的concatRowCount行：共n * (height - concatRowCount)行。指针为零的帧，其行全为0
        /// </summary>
        public static void ConcatGrayContinuesIntptr(IntPtr[] frames, int width, int height, int concatRowCount, out byte[] imgConcated)
        {
            // Each frame contributes only its first height - concatRowCount rows. With 3 frames,
            // width 4, height 10 and concatRowCount 2, part is 32 bytes and the result holds 96
            // bytes, or 24 rows; the last frame also loses its final 2 rows.
            int part = width * (height - concatRowCount);
            imgConcated = new byte[frames.Length * part];
            for (int i = 0; i < frames.Length; i++)
            {
                if (frames[i] != IntPtr.Zero)
                    Marshal.Copy(frames[i], imgConcated, i * part, part);
            }
        }
    }
}
