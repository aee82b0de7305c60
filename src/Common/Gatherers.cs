using System;
using System.IO;
using System.Linq;
using Brarilia.Common.Task;

namespace Brarilia.Common
{
    /// <summary>A span of values, such as the start and end time of a piece of work.</summary>
    public class Range<T>
    {
        public T Lower { get; set; }
        public T Upper { get; set; }
    }

    /// <summary>The outcome of a piece of work; TimeRange.Lower is the time the arguments were made.</summary>
    public class WorkCompletedEventArgs<T> : EventArgs
    {
        public T Data { get; set; }
        public bool Result { get; set; }
        public Exception InnerException { get; set; }
        public Range<DateTime> TimeRange { get; protected set; }

        public WorkCompletedEventArgs()
        {
            TimeRange = new Range<DateTime> { Lower = DateTime.Now };
        }
    }

    /// <summary>Turns pixel positions into physical lengths.</summary>
    public class PixelAccuracyConverter
    {
        /// <summary>Physical length of one pixel along x.</summary>
        public double XAccuracy { get; set; } = 1;

        public double XPixel2Physics(double pixel)
        {
            return pixel * XAccuracy;
        }
    }

    /// <summary>
    /// A gatherer over the image files of BaseDirectory: each ExecuteGrab reads the next file in
    /// name order (starting again after the last) and raises GrabImageCompleted.
    /// </summary>
    public class FileImageGatherers : NameObject, IImageGatherers
    {
        static readonly string[] ImageExtensions = { ".bmp", ".png", ".jpg", ".jpeg", ".tif", ".tiff" };

        private readonly IImageReadWrite<object> m_readWrite;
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
                string[] files = Directory.GetFiles(BaseDirectory)
                    .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal).ToArray();
                if (files.Length == 0)
                    throw new FileNotFoundException("No image file in " + BaseDirectory);
                args.Data = m_readWrite.ReadFromFile(files[m_iNextIndex++ % files.Length]);
                args.Result = true;
            }
            catch (Exception ex)
            {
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
    /// <summary>A source of images: a camera, a folder, or a join of other sources.</summary>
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

    /// <summary>A frame of a gatherer after conversion, with the time the conversion took.</summary>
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

    /// <summary>A gatherer registered under its name.</summary>
    public class GatherersItem : NameObject
    {
        public IImageGatherers Gatherers { get; protected set; }
    }

    /// <summary>The gatherers of a program, looked up by name.</summary>
    public class GatherersManager : NCollection<GatherersItem> { }
}
