/*
 * Supplies images by reading files from a folder in turn and reporting each attempt through an
 * event, together with the data types that pass between image sources and their users. A grab
 * creates a WorkCompletedEventArgs, which stamps the start time as it is built. The grab then
 * fills Data or InnerException, stamps the end time and raises GrabImageCompleted synchronously.
 * Sources are addressed through IImageGatherers and can be kept by name in a GatherersManager.
 */
using System;
using System.IO;
using System.Linq;
using Brarilia.Common.Task;

namespace Brarilia.Common
{
    /// <summary>
    /// 数值范围，例如一项工作的开始时间和结束时间
    /// </summary>
    public class Range<T>
    {
        public T Lower { get; set; }
        public T Upper { get; set; }
    }

    /// <summary>
    /// 一项工作的结果；TimeRange.Lower为创建参数的时间
    /// </summary>
    public class WorkCompletedEventArgs<T> : EventArgs
    {
        public T Data { get; set; }
        public bool Result { get; set; }
        public Exception InnerException { get; set; }
        public Range<DateTime> TimeRange { get; protected set; }

        public WorkCompletedEventArgs()
        {
            // Lower is taken when the arguments object is created, so creating it at the start of
            // a grab makes TimeRange cover the whole grab.
            TimeRange = new Range<DateTime> { Lower = DateTime.Now };
        }
    }

    /// <summary>
    /// 像素位置到物理长度的转换
    /// </summary>
    public class PixelAccuracyConverter
    {
        /// <summary>
        /// x方向一个像素的物理长度
        /// </summary>
        public double XAccuracy { get; set; } = 1;

        public double XPixel2Physics(double pixel)
        {
            return pixel * XAccuracy;
        }
    }

    /// <summary>
    /// BaseDirectory中图像文件的采集器：每次ExecuteGrab按文件名顺序读取下一个文件（最后一个之后从头开始），并触发GrabImageCompleted
    /// </summary>
    public class FileImageGatherers : NameObject, IImageGatherers
    {
        static readonly string[] ImageExtensions = { ".bmp", ".png", ".jpg", ".jpeg", ".tif", ".tiff" };

        private readonly IImageReadWrite<object> m_readWrite;
        /// <summary>
        /// Number of grabs since construction; each grab reduces it modulo the current file count.
        /// </summary>
        private int m_iNextIndex;

        public event EventHandler<WorkCompletedEventArgs<object>> GrabImageCompleted;

        public string BaseDirectory { get; set; }

        public FileImageGatherers(IImageReadWrite<object> readWrite)
        {
            m_readWrite = readWrite;
        }

        public void ExecuteGrab()
        {
            var args = new WorkCompletedEventArgs<object>();
            try
            {
                // The folder is listed again at every grab, so files added or removed between
                // grabs change which file the next index picks. The extension test ignores case,
                // and ordinal sorting puts "10.bmp" before "2.bmp".
                string[] files = Directory.GetFiles(BaseDirectory)
                    .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal).ToArray();
                if (files.Length == 0)
                    throw new FileNotFoundException("No image file in " + BaseDirectory);
                // With three files, the fifth grab uses index 4, and 4 % 3 = 1 selects the second
                // file.
                args.Data = m_readWrite.ReadFromFile(files[m_iNextIndex++ % files.Length]);
                args.Result = true;
            }
            catch (Exception ex)
            {
                // Any failure, such as an empty or missing folder or an unreadable file, reaches
                // the caller through the event with Result false rather than as a thrown
                // exception.
                args.InnerException = ex;
                args.Result = false;
            }
            args.TimeRange.Upper = DateTime.Now;
            GrabImageCompleted?.Invoke(this, args);
        }
    }
}

namespace Brarilia.Common.Task
{
    /// <summary>
    /// 图像源：相机、文件夹或其他图像源的拼接
    /// </summary>
    public interface IImageGatherers : INameObject
    {
        event EventHandler<WorkCompletedEventArgs<object>> GrabImageCompleted;
        void ExecuteGrab();
    }

    public enum ImageGatherersSource
    {
        Image,
        虚拟
    }

    /// <summary>
    /// 采集器转换后的一帧图像，以及转换所用的时间
    /// </summary>
    public class ImageGatherersDataInfo
    {
        public object Data { get; set; }
        public double TransformMilliseconds { get; set; }
        public int Index { get; set; }
        public WorkCompletedEventArgs<object> SourceArgs { get; set; }

        public ImageGatherersDataInfo(object data, double transformMilliseconds, int index)
        {
            Data = data;
            TransformMilliseconds = transformMilliseconds;
            Index = index;
        }
    }

    /// <summary>
    /// 按名称注册的采集器
    /// </summary>
    public class GatherersItem : NameObject
    {
        public IImageGatherers Gatherers { get; protected set; }
    }

    /// <summary>
    /// 程序的采集器集合，按名称查找
    /// </summary>
    public class GatherersManager : NCollection<GatherersItem> { }
}
