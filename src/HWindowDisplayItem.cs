/*
 * Pairs a HALCON iconic object with an optional colour and name and draws it into a HALCON window;
 * the collection class groups such items.
 */
using System;

using Newtonsoft.Json;

using Brarilia.Common;

using HDevEngineCs = HalconDotNet.HDevEngine;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// Halcon窗口显示元素
    /// </summary>
    public class HWindowDisplayItem : NameObject
    {
        public string Color { get; set; }
        public HObject Value { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public HWindowDisplayItem() : base()
        {
            // Default name, kept when the constructor below receives an empty name.
            Name = "HWindowDisplayItem";
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public HWindowDisplayItem(HObject value, string color = "", string name = "") : this()
        {
            Value = value;
            Color = color;

            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }
        }

        /// <summary>
        /// 显示元素
        /// </summary>
        /// <param name="window"></param>
        public virtual void Display(HWindow window)
        {
            // A null or empty Color keeps whatever colour the window already has.
            if (!string.IsNullOrEmpty(Color))
            {
                window.SetColor(Color);
            }

            try
            {
                window.DispObj(Value);
            }
            catch (Exception ex)
            {
                // Display errors are logged at Notice level and not rethrown, so the call returns
                // normally.
                LogManage.LogException(LogLevel.Notice, "halcon window display obj exception", ex);
            }
        }

        /// <summary>
        /// 显示元素
        /// </summary>
        /// <param name="windowDisp"></param>
        public virtual void Display(HWindowDisplay windowDisp)
        {
            // Draws into the HalconWindow of the given display control.
            Display(windowDisp.HalconWindow);
        }
    }


    /// <summary>
    /// 将HObject显示道HWindow控件的元素集合
    /// </summary>
    public class HWindowDisplayItemCollection : NCollection<HWindowDisplayItem>
    {
        public HWindowDisplayItemCollection() : base() { }
    }
}
