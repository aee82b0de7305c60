using System;
using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 鼠标位置变化
    /// 当鼠标触发 mouseMove 事件时, 需要有三个坐标
    /// <para>(1)绘制窗口坐标系, HWidnow.RelWidth,RelHeight 是画面窗口缩放系数</para>
    /// <para>(2)画斑当前图像坐标系, 此时应记录图象的缩放系数: 放大,缩小,窗口范围等</para>
    /// <para>(3)特征分析坐标系</para>
    /// <para>图象坐标系的缩放系数: 鼠标触发事情时需要,HImageView清理使需要</para>
    /// </summary>
    public class HWindowLocationChanegedEventArgs : EventArgs
    {
        /// <summary>
        /// 相应窗口的坐标
        /// </summary>
        public int Column { get; protected set; }

        /// <summary>
        /// 相应窗口的坐标
        /// </summary>
        public int Row { get; protected set; }

        /// <summary>
        /// 像素灰度
        /// </summary>
        public double[] ChannelValues { get; protected set; }

        /// <summary>
        /// Row and col are stored as given. Gray is converted to doubles, so each array element is
        /// one channel value of the pixel, one for grey images, three for colour.
        /// </summary>
        public HWindowLocationChanegedEventArgs(int row, int col, HTuple gray)
        {
            this.Column = col;
            this.Row = row;
            this.ChannelValues = gray.ToDArr();
        }
    }
}
