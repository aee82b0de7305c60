/*
 * Shows a sequence of gray values as a step-line chart that fills the control, with no legend and
 * no vertical X grid lines. InitializeComponent builds the single chart area and series, and
 * RefreshGray replaces that series' points.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Brarilia.Halcon
{
    public class ContourDisplay : UserControl
    {
        #region 私有成员

        private IContainer components;
        private Chart chart;

        #endregion

        #region 构造函数


        public ContourDisplay()
        {
            InitializeComponent();
        }
       

        #endregion

        #region 公共方法

        public void RefreshGray(double[] grayValues)
        {

            chart.Series[0].Points.Clear();

            // X positions start at 1, so values {10, 20} become the points (1,10) and (2,20).
            var x = 1;
            foreach (var val in grayValues)
            {
                chart.Series[0].Points.AddXY(x++, val);
            }

        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            this.chart = new Chart();
            ((ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // chart
            // 
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.Name = "ChartArea1";
            this.chart.ChartAreas.Add(chartArea1);
            this.chart.Dock = DockStyle.Fill;
            legend1.Enabled = false;
            legend1.Name = "Legend1";
            this.chart.Legends.Add(legend1);
            this.chart.Location = new Point(0, 0);
            this.chart.Name = "chart";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = SeriesChartType.StepLine;
            series1.IsVisibleInLegend = false;
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart.Series.Add(series1);
            this.chart.Size = new Size(747, 532);
            this.chart.TabIndex = 0;
            this.chart.Text = "chart1";
            // 
            // ContourDisplay
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chart);
            this.Name = "ContourDisplay";
            this.Size = new Size(747, 532);
            ((ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
        }
    }



   
}
