/*
 * Joins frames from two image gatherers side by side into one image. StartGrab subscribes to both
 * sources; each arriving frame is converted and kept as the latest left or right frame. Once both
 * sides hold a frame they are tiled, both slots are cleared and GrabImageCompleted is raised. Slot
 * updates and matching run under lock(this), which Reset also takes, so the event fires on the
 * thread delivering the second frame while the lock is held. Each GatherersInfo saves its
 * gatherer's name, column and pixel converter; Initialize resolves names through a
 * GatherersManager.
 */
using System;
using System.Linq;

using Brarilia.Common;
using Brarilia.Common.Task;
using System.Windows.Forms;

using HalconDotNet;

using Newtonsoft.Json;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 水平方向两图像采集器的图像拼接
    /// </summary>
    public class HorizontalImageConcatGatherers : NameObject, IImageGatherers
    {
        /// <summary>
        /// 左侧图像Mapped之后的采集器信息
        /// </summary>
        public GatherersInfo GatherersLeft { get; set; }

        /// <summary>
        /// 右侧图像Mapped之后的采集器信息
        /// </summary>
        public GatherersInfo GatherersRight { get; set; }

        /// <summary>
        /// 采集完当前帧事件
        /// 结构图像
        /// </summary>
        public event EventHandler<WorkCompletedEventArgs<object>> GrabImageCompleted;

        /// <summary>
        /// 是否正在采集
        /// </summary>
        [JsonIgnore]
        public bool IsGrabbing
        {
            get;
            protected set;
        }

        /// <summary>
        /// 采集次数
        /// </summary>
        [JsonIgnore]
        public long GrabCount { get; private set; }

        /// <summary>
        /// 采集资源类型
        /// </summary>
        [JsonIgnore]
        public ImageGatherersSource Source
        {
            get
            {
                // Always reports Image as the source type.
                return ImageGatherersSource.Image;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public HorizontalImageConcatGatherers()
        {
            // Both sides start with no gatherer and column 0; gatherers must be supplied through
            // Initialize or assignment before StartGrab.
            this.GatherersLeft = new GatherersInfo();
            this.GatherersRight = new GatherersInfo();
        }

        /// <summary>
        /// 初始化源采集器
        /// </summary>
        /// <param name="gatherers">图像采集器集合</param>
        public virtual void Initialize(GatherersManager gatherers)
        {
            // Both names must resolve in the manager, otherwise GatherersInfo.Initialize throws
            // before grabbing starts.
            this.GatherersLeft.Initialize(gatherers);
            this.GatherersRight.Initialize(gatherers);

            this.StartGrab();
        }

        /// <summary>
        /// 开始图像循环采集
        /// </summary>
        public void StartGrab()
        {
            // 检查对象
            this.CheckGatherersIsEmpty();

            // 先从对象集合中无条件地移除事件处理函数
            this.GatherersLeft.Gatherers.GrabImageCompleted -= OnGatherersGrabImageCompleted;
            // Removing first keeps repeated StartGrab calls from attaching the handler twice.
            this.GatherersRight.Gatherers.GrabImageCompleted -= OnGatherersGrabImageCompleted;

            // 在对象集合中添加事件处理函数
            this.GatherersLeft.Gatherers.GrabImageCompleted += OnGatherersGrabImageCompleted;
            this.GatherersRight.Gatherers.GrabImageCompleted += OnGatherersGrabImageCompleted;

            IsGrabbing = true;
        }

        void OnGatherersGrabImageCompleted(object sender, WorkCompletedEventArgs<object> e)
        {
            // A new converter per frame turns the raw data into image data; the conversion time in
            // milliseconds goes into the data info.
            Any2HImage imageConvert = new Any2HImage();
            object dataConverted;// 转换后的图像数据
            DateTime dtToHObject = DateTime.Now;
            ((IImageTransform<object, object>)imageConvert).Transform(e.Data, out dataConverted);
            ImageGatherersDataInfo dataInfo = new ImageGatherersDataInfo(dataConverted, (DateTime.Now - dtToHObject).TotalMilliseconds, 0);

            dataInfo.SourceArgs = e;
            lock (this)
            {
                // Frames from the left gatherer fill the left slot and every other sender fills
                // the right slot; a newer frame from one side replaces an unmatched older one.
                if (sender == this.GatherersLeft.Gatherers)
                {
                    this.GatherersLeft.LastData = dataInfo;
                }
                else
                {
                    this.GatherersRight.LastData = dataInfo;
                }

                // The first side to arrive waits until the other side's slot is filled.
                if (this.GatherersLeft.LastData != null && this.GatherersRight.LastData != null)
                {
                    // 已得到两张图像,进行匹配
                    this.OnDataMatched();
                }
            }
        }


        /// <summary>
        /// 清空缓存数据
        /// 清空后GatherersLeft.LastData,GatherersRight.LastData均为空,且采集线程上一次采集数据被丢弃
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                // Taking the same lock as the grab handler keeps Reset from interleaving with a
                // match in progress.
                this.GatherersLeft.Clear();
                this.GatherersRight.Clear();
            }
        }

        /// <summary>
        /// 将左右图合并
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="outImage"></param>
        /// <returns></returns>
        public HorizontalImageConcatedEventArgs Concated(HImage left, HImage right, out HImage outImage)
        {
            HorizontalImageConcatedEventArgs eventArgs = new HorizontalImageConcatedEventArgs();

            // outImage stays null when tiling fails.
            outImage = null;
            try
            {
                eventArgs.Image1 = left;
                eventArgs.Image2 = right;

                int leftWidth, leftHeight;
                int rightWidth, rightHeight;

                left.GetImageSize(out leftWidth, out leftHeight);
                right.GetImageSize(out rightWidth, out rightHeight);

                // Each side's Column sets the cut: the left image is used up to its Column, the
                // right image from its Column onward, and the right part is placed starting at the
                // left cut.
                int columnLeft = this.GatherersLeft.Column;
                int columnRight = this.GatherersRight.Column;

                // 将右侧图像偏移;平移后,右图有效图像坐标位于右侧
                HOperatorSet.TileImagesOffset(
                    left.ConcatObj(right),
                    out HObject outImageHObj,
                    new HTuple(0, 0),      // OffsetRow
                    new HTuple(0, columnLeft),      // OffsetCol
                    new HTuple(0, 0),      // Row1
                    new HTuple(0, columnRight),      // Col1
                    new HTuple(leftHeight, rightHeight),      // Row2
                    new HTuple(columnLeft, rightWidth),      // Col2
                    leftWidth + rightWidth,      // Width
                    new HTuple(rightHeight));

                // Example: two images 4096 wide, left Column 4000 and right Column 100 give an
                // output 8192 wide whose content covers about the first 7996 columns (4000 from
                // the left image, 3996 from the right); the height is the right image's.
                HImage hImageConcated = new HImage(outImageHObj);
                outImage = hImageConcated;

                eventArgs.Data = hImageConcated;
                eventArgs.Result = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a side whose data was not an HImage and arrived as null,
                // is stored in InnerException with Result false instead of being thrown.
                eventArgs.InnerException = ex;
                eventArgs.Result = false;
            }
            finally
            {
                // The end time is set whether tiling succeeded or not.
                eventArgs.TimeRange.Upper = DateTime.Now;
            }

            return eventArgs;
        }
        protected virtual void OnDataMatched()
        {
            // Runs under the lock taken by the grab handler; the as casts give null for data that
            // is not an HImage, which Concated reports as a failed result.
            HorizontalImageConcatedEventArgs eventArgs = this.Concated(this.GatherersLeft.LastData.Data as HImage, this.GatherersRight.LastData.Data as HImage, out HImage outImage);

            // Slots are cleared even after a failed tiling, so the next pair starts fresh.
            this.GatherersLeft.Clear();
            this.GatherersRight.Clear();

            // Counts matched pairs, failed ones included.
            GrabCount++;
            // Subscribers run on the delivering thread while the lock is still held.
            this.GrabImageCompleted?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// 停止采集
        /// </summary>
        public void StopGrab()
        {
            // 检查对象
            this.CheckGatherersIsEmpty();

            // 从对象集合中移除事件处理函数
            this.GatherersLeft.Gatherers.GrabImageCompleted -= OnGatherersGrabImageCompleted;
            // Detaching does not clear LastData; a half pair from before stays until Reset or the
            // next match.
            this.GatherersRight.Gatherers.GrabImageCompleted -= OnGatherersGrabImageCompleted;

            IsGrabbing = false;
        }

        /// <summary>
        /// 清空当前的采集次数
        /// </summary>
        public void ClearGrabCount()
        {
            // Each matched pair adds one to GrabCount.
            GrabCount = 0;
        }

        /// <summary>
        /// 检查图像采集器是否为空
        /// </summary>
        /// <returns></returns>
        protected void CheckGatherersIsEmpty()
        {
            // Each side needs a GatherersInfo with a gatherer, otherwise an Exception names the
            // missing side.
            if (this.GatherersLeft == null || this.GatherersLeft.Gatherers == null)
            {
                throw new Exception("未设置左侧图像输入源");
            }
            if (this.GatherersRight == null || this.GatherersRight.Gatherers == null)
            {
                throw new Exception("未设置右侧图像输入源");
            }
        }

        /// <summary>
        /// 执行触发采集图像(软触发时需要调用此函数)
        /// </summary>
        public void ExecuteGrab()
        {
            this.CheckGatherersIsEmpty();

            // 采集图像
            this.GatherersLeft.Gatherers.ExecuteGrab();
            // Left is triggered before right; matching does not depend on arrival order.
            this.GatherersRight.Gatherers.ExecuteGrab();
        }

        /// <summary>
        /// 将拼接后的像素坐标x分别转换为左右图像的物理坐标
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public virtual double XPixel2Physics(double pos)
        {
            // Positions left of the left Column use the left converter and all others the right
            // one; the concatenated coordinate is passed unchanged to the chosen converter.
            if (pos < this.GatherersLeft.Column)
            {
                pos = this.GatherersLeft.PixelAccuracy.XPixel2Physics(pos);
            }
            else
            {
                pos=this.GatherersRight.PixelAccuracy.XPixel2Physics(pos);
            }

            return pos;
        }


        /// <summary>
        /// 图像拼接给采集器的信息
        /// </summary>
        public class GatherersInfo
        {
            /// <summary>
            /// 图像输入采集器
            /// </summary>
            [JsonIgnore]
            public IImageGatherers Gatherers
            {
                get => m_Gatherers;
                set
                {
                    m_Gatherers = value;
                    // Assigning a gatherer copies its Name, so the saved Name identifies the last
                    // non-null gatherer set; assigning null keeps the old name.
                    if (m_Gatherers != null)
                    {
                        m_strName = m_Gatherers.Name;
                    }
                }
            }
            private IImageGatherers m_Gatherers;
            /// <summary>
            /// The name that gets saved and is later resolved by Initialize.
            /// </summary>
            private string m_strName;

            /// <summary>
            /// 最后一次采集到的数据(采集器继续采集时无法保证数据处于连续状态)
            /// 使用者可以在这里保存上一次采集到的数据
            /// 需要注意线程之间的同步问题!
            /// </summary>
            [JsonIgnore]
            public ImageGatherersDataInfo LastData { get; set; }

            /// <summary>
            /// 通过配置文件保存采集器
            /// </summary>
            public string Name
            {
                get=> m_strName;
                set => m_strName = value;
            }

            /// <summary>
            /// 拼接时图像的偏移位置
            /// </summary>
            public int Column { get; set; }

            /// <summary>
            /// 每个图像采集器的像素精度转换类
            /// </summary>
            public PixelAccuracyConverter PixelAccuracy { get; set; }

            /// <summary>
            /// 构造函数
            /// </summary>
            public GatherersInfo():this(null,0)
            {
            }

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="gatherers"></param>
            /// <param name="column"></param>
            public GatherersInfo(IImageGatherers gatherers,int column)
            {
                // Goes through the Gatherers setter, so a non-null gatherer also sets Name.
                this.Gatherers = gatherers;
                this.Column = column;
                this.PixelAccuracy = new PixelAccuracyConverter();
            }

            /// <summary>
            /// 清空最后接收的数据
            /// </summary>
            public void Clear()
            {
                // Drops only the stored frame; the gatherer and settings are kept.
                this.LastData = null;
            }

            /// <summary>
            /// 设置图像采集器
            /// </summary>
            /// <param name="gatherersManager"></param>
            public void Initialize(GatherersManager gatherersManager)
            {
                if (string.IsNullOrEmpty(this.Name))
                {
                    throw new Exception("名称为空,请先输入名称.");
                }

                if (!gatherersManager.Contains(this.Name))
                {
                    throw new Exception("未找到名称为:" + this.Name + "的采集器.");
                }
                // Replaces any gatherer assigned earlier with the one registered under Name.
                this.Gatherers = gatherersManager[this.Name].Gatherers;
            }
        }
    }
}
