/*
 * Draws shapes and text onto an image off screen. A HALCON buffer window is sized to the input
 * image and the image is displayed into it. Each Paint method draws over it, and Output dumps the
 * window's current content as a new image. Set Input first, because assigning it redraws the image
 * and covers anything painted before. Colour, draw mode, line width and font are window state, so
 * a value set by one Paint call stays in effect for later ones.
 */
using System;

using Brarilia.Common;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// Halcon绘图相关函数
    /// </summary>
    public class HcImageGraphics : IImageGraphics<HImage>, IDisposable
    {
        public HcImageGraphics()
        {
            // A 1x1 buffer window needs no screen; its real size is set when Input is assigned.
            this.m_hWindow = new HWindow(0, 0, 1, 1, IntPtr.Zero, "buffer", "");
        }

        private HImage m_imgInput;

        /// <summary>
        /// 输入源图像
        /// </summary>
        public HImage Input
        {
            get
            {
                return this.m_imgInput;
            }
            set
            {
                this.m_imgInput = value;

                if (this.m_imgInput != null)
                {
                    int width, height;
                    this.m_imgInput.GetImageSize(out width, out height);

                    // Window and part both match the image size, so one window pixel is one image
                    // pixel and painted coordinates are image coordinates; a 640x480 image gives
                    // part rows 0 to 479 and columns 0 to 639.
                    this.m_hWindow.SetWindowExtents(0, 0, width, height);
                    this.m_hWindow.SetPart(0, 0, height - 1, width - 1);

                    this.m_hWindow.DispObj(this.m_imgInput);
                }
                else
                {
                    // A null input only clears the buffer window.
                    this.m_hWindow.ClearWindow();
                }
            }
        }

        /// <summary>
        /// 当前图形对象的处理结果
        /// </summary>
        public HImage Output
        {
            get
            {
                // Each read dumps a new image of the current window content.
                return this.m_hWindow.DumpWindowImage();
            }
        }

        /// <summary>
        /// 绘制圆形
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="lineWidth"></param>
        /// <param name="color"></param>
        public void PaintCircle(Circle2d circle, double lineWidth, System.Drawing.Color color)
        {
            HObject objClip, objCircle;
            HOperatorSet.GenCircle(out objCircle, circle.Y, circle.X, circle.Radius);
            // The stroke is the ring between the radius and radius plus lineWidth, so it lies
            // outside the circle: radius 50 with lineWidth 3 paints the band from 50 to 53.
            HOperatorSet.GenCircle(out objClip, circle.Y, circle.X, circle.Radius + lineWidth);

            HObject objPaint;
            HOperatorSet.Difference(objClip, objCircle, out objPaint);

            SetColor(this.m_hWindow, color);

            // The ring region is displayed with the window's current draw mode, which PaintObj may
            // have set to margin.
            this.m_hWindow.DispObj(objPaint);

            objClip.Dispose();
            objCircle.Dispose();
            objPaint.Dispose();
        }

        /// <summary>
        /// 绘制线段
        /// </summary>
        /// <param name="line"></param>
        /// <param name="lineWidth"></param>
        /// <param name="color"></param>
        public void PaintLine(Line2d line, double lineWidth, System.Drawing.Color color)
        {
            HObject objPaint;
            HOperatorSet.GenRectangle2(out objPaint, line.Mid.Y, line.Mid.X, Math.PI - line.Rad, line.Length / 2, lineWidth / 2);
            SetColor(this.m_hWindow, color);
            this.m_hWindow.DispObj(objPaint);
            objPaint.Dispose();
        }

        /// <summary>
        /// 绘制矩形
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="lineWidth"></param>
        /// <param name="color"></param>
        public void PaintRect(RotatedRectangle2d rect, double lineWidth, System.Drawing.Color color)
        {
            HObject objClip, objRect;
            // As with circles, the frame lies outside the rectangle: width 40, height 20 and
            // lineWidth 2 give an outer 44 by 24 rectangle minus the inner 40 by 20.
            HOperatorSet.GenRectangle2(out objClip, rect.Y, rect.X, rect.Radian, rect.Width / 2 + lineWidth, rect.Height / 2 + lineWidth);
            HOperatorSet.GenRectangle2(out objRect, rect.Y, rect.X, rect.Radian, rect.Width / 2, rect.Height / 2);

            HObject objPaint;
            HOperatorSet.Difference(objClip, objRect, out objPaint);

            objClip.Dispose();
            objRect.Dispose();

            SetColor(this.m_hWindow, color);

            this.m_hWindow.DispObj(objPaint);
            objPaint.Dispose();
        }

        /// <summary>
        /// 绘制矩形
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="lineWidth"></param>
        /// <param name="color"></param>
        public void PaintRect(Rectangle2d rect, double lineWidth, System.Drawing.Color color)
        {
            // X and Y are treated as the top-left corner and shifted to the centre, e.g. X 10 with
            // width 40 gives centre X 30, with angle 0.
            this.PaintRect(new RotatedRectangle2d(rect.X + rect.Width / 2, rect.Y + rect.Height / 2, rect.Width, rect.Height, 0), lineWidth, color);
        }

        /// <summary>
        /// 绘制文字
        /// </summary>
        /// <param name="text"></param>
        /// <param name="point"></param>
        /// <param name="font"></param>
        /// <param name="foreColor"></param>
        public void PaintText(string text, Point2d point, System.Drawing.Font font, System.Drawing.Color foreColor)
        {
            // Only size and bold are taken from font; the face is always DefaultFontName.
            string halconFont = HWindowDisplayString.GetFontString(font.Size, font.Bold);
            this.m_hWindow.SetFont(halconFont);

            this.m_hWindow.DispText(text, "image", point.Y, point.X, HWindowDisplay.Color2String(foreColor), new HTuple("box"), new HTuple("false"));
        }

        /// <summary>
        /// 绘制对象
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="lineWidth"></param>
        /// <param name="color"></param>
        /// <param name="IsMargin"></param>
        public void PaintObj(HObject obj, double lineWidth, System.Drawing.Color color, bool IsMargin)
        {
            SetColor(this.m_hWindow, color);
            // Draw mode and line width stay set on the window for later Paint calls.
            this.m_hWindow.SetDraw(IsMargin ? "margin" : "fill");
            this.m_hWindow.SetLineWidth(lineWidth);
            this.m_hWindow.DispObj(obj);
        }

        /// <summary>
        /// 设置绘图颜色
        /// </summary>
        /// <param name="window"></param>
        /// <param name="color"></param>
        public static void SetColor(HWindow window, System.Drawing.Color color)
        {
            window.SetColor(HWindowDisplay.Color2String(color));
        }

        /// <summary>
        /// 绘制叉号
        /// </summary>
        /// <param name="point"></param>
        /// <param name="lineWidth"></param>
        /// <param name="crossLength"></param>
        /// <param name="rad"></param>
        /// <param name="color"></param>
        public void PaintCross(Point2d point, double lineWidth, double crossLength,  double rad, System.Drawing.Color color)
        {
            HObject objCross;
            HOperatorSet.GenCrossContourXld(out objCross, point.Y, point.X, crossLength, rad);

            SetColor(this.m_hWindow, color);
            // Like PaintObj, this sets the window's line width for later Paint calls too.
            this.m_hWindow.SetLineWidth(lineWidth);
            this.m_hWindow.DispObj(objCross);
            objCross.Dispose();
        }

        HWindow m_hWindow;

        public void Dispose()
        {
            // Only the buffer window is disposed here; the Input image is not.
            this.m_hWindow.Dispose();
        }
    }
}
