/*
 * Collects one frame from each of several image gatherers and joins them into a single HALCON
 * iconic object with ConcatObj. GatherersInfo.Initialize looks up each entry's gatherer by name in
 * a GatherersManager, and StartGrab then subscribes to each gatherer's completion event. Each
 * incoming frame is converted to an HImage and stored in its entry's LastData slot, under a lock
 * on this instance. When every slot holds a frame, the frames are concatenated in list order, the
 * slots are cleared, GrabCount is incremented and GrabImageCompleted is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using HalconDotNet;
using Newtonsoft.Json;
using Brarilia.Common.Task;
using Brarilia.Common;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 提供多相机采集多个工位的图像,然后拼接成一张大图像大图像.
    /// 
    /// </summary>
    public class ComposeImageConcatGatherers : NameObject, IImageGatherers
    {
        /// <summary>
        /// One source entry. The gatherer reference is excluded from JSON, so the serialized Name
        /// is what rebuilds the link later. LastData buffers that gatherer's latest frame until
        /// concatenation.
        /// </summary>
        public class GatherersInfo
        {
            /// <summary>
            /// 采集器对象,用于提供图像.
            /// </summary>
            private IImageGatherers m_Gatherers = null;
            [JsonIgnore]
            public IImageGatherers Gatherers
            {
                get
                {
                    return m_Gatherers;
                }
                // A non-null gatherer overwrites Name with its own name. Assigning null keeps the
                // previous name, so the entry can still be resolved.
                set
                {
                    m_Gatherers = value;
                    if (m_Gatherers != null)
                    {
                        m_strName = m_Gatherers.Name;
                    }
                }
            }
            /// <summary>
            /// 最后输出的一组数.
            /// </summary>
            [JsonIgnore]
            public ImageGatherersDataInfo LastData { get; set; } = null;
            /// <summary>
            /// 名称,用于在 采集器管理器中查找采集器.
            /// </summary>
            private string m_strName;
            /// <summary>
            /// 名称, 用于在采集器管理器中查找采集器.
            /// </summary>
            public string Name
            {
                get
                {
                    return m_strName;
                }
                set
                {
                    m_strName = value;
                }
            }
            /// <summary>
            /// Passes null, so Name stays null until it is set directly or by deserialization.
            /// </summary>
            public GatherersInfo()
                : this(null)
            {

            }
            /// <summary>
            /// 使用采集器初始化.
            /// </summary>
            /// <param name="gatherers"></param>
            public GatherersInfo(IImageGatherers gatherers)
            {
                Gatherers = gatherers;
            }
            /// <summary>
            /// 如果 名称不为空,且为指定的采集器. 用名称查找并重新设置采集器.
            /// </summary>
            /// <param name="gatherersManager"></param>
            /// <exception cref="Exception"></exception>
            public void Initialize(GatherersManager gatherersManager)
            {
                // Name is the only key for the manager lookup, so an empty name or an unknown name
                // throws instead of leaving Gatherers unset.
                if (string.IsNullOrEmpty(Name))
                {
                    throw new Exception("名称为空,请先输入名称.");
                }
                if (gatherersManager.Contains(Name) == false)
                {
                    throw new Exception("未找到名称为:" + Name + "的采集器.");
                }
                // Replaces any current gatherer with the manager's instance, and the setter then
                // copies that instance's name back into Name.
                Gatherers = gatherersManager[Name].Gatherers;
            }

            /// <summary>
            /// 清除缓存数据,一般用于组拼图像后清除.
            /// </summary>
            public void Clear()
            {
                // A null LastData marks the slot as waiting, which is what the completion handler
                // tests.
                LastData = null;
            }
        }
        /// <summary>
        /// 用于提供图像的采集器队列.
        /// </summary>
        public Collection<GatherersInfo> GatherersList = new Collection<GatherersInfo>();
        /// <summary>
        /// 当获取和拼合成一张大图像时触发.
        /// </summary>
        public event EventHandler<WorkCompletedEventArgs<object>> GrabImageCompleted;
        /// <summary>
        /// 是否在采集中.
        /// </summary>
        [JsonIgnore]
        public bool IsGrabbing { get; protected set; } = false;
        /// <summary>
        /// 图像获取个数.
        /// </summary>
        [JsonIgnore]
        public long GrabCount { get; private set; } = 0;
        /// <summary>
        /// 采集源数值.
        /// </summary>
        [JsonIgnore]
        public ImageGatherersSource Source
        {
            get
            {
                return ImageGatherersSource.虚拟;
            }

        }
        /// <summary>
        /// 初始化为组拼相机模式.
        /// </summary>
        public ComposeImageConcatGatherers()
        {

        }
        /// <summary>
        /// 初始化组拼相机.
        /// 从所属的采集器管理器中设置相机队列,且启动采集.
        /// </summary>
        /// <param name="gatherers"></param>
        public virtual void Initialize(GatherersManager gatherers)
        {
            // An exception from any entry escapes before StartGrab, so grabbing is not started
            // after a failed lookup.
            for (int index = 0; index < GatherersList.Count; index++)
            {
                GatherersList[index].Initialize(gatherers);
            }
            StartGrab();
        }
        /// <summary>
        /// 开始采集图像.
        /// </summary>
        public void StartGrab()
        {
            // Throws when fewer than four entries are configured.
            CheckGatherersIsEmpty();
            for (int index = 0; index < GatherersList.Count; index++)
            {
                var info = GatherersList[index];
                // Removing the handler before adding it keeps repeated StartGrab calls from
                // subscribing twice to the same gatherer.
                info.Gatherers.GrabImageCompleted -= OnGatherersGrabImageCompleted;
                info.Gatherers.GrabImageCompleted += OnGatherersGrabImageCompleted;
            }
            IsGrabbing = true;
        }
        /// <summary>
        /// Runs for each sub-gatherer frame. It converts e.Data with Any2HImage, records the
        /// conversion time in milliseconds, and keeps the original event args in SourceArgs.
        /// </summary>
        private void OnGatherersGrabImageCompleted(object sender, WorkCompletedEventArgs<object> e)
        {
            var converter = new Any2HImage();
            object data;

            // The conversion runs outside the lock, so slow conversions from different gatherers
            // do not block each other.
            var begin = DateTime.Now;
            ((IImageTransform<object, object>)converter).Transform(e.Data, out data);
            var time = (DateTime.Now - begin).TotalMilliseconds;
            var info = new ImageGatherersDataInfo(data, time, 0);
            info.SourceArgs = e;
            // Shares this lock with Reset, so slot filling and clearing do not interleave.
            lock (this)
            {
                bool isallhave = true;// 是否全部都有图像的标志.
                for (int index = 0; index < GatherersList.Count; index++)
                {
                    var cameraInfo = GatherersList[index];
                    if (ReferenceEquals(cameraInfo.Gatherers, sender))
                    {
                        // If the slot is already full, the new frame is dropped. For example, if A
                        // fires twice before B fires once, A's first frame is the one used.
                        if (cameraInfo.LastData == null)
                        {
                            cameraInfo.LastData = info;
                            // Clearing sender stops the same callback from filling a second entry
                            // that holds the same gatherer, so each callback fills at most one
                            // slot.
                            sender = null;// 表示已经处理过.
                        }
                    }
                    // Every entry is checked, not only the matched one, so isallhave is true only
                    // when all slots are filled.
                    if (cameraInfo.LastData == null)
                    {
                        isallhave = false;
                    }
                }
                if (isallhave)
                {
                    // Concatenation and the GrabImageCompleted subscribers run inside the lock, so
                    // other callbacks wait until they finish.
                    OnDataMatched();
                }
            }

        }
        /// <summary>
        /// 重新设置匹配.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                for (int index = 0; index < GatherersList.Count; index++)
                {
                    GatherersList[index].Clear();
                }
            }
        }
        /// <summary>
        /// 实现图像
        /// </summary>
        /// <param name="GatherersList"></param>
        /// <param name="outImage"></param>
        /// <returns></returns>
        public ComposeImageConcatedEventArgs Concated(Collection<GatherersInfo> GatherersList, out HImage outImage)
        {
            // The parameter hides the field of the same name. Any exception, such as an empty
            // slot, is stored in InnerException with Result set to false and is not rethrown.
            var results = new ComposeImageConcatedEventArgs();
            outImage = null;
            try
            {
                for (int index = 0; index < GatherersList.Count; index++)
                {
                    var gatherers = GatherersList[index];
                    if (outImage == null)
                    {
                        outImage = new HImage(gatherers.LastData.Data as HImage);
                    }
                    else
                    {
                        var image = gatherers.LastData.Data as HImage;

                        // Appends in list order, so object n of the result comes from entry n.
                        outImage = outImage.ConcatObj(image);
                    }
                }
                results.Data = outImage;
                results.Result = true;
            }
            catch (Exception e)
            {
                results.InnerException = e;
                results.Result = false;
            }
            finally
            {
                // Only the upper bound of TimeRange is set here.
                results.TimeRange.Upper = DateTime.Now;
            }
            return results;
        }
        /// <summary>
        /// The slots are cleared and GrabCount is incremented even when Concated failed.
        /// Subscribers must check result.Result.
        /// </summary>
        protected virtual void OnDataMatched()
        {
            HImage image;
            var result = Concated(GatherersList, out image);

            for (int index = 0; index < GatherersList.Count; index++)
            {
                GatherersList[index].Clear();
            }
            GrabCount++;
            GrabImageCompleted?.Invoke(this, result);
        }

        /// <summary>
        /// //停止采集.
        /// </summary>
        public void StopGrab()
        {
            CheckGatherersIsEmpty();
            for (int index = 0; index < GatherersList.Count; index++)
            {
                var info = GatherersList[index];
                // Unsubscribes from each gatherer but leaves buffered frames in place. Call Reset
                // to discard them.
                info.Gatherers.GrabImageCompleted -= OnGatherersGrabImageCompleted;
            }
            IsGrabbing = false;
        }
        /// <summary>
        /// 清除已采集次数计数.
        /// </summary>
        public void ClearGrabCount()
        {
            GrabCount = 0;
        }
        protected void CheckGatherersIsEmpty()
        {
            // The minimum of four applies to StartGrab, StopGrab and ExecuteGrab.
            if (GatherersList.Count < 4)
            {
                throw new Exception("设置的组合图像源最少为4");
            }
        }
        /// <summary>
        /// 执行图像获取方法,但不获取
        /// </summary>
        public void ExecuteGrab()
        {
            // Triggers every sub-gatherer. The images arrive later through
            // OnGatherersGrabImageCompleted, not from this call.
            CheckGatherersIsEmpty();
            for (int index = 0; index < GatherersList.Count; index++)
            {
                GatherersList[index].Gatherers.ExecuteGrab();
            }
        }

    }
    /// <summary>
    /// The completion args type for this gatherer, whose Data holds the concatenated HImage.
    /// </summary>
    public class ComposeImageConcatedEventArgs : WorkCompletedEventArgs<object>
    {

    }
}
