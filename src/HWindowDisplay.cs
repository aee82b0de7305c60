/*
 * A HALCON window control that shows one base image plus a list of overlay items, and lets the
 * user zoom, pan and reset the view with the mouse. Everything is drawn through the HALCON "part",
 * the image rectangle mapped onto the window: Fit, Full, OriginalSize, Scale and dragging only
 * change that rectangle and then call Refresh. OnRefresh redraws the image and then every stored
 * item. Display draws an item at once and stores it so later refreshes repeat it. While the
 * pointer moves with no button held, the gray value under it is read (overlay images first, then
 * the base image) and sent through MouseLocationChanged to the attached position display.
 */
using HalconDotNet;
using Brarilia.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 图像显示窗口，可显示图像和绘制图形，并支持缩放和拖动
    /// </summary>
    public class HWindowDisplay : HWindowControl,
        IImageDisplay<HImage>, IImageDisplayPainter
    {
        /// <summary>
        /// 位置显示器，用于显示鼠标位置灰度值
        /// </summary>
        private HPositionDisplay m_posDisplay;

        /// <summary>
        /// 窗口显示的图像宽高
        /// </summary>
        private Size m_szImage;
        /// <summary>
        /// Base image; assigning it through Image also clears all overlays and recomputes
        /// m_szImage.
        /// </summary>
        private HImage m_hiImage;
        /// <summary>
        /// True only between a single left press with an image present and the next mouse-up or
        /// press; it gates panning in OnMouseMove.
        /// </summary>
        private bool m_bIsLeftMouseDown;
        /// <summary>
        /// Last pointer position during a drag, in window pixels; updated on every pan step so each
        /// step moves only by the newest delta.
        /// </summary>
        private double m_dbMouseDownX;
        private double m_dbMouseDownY;
        private bool m_bIsFirstRefresh = true;
        /// <summary>
        /// Last part rectangle set by panning or Scale; LastScale writes these four values back to
        /// the window.
        /// </summary>
        HTuple row1;
        HTuple col1;
        HTuple row2;
        HTuple col2;
        /// <summary>
        /// Overlay items whose HALCON class is "image", kept apart so OnHMouseMove can read gray
        /// values from them before the base image.
        /// </summary>
        protected List<HObject> m_lstDisplayImages = new
            List<HObject>();

        /// <summary>
        /// 用于显示鼠标移动到的窗口位置和对应的灰度值
        /// </summary>
        public event EventHandler<DisplayMouseLocationChangedEventArgs> MouseLocationChanged;

        #region Property
        /// <summary>
        /// 位置显示器，用于显示鼠标位置灰度值，
        /// Position显示器需要此窗口的MouseMove事件，
        /// 设置此属性时会自动设置反注册和注册该事件
        /// </summary>
        public HPositionDisplay PositionDisplay
        {
            get { return m_posDisplay; }
            set
            {
                // Returns early for the same instance so its handler is not subscribed a second
                // time.
                if (m_posDisplay == value)
                    return;
                // The old display is unsubscribed before the field changes, so only the current
                // display receives location events.
                if (m_posDisplay != null)
                {
                    // 反注册
                    this.MouseLocationChanged -= new EventHandler<DisplayMouseLocationChangedEventArgs>(
                        m_posDisplay.OnHWindowLocationChaneged);
                }

                m_posDisplay = value;
                // 注册
                if (m_posDisplay != null)
                    this.MouseLocationChanged += new EventHandler<DisplayMouseLocationChangedEventArgs>(
                        m_posDisplay.OnHWindowLocationChaneged);
            }
        }

        /// <summary>
        /// 显示的显示对象
        /// </summary>
        public HWindowDisplayItemCollection DisplayItems{ get; protected set; }

        /// <summary>
        /// 显示的图像数据
        /// </summary>
        public HImage Image
        {
            get { return m_hiImage; }
            set
            {
                // Assigning the same image again keeps the current overlays and view.
                if (m_hiImage == value)
                    return;
                // Recorded before Clear() nulls the field; in the default display mode ImageResize
                // fits only an image that follows no image.
                bool lastImageIsNull = m_hiImage == null;
                // Clear() also removes all overlay items and overlay images, so a new image always
                // starts without painted graphics.
                Clear();

                m_hiImage = value;
                // 更新图像大小
                if (value != null)
                {
                    // Size is cached because Fit, Full and the mouse bounds check read it often.
                    m_hiImage.GetImageSize(out int w, out int h);
                    m_szImage = new Size(w, h);
                }
                else
                    m_szImage = new Size(0, 0);

                ImageResize(lastImageIsNull);
                // Without an image, or while hidden, ImageResize leaves the window as it is, so it
                // is redrawn here and shows no old image or overlays.
                if (value == null || !Visible)
                    Refresh();
            }
        }
        /// <summary>
        /// 是否在绘制中，绘制中窗口不允许拖动，拖动模式允许拖动
        /// </summary>
        public virtual bool IsDrawing { get; set; }

        /// <summary>
        /// Chooses how ImageResize lays the image out whenever the image changes or the control is
        /// resized.
        /// </summary>
        public AutoDisplayMode AutoDisplay { get; set; }
        /// <summary>
        /// 背景颜色
        /// </summary>
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                // Converted to HALCON's "#rrggbbaa" form.
                HTuple bColor = Color2String(this.BackColor);
                HOperatorSet.SetWindowAttr("background_color", bColor);
                // The window is reopened at the current size, so the new background attribute
                // takes effect on this control.
                this.HalconWindow.OpenWindow(0, 0, Width, Height, Handle, "visible", "");
            }
        }
        /// <summary>
        /// 启用缩放和平移操作
        /// </summary>
        public bool InteractionEnabled { get; set; }

        #endregion
        public HWindowDisplay()
        {
            DisplayItems = new HWindowDisplayItemCollection();
            // The field is already null, so this passes through the setter's early return and
            // subscribes nothing.
            PositionDisplay = null;
            InteractionEnabled = true;
            AutoDisplay = AutoDisplayMode.Fit;
            BorderStyle = BorderStyle.FixedSingle;
            // Black background for the HALCON window that this control opens.
            HOperatorSet.SetWindowAttr("background_color", "black");
        }

        /// <summary>
        /// Sets IsDrawing, which makes mouse presses, double clicks and dragging ignored; the wheel
        /// still zooms unless InteractionEnabled is false.
        /// </summary>
        public void BeginDraw()
        {
            IsDrawing = true;
        }

        public void EndDraw()
        {
            IsDrawing = false;
        }

        protected virtual void OnRefresh()
        {
            // Runs once per control: a 1x1 byte image is attached as window background and
            // detached again before the first real draw.
            if (m_bIsFirstRefresh)
            {
                HObject obj;
                HOperatorSet.GenImageConst(out obj, "byte", 1, 1);
                HOperatorSet.AttachBackgroundToWindow(obj, HalconWindow);
                HOperatorSet.DetachBackgroundFromWindow(HalconWindow);
                obj.Dispose();
                m_bIsFirstRefresh = false;
            }

            if (this.DesignMode)
                return;

            // Wipes the window so items removed from DisplayItems do not stay visible.
            HalconWindow.ClearWindow();

            if (Image != null)
            {
                try
                {
                    // A failure to show the image is written to the console and the overlays are
                    // still drawn.
                    HalconWindow.DispObj(Image);
                }
                catch (Exception e)
                {
                    Console.WriteLine("显示halcon对象出错," + e.Message);
                }
            }
            // Items are drawn in insertion order under the same lock that Display, Clear and
            // ClearPaint use, so the list does not change during the loop.
            lock (DisplayItems)
            {
                foreach (var item in DisplayItems)
                {
                    if (item is HWindowDisplayString str && str.DisplayImagePixel)
                    {
                        HalconWindow.GetPart(out HTuple r1, out HTuple c1,
                            out HTuple r2, out HTuple c2);
                        // Window pixels per image column of the current part; e.g. an
                        // 800-pixel-wide window showing 1600 columns gives 0.5, so a string of
                        // size 20 gets a font of size 10.
                        double disDiv = Width / (c2 - c1).D;
                        float size = str.Size * (float)disDiv;
                        // Fonts never shrink below size 1, however far the user zooms out.
                        if (size <= 1)
                            size = 1;
                        str.FontString = HWindowDisplayString.GetFontString(size, str.IsBlod);
                    }

                    item.Display(this);
                }
            }
        }

        public override void Refresh()
        {
            // When called from another thread the redraw is queued on the UI thread with
            // BeginInvoke, so this call returns before anything is drawn.
            if (this.InvokeRequired)
            {
                var refreshAction = new Action(() =>
                {
                    base.Refresh();
                    // 刷新上层函数
                    OnRefresh();
                });

                BeginInvoke(refreshAction);
            }
            else
            {
                base.Refresh();
                // 刷新上层函数
                OnRefresh();
            }
        }
        /// <summary>
        /// 显示halcon对象
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        /// <param name="name"></param>
        public virtual void Display(HObject obj, string color = "", string name = "")
        {
            // Wraps the object in a display item with the given color and name and passes it to
            // the item overload.
            Display(new HWindowDisplayItem(obj, color, name));
        }

        /// <summary>
        /// Draws the item at once without clearing the window, and stores it so every later refresh
        /// draws it again.
        /// </summary>
        public virtual void Display(HWindowDisplayItem item)
        {
            // 重命名，防止名称重复
            ItemRename(item);

            // 如果是图像字符串，则计算窗口显示区域图像像素显示尺寸，然后更新字体
            if (item is HWindowDisplayString str && str.DisplayImagePixel)
            {
                HalconWindow.GetPart(out HTuple r1, out HTuple c1,
                    out HTuple r2, out HTuple c2);
                double disDiv = Width / (c2 - c1).D;
                // Unlike OnRefresh, a computed size below 1 leaves the string's previous font
                // unchanged.
                if (str.Size * (float)disDiv >= 1)
                    str.FontString = HWindowDisplayString.GetFontString(str.Size * (float)disDiv, str.IsBlod);
            }

            item.Display(this);
            lock (DisplayItems)
            {            
                DisplayItems.Add(item);
                // Only items whose object class is "image" are added to m_lstDisplayImages; the
                // lock on DisplayItems is taken first and the image-list lock inside it.
                if (item.Value != null)
                {
                    var type = item.Value.GetObjClass();
                    if (type.Length > 0 && type.S.Equals("image"))
                    {
                        lock (m_lstDisplayImages)
                        {
                            m_lstDisplayImages.Add(item.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new image of the window contents as drawn, base image and overlays included.
        /// </summary>
        public HImage Dump()
        {
            HOperatorSet.DumpWindowImage(out HObject imgObj, HalconWindow);
            return new HImage(imgObj);
        }
        protected virtual void ImageResize(bool lastImageIsNull = false)
        {
            // With no image or a hidden control nothing is laid out; the Image setter handles both
            // cases with its own Refresh.
            if (Image == null || !Visible)
                return;
            try
            {
                switch (AutoDisplay)
                {
                    case AutoDisplayMode.Original:
                        OriginalSize();
                        break;
                    case AutoDisplayMode.Fit:
                        Fit();
                        break;
                    case AutoDisplayMode.Full:
                        Full();
                        break;
                    default:
                        // For a mode other than the three named ones, the view is fitted only when
                        // an image follows no image; otherwise the current zoom and pan are kept
                        // and the window just redraws.
                        if (lastImageIsNull)
                            Fit();
                        Refresh();
                        break;
                }
            }
            catch (Exception e)
            {
                // Layout errors are written to the console and not passed on, so a resize never
                // throws from here.
                Console.WriteLine("HALCON display,ImageResize:" + e.Message);
            }
        }

        #region 鼠标
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Reapplies the display mode at the new window size; in the default mode the view
            // keeps its part and only redraws.
            ImageResize();
        }
        protected override void OnHMouseMove(HMouseEventArgs e)
        {
            base.OnHMouseMove(e);
            // Gray values are reported only while no mouse button is held, so dragging sends no
            // location events.
            if (Image != null && e.Button == 0)
            {
                try
                {

                    // HALCON mouse coordinates are treated as image row and column and rounded to
                    // the nearest pixel, then checked against the cached image size; a point
                    // outside the image sends no event.
                    int r = Convert.ToInt32(e.Y);
                    int c = Convert.ToInt32(e.X);
                    if (r < 0 || c < 0 || r > m_szImage.Height - 1 || c > m_szImage.Width - 1)
                        return;
                    HTuple value = new HTuple(0.0);
                    lock (m_lstDisplayImages)
                    {
                        // Overlay images are read in the order they were added, and the first one
                        // with a nonzero value under the pointer wins.
                        if (m_lstDisplayImages.Count > 0)
                        {
                            foreach (var img in m_lstDisplayImages)
                            {
                                HOperatorSet.GetGrayval(img, r, c, out value);
                                if (value.D != 0.0)
                                    break;
                            }
                        }
                    }
                    // When every overlay image gives 0, or there are none, the value comes from
                    // the base image instead.
                    if (value.D == 0.0)
                    {
                        HOperatorSet.GetGrayval(Image, r, c, out value);
                    }
                    List<object> gray = new List<object>();
                    // One entry per channel, so a three-channel image reports three values; all
                    // are read as doubles or all as ints, depending on the tuple type.
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value.Type == HTupleType.DOUBLE)
                            gray.Add(value[i].D);
                        else
                            gray.Add(value[i].I);
                    }
                    MouseLocationChanged?.Invoke(this,
                        new DisplayMouseLocationChangedEventArgs(
                            new Point(c, r), m_szImage, gray.ToArray()));

                }
                catch (Exception error)
                {
                    // Read errors, e.g. a pixel outside an overlay image's domain, are written to
                    // the console and no event is raised.
                    Console.WriteLine("falid:" + error.Message);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsDrawing || !InteractionEnabled)
                return;

            if (m_bIsLeftMouseDown && e.Button == MouseButtons.Left)
            {
                HTuple hWindow = HalconWindow;
                HOperatorSet.GetPart(hWindow, out HTuple r1, out HTuple c1, out HTuple r2, out HTuple c2);

                // Window pixels per image row and column of the current part; a window of zero
                // height or width gives 0 here and the step is skipped before any division by
                // these ratios.
                double dbYDivdeRange = Height / (r2.D - r1.D);
                double dbXDivdeRange = Width / (c2.D - c1.D);
                if (dbXDivdeRange == 0 || dbYDivdeRange == 0)
                    return;


                // Converts the pointer movement into image units; e.g. at 2 window pixels per
                // column, a 10-pixel drag moves 5 columns.
                double xMoveDistance = (e.X - m_dbMouseDownX) / dbXDivdeRange;
                double yMoveDistance = (e.Y - m_dbMouseDownY) / dbYDivdeRange;

                m_dbMouseDownX = e.X;
                m_dbMouseDownY = e.Y;

                // The part moves against the drag, so the image follows the pointer.
                r1 -= yMoveDistance;
                r2 -= yMoveDistance;
                c1 -= xMoveDistance;
                c2 -= xMoveDistance;

                try
                {
                    HOperatorSet.SetPart(hWindow, r1, c1, r2, c2);
                    // Stored so LastScale can restore this view.
                    row1 = r1;
                    col1 = c1;
                    row2 = r2;
                    col2 = c2;
                    Refresh();
                }
                catch (Exception ee)
                {
                    Console.WriteLine("HALCON display,OnMouseMove:" + ee.Message);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (IsDrawing || !InteractionEnabled)
                return;
            // Cleared on every press so a press with another button or without an image never
            // starts panning.
            m_bIsLeftMouseDown = false;
            if (Image != null && e.Button == MouseButtons.Left)
            {
                // A left double click fits the image instead of starting a drag.
                if (e.Clicks >= 2)
                {
                    Fit();
                    return;
                }

                m_bIsLeftMouseDown = true;
                // Panning starts here and is carried out in OnMouseMove until the button is
                // released.
                Cursor = Cursors.SizeAll;

                m_dbMouseDownX = e.X;
                m_dbMouseDownY = e.Y;
            }
            else if (e.Button == MouseButtons.Right && e.Clicks >= 2)
            {
                // A right double click stretches the full image over the window.
                Full();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Ends any drag and restores the cursor set on press.
            Cursor = Cursors.Default;
            m_bIsLeftMouseDown = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!InteractionEnabled)
                return;
            // Zooms about the pointer: one step up shows 1/1.5 of the current part, one step down
            // twice as much, e.g. 600 visible rows become 400 or 1200.
            if (e.Delta > 0)
                Scale(1.5);
            else
                Scale(0.5);
            base.OnMouseWheel(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // Runs alongside the double-click handling in OnMouseDown; left fits, right shows the
            // full image, middle shows 1:1.
            base.OnMouseDoubleClick(e);
            if (IsDrawing || !InteractionEnabled)
                return;

            if (e.Button == MouseButtons.Left)
            {
                Fit();
            }
            else if (e.Button == MouseButtons.Right)
            {
                Full();
            }
            else if (e.Button == MouseButtons.Middle)
            {
                OriginalSize();
            }
        }
        #endregion

        /// <summary>
        /// Writes back the part last set by panning or Scale and redraws; errors go to the console.
        /// </summary>
        public void LastScale()
        {
            try
            {
                HOperatorSet.SetPart(HalconWindow, row1, col1, row2, col2);
                Refresh();
            }
            catch (Exception ee)
            {
                Console.WriteLine("HALCON display,Scale:" + ee.Message);
            }
        }
        public void Scale(double dbScale)
        {
            try
            {
                HTuple dbTupleScale = dbScale;

                // The pointer position in image coordinates is the fixed point of the zoom.
                HOperatorSet.GetMposition(HalconWindow, out HTuple y, out HTuple x, out HTuple mButton);
                HOperatorSet.GetPart(HalconWindow, out HTuple r1, out HTuple c1, out HTuple r2, out HTuple c2);

                HTuple currentH = r2 - r1;
                HTuple currentW = c2 - c1;
                // The pointer keeps its place in the window: with rows 0 to 600, the pointer at
                // row 300 and a scale of 1.5, the new part spans rows 100 to 500, and row 300 is
                // still at its center.
                HTuple newR1 = r1 + (new HTuple(1.0) - 1.0 / dbTupleScale) * (y - r1);
                HTuple newC1 = c1 + (new HTuple(1.0) - 1.0 / dbTupleScale) * (x - c1);
                HTuple newR2 = newR1 + currentH / dbScale;
                HTuple newC2 = newC1 + currentW / dbScale;

                HOperatorSet.SetPart(HalconWindow, newR1, newC1, newR2, newC2);
                // Stored so LastScale can restore this view.
                row1 = newR1;
                col1 = newC1;
                row2 = newR2;
                col2 = newC2;
                Refresh();
            }
            catch (Exception ee)
            {
                Console.WriteLine("HALCON display,Scale:" + ee.Message);
            }
        }

        /// <summary>
        /// 自适应图像显示，根据图像的宽高比自动计算大小，使图像内容全部显示在窗口内
        /// </summary>
        public void Fit()
        {
            // Compares the window and image aspect ratios and widens the part in the short
            // direction, so the whole image shows undistorted and centered.
            double r = (double)Width / (double)Height;
            double m = (double)m_szImage.Width / (double)m_szImage.Height;
            double row1 = 0, col1 = 0;
            double row2 = m_szImage.Height, col2 = m_szImage.Width;
            if (r > m)
            {
                // The window is relatively wider: the part keeps all image rows and widens its
                // columns to match the window ratio. E.g. an 800x400 window and a 1000x1000 image
                // give 2000 columns, col1 = -500 and col2 = 1500, leaving 500 empty columns on
                // each side.
                double h = Width * ((double)m_szImage.Height / (double)Height);
                double hMoveDis = (m_szImage.Width - h) / 2;
                col1 = hMoveDis;
                col2 = m_szImage.Width - hMoveDis;
            }
            else
            {
                // The window is relatively taller: the part keeps all columns and widens its rows
                // the same way.
                double h = Height * ((double)m_szImage.Width / (double)Width);
                double hMoveDis = (m_szImage.Height - h) / 2;
                row1 = hMoveDis;
                row2 = m_szImage.Height - hMoveDis;
            }
            HOperatorSet.SetPart(HalconWindow, row1, col1, row2, col2);
            Refresh();
        }

        /// <summary>
        /// Drops the base image and all overlays without redrawing and without going through the
        /// Image setter, so m_szImage keeps the last size.
        /// </summary>
        public void Clear()
        {
            m_hiImage = null;
            lock (DisplayItems)
            {
                DisplayItems.Clear();
            }
            lock (m_lstDisplayImages)
            {
                m_lstDisplayImages.Clear();
            }
        }

        /// <summary>
        /// 清除窗口上当前显示的所有绘制内容
        /// </summary>
        public void ClearWindow()
        {
            // Erases only the drawn pixels; the stored items remain and come back on the next
            // Refresh.
            this.HalconWindow.ClearWindow();
        }
        /// <summary>
        /// 显示完整图像
        /// </summary>
        public void Full()
        {
            // Maps the whole image onto the whole window, so the image is stretched when the
            // aspect ratios differ.
            HOperatorSet.SetPart(HalconWindow, 0, 0, m_szImage.Height, m_szImage.Width);
            Refresh();
        }

        public void OriginalSize()
        {
            // A part the size of the window in pixels shows the image at 1:1 from its top-left
            // corner.
            HOperatorSet.SetPart(HalconWindow, 0, 0, Height, Width);
            Refresh();
        }

        #region 静态工具函数
        /// <summary>
        /// Parses "#rrggbbaa" with alpha last, e.g. "#ff000080" gives red with alpha 128; text not
        /// starting with '#' is looked up as a color name.
        /// </summary>
        public static Color String2Color(string strColor)
        {
            try
            {
                if (strColor[0] == '#')
                {
                    int start = 1;
                    int r = Convert.ToInt32(strColor.Substring(start, 2), 16);
                    start += 2;
                    int g = Convert.ToInt32(strColor.Substring(start, 2), 16);
                    start += 2;
                    int b = Convert.ToInt32(strColor.Substring(start, 2), 16);
                    start += 2;
                    int a = Convert.ToInt32(strColor.Substring(start, 2), 16);
                    return Color.FromArgb(a, r, g, b);
                }
                else
                {
                    return Color.FromName(strColor);
                }
            }
            catch
            {
                // Null, empty or too-short input, e.g. "#ff0000" with no alpha, throws inside the
                // try and returns red.
                return Color.Red;
            }
        }
        /// <summary>
        /// Inverse of String2Color: two lowercase hex digits per channel with alpha last, e.g. ARGB
        /// (255, 10, 0, 200) gives "#0a00c8ff".
        /// </summary>
        public static string Color2String(Color color)
        {
            return ("#" + color.R.ToString("X").ToLower().PadLeft(2, '0') +
                color.G.ToString("X").ToLower().PadLeft(2, '0') +
                color.B.ToString("X").ToLower().PadLeft(2, '0') +
                color.A.ToString("X").ToLower().PadLeft(2, '0'));
        }
        #endregion

        #region 绘制图形
        public void PaintCross(Point2d location, Color color, float size)
        {
            // Y is passed as row and X as column, as in the other paint methods.
            HOperatorSet.GenCrossContourXld(out HObject obj, location.Y, location.X, size, 0.78);
            Display(obj, Color2String(color));
        }

        public void PaintLine(Line2d line, Color color, float size)
        {
            // A rectangle region along the line, with half-length equal to half the line length
            // and half-width size/2, centered on the line's midpoint.
            HOperatorSet.GenRectangle2(out HObject obj, line.Mid.Y, line.Mid.X,
                Math.PI - line.Rad, line.Length / 2, size / 2);
            // Circles of radius 1.5 times the size mark both end points and are merged with the
            // rectangle into one region.
            HOperatorSet.GenCircle(out HObject start, line.Start.Row, line.Start.Column, size * 1.5);
            HOperatorSet.GenCircle(out HObject end, line.End.Row, line.End.Column, size * 1.5);

            HOperatorSet.Union2(obj, start, out HObject retobj);
            HOperatorSet.Union2(retobj, end, out retobj);
            Display(retobj, Color2String(color));
        }

        public void PaintLineLengthen(Line2d line, Color color, float size)
        {
            // Needs a base image; its size defines the border that the line is extended to.
            Image.GetImageSize(out int width, out int height);
            //求无穷长的直线和边界的交点
            Pose2d p1 = Geomtry2d.Intersection(line, new Line2d(0, 0, width, 0));
            Pose2d p2 = Geomtry2d.Intersection(line, new Line2d(0, 0, 0, height));
            Pose2d p3 = Geomtry2d.Intersection(line, new Line2d(width, 0, width, height));
            Pose2d p4 = Geomtry2d.Intersection(line, new Line2d(0, height, width, height));
            HOperatorSet.GenRectangle1(out HObject rect, 0, 0, height, width);
            HOperatorSet.GenContourRegionXld(rect, out HObject contours, "border");
            // Intersects the infinite line through Start and End with the image border; the first
            // two intersections become the drawn line's end points, so a line that misses the
            // image makes row[1] throw.
            HOperatorSet.IntersectionLineContourXld(contours, line.Start.Row, line.Start.Column,
                line.End.Row, line.End.Column, out HTuple row, out HTuple col, out HTuple isOverlapping);
            //用交点画线
            PaintLine(new Line2d(col[0].D, row[0].D, col[1].D, row[1].D), color, size);
        }

        public void PaintCircle(Circle2d circle, Color color, float size)
        {
            // Y is passed as row and X as column.
            HOperatorSet.GenCircleContourXld(out HObject obj, circle.Y, circle.X, circle.Radius, 0, 6.28318, "positive", 1);
            Display(obj, Color2String(color));
        }

        public void PaintRectangle(Rectangle2d rect2d, Color color, float size)
        {
            // Converts the corner rectangle into a rotated one with its center and angle 0; e.g.
            // X=10, Y=20, Width=100, Height=40 gives center (60, 40).
            PaintRotatedRectangle(new RotatedRectangle2d(rect2d.X + rect2d.Width / 2, rect2d.Y + rect2d.Height / 2,
                rect2d.Width, rect2d.Height, 0), color, size);
        }

        public void PaintRotatedRectangle(RotatedRectangle2d roRect2d, Color color, float size)
        {
            // Width and Height are halved because the HALCON operator takes half-lengths.
            HOperatorSet.GenRectangle2ContourXld(out HObject obj, roRect2d.Y, roRect2d.X,
                roRect2d.Radian, roRect2d.Width / 2, roRect2d.Height / 2);
            Display(obj, Color2String(color));
        }

        public void PaintString(string text, Point2d location, Color color, float size)
        {
            // Same as the full overload with bold off.
            PaintString(text, location, color, size, false);
        }
        public void PaintString(string text, Point2d location, Color color, float size, bool isBlod)
        {
            string c_color = Color2String(color);

            // The color is stored as a HALCON color string; Display sets the font, draws the
            // string and stores it.
            HWindowDisplayString str = new HWindowDisplayString(text, location, c_color,
                size, isBlod);
            Display(str);
        }

        /// <summary>
        /// 清除当前窗体上所有的绘制内容
        /// </summary>
        public virtual void ClearPaint()
        {
            // The overlay images go with the overlays, so mouse gray values come from Image again.
            lock (DisplayItems)
            {
                // The base image is kept, so the Refresh below shows only the image.
                DisplayItems.Clear();
            }
            lock (m_lstDisplayImages)
            {
                m_lstDisplayImages.Clear();
            }

            Refresh();
        }

        #endregion
        /// <summary>
        /// Appends an increasing number until the name is unused, e.g. "roi" becomes "roi1"; if
        /// "roi1" also exists, the next pass appends 2 and gives "roi12".
        /// </summary>
        protected void ItemRename(HWindowDisplayItem item)
        {
            int suffix = 1;
            lock (DisplayItems)
            {
                while (DisplayItems.Contains(item.Name))
                {
                    item.Name += suffix++;
                }
            }
        }
    }
}
