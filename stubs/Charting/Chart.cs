// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's copy throws in
// Chart.BeginInit): a small chart control with the members ContourDisplay uses, which draws its
// series as step lines scaled to the control.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        StepLine
    }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
    }

    public class Axis
    {
        public Grid MajorGrid { get; } = new Grid();
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Axis AxisX { get; } = new Axis();
    }

    public class Legend
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }

        public DataPoint(double x, double y)
        {
            XValue = x;
            YValues = new[] { y };
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal Chart Owner;

        public DataPoint AddXY(double x, double y)
        {
            var point = new DataPoint(x, y);
            Add(point);
            return point;
        }

        protected override void InsertItem(int index, DataPoint item) { base.InsertItem(index, item); Owner?.Invalidate(); }
        protected override void ClearItems() { base.ClearItems(); Owner?.Invalidate(); }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public SeriesChartType ChartType { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
        public Color Color { get; set; } = Color.SteelBlue;
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class SeriesCollection : Collection<Series>
    {
        internal Chart Owner;

        protected override void InsertItem(int index, Series item)
        {
            item.Points.Owner = Owner;
            base.InsertItem(index, item);
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public Collection<Legend> Legends { get; } = new Collection<Legend>();
        public SeriesCollection Series { get; }

        public Chart()
        {
            Series = new SeriesCollection { Owner = this };
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>The window position of a point, with the data's range spread over the control less a margin.</summary>
        internal static PointF Scale(double x, double y, RectangleF area, double xMin, double xMax, double yMin, double yMax)
        {
            double sx = xMax > xMin ? (x - xMin) / (xMax - xMin) : 0.5;
            double sy = yMax > yMin ? (y - yMin) / (yMax - yMin) : 0.5;
            return new PointF((float)(area.Left + sx * area.Width), (float)(area.Bottom - sy * area.Height));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var area = new RectangleF(10, 10, Math.Max(1, Width - 20), Math.Max(1, Height - 20));
            var all = Series.SelectMany(s => s.Points).ToList();
            if (all.Count == 0)
                return;
            double xMin = all.Min(p => p.XValue), xMax = all.Max(p => p.XValue);
            double yMin = all.Min(p => p.YValues[0]), yMax = all.Max(p => p.YValues[0]);
            foreach (var series in Series)
            {
                var points = series.Points.Select(p => Scale(p.XValue, p.YValues[0], area, xMin, xMax, yMin, yMax)).ToList();
                var path = points.Take(1).ToList();
                for (int i = 1; i < points.Count; i++)
                {
                    path.Add(new PointF(points[i].X, points[i - 1].Y));
                    path.Add(points[i]);
                }
                using (var pen = new Pen(series.Color, 2))
                {
                    if (path.Count > 1)
                        e.Graphics.DrawLines(pen, path.ToArray());
                    else
                        e.Graphics.FillRectangle(pen.Brush, path[0].X - 1, path[0].Y - 1, 3, 3);
                }
            }
        }
    }
}
