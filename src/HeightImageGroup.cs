using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 高度图像及其显示用的灰度图和彩色图
    /// </summary>
    public class HeightImageGroup
    {
        public HImage Source { get; set; }

        /// <summary>
        /// Not shown by HWindowHeightImageView, which uses RGB or Source.
        /// </summary>
        public HImage Gray { get; set; }

        public HImage RGB { get; set; }
    }
}
