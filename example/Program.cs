using System;
using System.Windows.Forms;
using Brarilia.Halcon;

namespace Brarilia.Halcon.Example
{
    /// <summary>
    /// A window with the 3D view (height image and 3D model) and the position display of the
    /// height image window below it.
    /// </summary>
    public class MainForm : Form
    {
        public H3DOperateView OperateView { get; }

        public HPositionDisplay PositionDisplay { get; }

        public MainForm()
        {
            Text = "Brarilia.Halcon";

            OperateView = new H3DOperateView { Dock = DockStyle.Fill };
            PositionDisplay = new HPositionDisplay { Dock = DockStyle.Bottom };
            Controls.Add(OperateView);
            Controls.Add(PositionDisplay);

            OperateView.Initialize();
            OperateView.HeightImageView.WindowDisplay.PositionDisplay = PositionDisplay;

            // Sized after Initialize, so the view splits its panel between the two windows.
            Width = 1000;
            Height = 560;
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
