using System.Windows.Forms;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 高度图像显示控件
    /// </summary>
    public class HWindowHeightImageView : UserControl
    {
        /// <summary>
        /// 图像显示窗口
        /// </summary>
        public HWindowDisplay WindowDisplay { get; protected set; }

        /// <summary>
        /// Must run before Display, which uses WindowDisplay.
        /// </summary>
        public virtual void Initialize()
        {
            WindowDisplay = new HWindowDisplay();
            WindowDisplay.Dock = DockStyle.Fill;
            Controls.Add(WindowDisplay);
        }

        /// <summary>
        /// 显示高度图像：有彩色图时显示彩色图，否则显示原图；null清空窗口
        /// </summary>
        public void Display(HeightImageGroup group)
        {
            if (group == null)
            {
                WindowDisplay.Image = null;
                WindowDisplay.ClearWindow();
                return;
            }
            // RGB takes precedence over Source, and Gray is never shown here.
            WindowDisplay.Image = group.RGB ?? group.Source;
        }
    }
}
