using System.Drawing;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 控件使用的图片资源（嵌入在程序集中）
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// 划线按钮图标
        /// </summary>
        internal static Bitmap line
        {
            get
            {
                using (var stream = typeof(Resource).Assembly.GetManifestResourceStream("Brarilia.Halcon.Resources.line.png"))
                using (var image = new Bitmap(stream))
                    return new Bitmap(image);
            }
        }
    }
}
