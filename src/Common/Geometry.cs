/*
 * Plain 2D shapes and poses in image coordinates, where X is the column and Y the row, plus the
 * argument and mode types used by image display controls. Line2d works out its midpoint, direction
 * and length from its two end points each time they are read. Geomtry2d.Intersection combines two
 * lines into a Pose2d holding the crossing point and the angle between them.
 */
using System;
using System.Drawing;

namespace Brarilia.Common
{
    /// <summary>
    /// 点：X为列，Y为行
    /// </summary>
    public class Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Row => Y;
        public double Column => X;

        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// 从(x1, y1)到(x2, y2)的线段
    /// </summary>
    public class Line2d
    {
        public Point2d Start { get; set; }
        public Point2d End { get; set; }

        public Line2d(double x1, double y1, double x2, double y2)
        {
            Start = new Point2d(x1, y1);
            End = new Point2d(x2, y2);
        }

        /// <summary>
        /// Computed anew on each read, so it follows later changes to Start and End.
        /// </summary>
        public Point2d Mid => new Point2d((Start.X + End.X) / 2, (Start.Y + End.Y) / 2);

        /// <summary>
        /// 从Start到End的方向，即atan2(dy, dx)
        /// </summary>
        public double Rad => Math.Atan2(End.Y - Start.Y, End.X - Start.X);

        /// <summary>
        /// A line whose end points coincide has Length 0 and a Rad of 0, since Math.Atan2(0, 0) is
        /// 0.
        /// </summary>
        public double Length => Math.Sqrt((End.X - Start.X) * (End.X - Start.X) + (End.Y - Start.Y) * (End.Y - Start.Y));
    }

    public class Circle2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
    }

    /// <summary>
    /// 与坐标轴平行的矩形；X和Y为左上角
    /// </summary>
    public class Rectangle2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// 绕中心(X, Y)旋转Radian的矩形
    /// </summary>
    public class RotatedRectangle2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Radian { get; set; }

        public RotatedRectangle2d(double x, double y, double width, double height, double radian)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Radian = radian;
        }
    }

    /// <summary>
    /// 带角度的位置
    /// </summary>
    public class Pose2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Angle { get; set; }

        public Pose2d(double x, double y, double angle)
        {
            X = x;
            Y = y;
            Angle = angle;
        }
    }

    public static class Geomtry2d
    {
        /// <summary>
        /// 两条无限长直线的交点及其夹角；两线平行时返回null
        /// </summary>
        public static Pose2d Intersection(Line2d line1, Line2d line2)
        {
            double dx1 = line1.End.X - line1.Start.X, dy1 = line1.End.Y - line1.Start.Y;
            double dx2 = line2.End.X - line2.Start.X, dy2 = line2.End.Y - line2.Start.Y;
            // Cross product of the two direction vectors. It is zero when the lines are parallel
            // or when either line has coincident end points. The 1e-12 limit is absolute, so it
            // does not scale with the size of the coordinates.
            double det = dx1 * dy2 - dy1 * dx2;
            if (Math.Abs(det) < 1e-12)
                return null;
            // Parameter along line1 from Cramer's rule. For line1 (0,0)-(2,0) and line2
            // (1,-1)-(1,1), det = 4 and t = (1*2 - (-1)*0) / 4 = 0.5, giving the point (1, 0).
            double t = ((line2.Start.X - line1.Start.X) * dy2 - (line2.Start.Y - line1.Start.Y) * dx2) / det;
            // The angle is line2's direction minus line1's and is not wrapped, so it lies between
            // -2π and 2π; in the example above it is π/2 - 0 = π/2.
            return new Pose2d(line1.Start.X + t * dx1, line1.Start.Y + t * dy1, line2.Rad - line1.Rad);
        }
    }

    /// <summary>
    /// 显示控件在窗口中放置新图像的方式
    /// </summary>
    public enum AutoDisplayMode
    {
        None,
        Original,
        Fit,
        Full
    }

    /// <summary>
    /// 鼠标在显示控件上的图像位置、图像尺寸和该像素各通道的值
    /// </summary>
    public class DisplayMouseLocationChangedEventArgs : EventArgs
    {
        public Point Pos { get; protected set; }
        public Size ImageSize { get; protected set; }
        public object[] ChannelValues { get; protected set; }

        public DisplayMouseLocationChangedEventArgs(Point pos, Size imageSize, object[] channelValues)
        {
            Pos = pos;
            ImageSize = imageSize;
            ChannelValues = channelValues;
        }
    }

    public interface IImageDisplay<T> { }

    public interface IImageDisplayPainter { }

    public interface IImageGraphics<T> { }

    public interface IImageCalibration { }

    public interface IImageCalibration<TSrc, TDst> { }
}
