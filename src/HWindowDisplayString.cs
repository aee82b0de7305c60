/*
 * Draws a text string at an image coordinate in a HALCON window, setting colour and font first
 * when they are given; font strings are built as name, style and size from DefaultFontName.
 */
using System;

using Newtonsoft.Json;

using Brarilia.Common;

using HDevEngineCs = HalconDotNet.HDevEngine;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// Halcon窗口显示字符串
    /// </summary>
    public class HWindowDisplayString : HWindowDisplayItem
    {
        /// <summary>
        /// 字体字符串
        /// </summary>
        public string FontString { get; set; }

        /// <summary>
        /// 输出位置
        /// </summary>
        public Point2d Location { get; set; }

        /// <summary>
        /// 输出值
        /// </summary>
        public new string Value { get; set; }

        /// <summary>
        /// Used only when the second constructor builds FontString; changing it later does not
        /// rebuild the font string.
        /// </summary>
        public float Size { get; set; }

        public bool IsBlod { get; set; }

        public bool DisplayImagePixel { get; set; }

        public HWindowDisplayString(string value, Point2d location)
        {
            // An empty FontString makes Display keep the window's current font.
            this.FontString = string.Empty;
            // The base constructor has already set its own name; it is overwritten here.
            Name = "HWindowDisplayString";
            Location = location;
            Value = value;
            Size = 3;
            IsBlod = false;
            DisplayImagePixel = true;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public HWindowDisplayString(string value, Point2d location, string color, float size, bool isBlod) : this(value, location)
        {
            Color = color;
            Size = size;
            IsBlod = isBlod;
            // Example: size 12.7 with isBlod true gives DefaultFontName followed by "-Bold-12".
            this.FontString = GetFontString(this.Size, this.IsBlod);
        }
        public static string DefaultFontName = "黑体";
        public override void Display(HWindow window)
        {
            // As in the base class, an empty Color keeps the window's current colour.
            if (!string.IsNullOrEmpty(this.Color))
            {
                window.SetColor(this.Color);
            }
            try
            {
                if (!string.IsNullOrEmpty(this.FontString))
                {
                    window.SetFont(this.FontString);
                }
                // Location.Y is passed as row and Location.X as column in image coordinates; the
                // string Value declared here is shown, not the base HObject Value, and "box" false
                // draws no background box.
                window.DispText(this.Value, "image", this.Location.Y, this.Location.X, this.Color ?? "", new HTuple("box"), new HTuple("false"));
            }
            catch (Exception ex)
            {
                LogManage.LogException(LogLevel.Notice, "halcon window display string obj exception", ex);
            }
        }

        public static string GetFontString(float size, bool isBlod)
        {
            // The int cast truncates the size, so 9.9 becomes 9.
            return string.Format("{0}-{1}-{2}", HWindowDisplayString.DefaultFontName, (isBlod ? "Bold" : "Normal"), (int)size);
        }
    }
}
