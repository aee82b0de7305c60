using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brarilia.Common
{
    /// <summary>Converts an image of one kind into another.</summary>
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

    /// <summary>File formats, named as the image library takes them.</summary>
    public enum ImageFormat
    {
        bmp,
        jpg,
        png,
        tiff
    }

    /// <summary>Reads, writes and edits images of one type; the format and the zoom rate apply when writing.</summary>
    public abstract class ImageSaveHelper<T> : IImageReadWrite<T>
    {
        public ImageFormat Format { get; set; } = ImageFormat.bmp;

        public double ZoomRate { get; set; } = 1;

        public abstract T Copy(T src);
        public abstract T Cut(T src, Rectangle rect);
        public abstract T ReadFromFile(string filepath);
        public abstract void Write2File(T src, string filepath);
        public abstract T Zoom(T src, double scale);

        /// <summary>The part of rect that lies inside an image of the given size.</summary>
        public static Rectangle AdjustRectByImageSize(Size imageSize, Rectangle rect)
        {
            return Rectangle.Intersect(new Rectangle(Point.Empty, imageSize), rect);
        }
    }

    public enum PixelType
    {
        Mono8,
        BGR8
    }

    /// <summary>A frame as a camera delivers it: pixels in managed memory or behind a pointer.</summary>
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

        /// <summary>The address of PixelData, pinned until the frame is disposed.</summary>
        public IntPtr GetPtrFromPixelData()
        {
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
    /// Joins the frames of a line-scan camera. Consecutive frames overlap by concatRowCount rows:
    /// the last rows of one frame come again at the start of the next joined picture.
    /// </summary>
    public class LineScanImageConcat
    {
        private byte[] m_lastData;

        /// <summary>Joins each frame with the overlap rows of the last one.</summary>
        public bool IsMergeLast { get; set; }

        /// <summary>Rows that two consecutive frames share.</summary>
        public int ConcatRowCount { get; set; }

        /// <summary>
        /// Puts the last ConcatRowCount rows of the previous frame (zeros before the first frame) in
        /// front of src: height + ConcatRowCount rows. src is kept as the next previous frame.
        /// </summary>
        public void ConcatLastData(ICameraImageData<byte> src, out CameraImageDataByte imageData)
        {
            byte[] current = new byte[src.Width * src.Height];
            IntPtr source = src.PixelDataPtr != IntPtr.Zero ? src.PixelDataPtr : src.GetPtrFromPixelData();
            Marshal.Copy(source, current, 0, current.Length);
            GCHandle last = GCHandle.Alloc(m_lastData != null && m_lastData.Length == current.Length ? m_lastData : new byte[current.Length], GCHandleType.Pinned);
            GCHandle cur = GCHandle.Alloc(current, GCHandleType.Pinned);
            try
            {
                ConcatGrayIntptr(last.AddrOfPinnedObject(), cur.AddrOfPinnedObject(), src.Width, src.Height, ConcatRowCount, out byte[] joined);
                imageData = new CameraImageDataByte(src.Width, src.Height + ConcatRowCount, PixelType.Mono8, joined);
            }
            finally
            {
                last.Free();
                cur.Free();
            }
            m_lastData = current;
        }

        /// <summary>
        /// The last concatRowCount rows of the last frame, then the whole current frame:
        /// height + concatRowCount rows. A zero pointer for the last frame gives zero rows.
        /// </summary>
        public static void ConcatGrayIntptr(IntPtr last, IntPtr current, int width, int height, int concatRowCount, out byte[] imgConcated)
        {
            imgConcated = new byte[width * (height + concatRowCount)];
            if (last != IntPtr.Zero)
                Marshal.Copy(last + width * (height - concatRowCount), imgConcated, 0, width * concatRowCount);
            Marshal.Copy(current, imgConcated, width * concatRowCount, width * height);
        }

        /// <summary>
        /// Joins n frames one below the other, each without the concatRowCount rows that the next
        /// one repeats: n * (height - concatRowCount) rows. A zero pointer gives zero rows.
        /// </summary>
        public static void ConcatGrayContinuesIntptr(IntPtr[] frames, int width, int height, int concatRowCount, out byte[] imgConcated)
        {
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
