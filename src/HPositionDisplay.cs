/*
 * Shows mouse-position readouts for a Halcon image view in a strip of three labels: a free message
 * on the left, a text with image size, position and channel values, and a square colour swatch on
 * the right. UpdateLocationInfo builds the readout text and tints the swatch from the channel
 * values. OnHWindowLocationChaneged has an event-handler signature, so it can be subscribed
 * directly to a mouse-location event.
 */
using Brarilia.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 位置信息显示对象。
    /// 使用方式：
    /// 与Halcon界面控件搭配，订阅界面控件的鼠标位置变化事件，
    /// 然后调用事件实现函数传入<see cref="DisplayMouseLocationChangedEventArgs"/>类型的参数e进行显示
    /// </summary>
    public partial class HPositionDisplay : UserControl
    {
        public string Message
        {
            get { return lb_Message.Text; }
            set { lb_Message.Text = value; }
        }

        public HPositionDisplay()
        {
            InitializeComponent();
            this.BorderStyle = BorderStyle.FixedSingle;
            lb_RGB.BorderStyle = BorderStyle.FixedSingle;
            this.AutoScaleMode = AutoScaleMode.None;
        }

        /// <summary>
        /// 更新位置信息
        /// </summary>
        /// <param name="locationInfo"></param>
        public void UpdateLocationInfo(DisplayMouseLocationChangedEventArgs locationInfo)
        {
            // The position is printed row first, as (Y,X). A 640 by 480 image at X 35, Y 12 with
            // values 10, 20, 30 gives "640*480  (12,35)  [10,20,30]".
            string text = string.Format("{0}*{1}  ({2},{3})", locationInfo.ImageSize.Width, locationInfo.ImageSize.Height, locationInfo.Pos.Y, locationInfo.Pos.X);
            text += "  [";
            foreach (object val in locationInfo.ChannelValues)
            {
                // Floating-point values are shown with four decimals, so 1.5 becomes 1.5000.
                if (TypeInfo.IsFloat(val.GetType()))
                {
                    text += Convert.ToDouble(val).ToString("f4");
                }
                else
                {
                    text += val.ToString();
                }
                text += ",";
            }
            // This drops the trailing comma; with no channel values there is none.
            text = text.TrimEnd(',');
            text += "]";
            label_Text.Text = text;
            Color color = Color.Black;
            try
            {
                int r = 0, g = 0, b = 0;
                // Three values map to red, green and blue, a single value to a grey level, and any
                // other count leaves the swatch black.
                if (locationInfo.ChannelValues.Length == 3)
                {
                    r = DataConvert.ToInt32(locationInfo.ChannelValues[0], 0);
                    g = DataConvert.ToInt32(locationInfo.ChannelValues[1], 0);
                    b = DataConvert.ToInt32(locationInfo.ChannelValues[2], 0);
                }
                else if (locationInfo.ChannelValues.Length == 1)
                {
                    r = DataConvert.ToInt32(locationInfo.ChannelValues[0], 0);
                    g = r; b = r;
                }
                // Each component is clamped into 0..255, so 300 becomes 255 and -5 becomes 0;
                // Color.FromArgb throws on values outside that range.
                if (r < 0) { r = 0; }
                if (g < 0) { g = 0; }
                if (b < 0) { b = 0; }
                if (r > 255) { r = 255; }
                if (g > 255) { g = 255; }
                if (b > 255) { b = 255; }
                color = Color.FromArgb(r, g, b);
            }
            catch (Exception) { }
            // If any conversion throws, the swatch stays black.
            lb_RGB.BackColor = color;
        }

        public void OnHWindowLocationChaneged(object sender, DisplayMouseLocationChangedEventArgs e)
        {
            UpdateLocationInfo(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the swatch square by matching its width to its docked height.
            lb_RGB.Width = lb_RGB.Height;
        }
    }
}
