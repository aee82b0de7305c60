/*
 * Drives HWindowRecordDisplay and its companion controls by calling the protected mouse handlers
 * through the nested Display subclass, then checks the HALCON window part and the dumped window
 * image. The fixed 800 by 400 size makes the expected image parts computable by hand, and
 * AssertPart compares them to six decimal places. Other tests cover unique item names, the paint
 * helpers, colour text, the HPositionDisplay label and swatch, pixel-exact region filling,
 * HcRecords and the ContourDisplay chart.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Brarilia.Common;
using HalconDotNet;
using Xunit;
using static Brarilia.Halcon.Tests.TestImages;

namespace Brarilia.Halcon.Tests
{
    /// <summary>The display controls, driven with the mouse events WinForms raises (under Xvfb).</summary>
    public class DisplayTests
    {
        /// <summary>Raises the mouse events of a display as WinForms would.</summary>
        class Display : HWindowRecordDisplay
        {
            /// <summary>
            /// 800 wide by 400 high: the 2:1 window shape is what produces the column ranges
            /// asserted below.
            /// </summary>
            public Display() { Size = new Size(800, 400); }

            public void Move(int x, int y, MouseButtons button = MouseButtons.None) => OnMouseMove(new MouseEventArgs(button, 0, x, y, 0));
            /// <summary>
            /// The click count is passed through, so clicks 2 stands for a double-click.
            /// </summary>
            public void Down(int x, int y, MouseButtons button, int clicks = 1) => OnMouseDown(new MouseEventArgs(button, clicks, x, y, 0));
            public void Up(int x, int y, MouseButtons button) => OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
            public void Wheel(int x, int y, int delta) => OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, x, y, delta));

            public double[] Part()
            {
                // GetPart returns row1, col1, row2, col2 of the image area currently mapped onto
                // the window.
                HalconWindow.GetPart(out HTuple r1, out HTuple c1, out HTuple r2, out HTuple c2);
                return new[] { r1.D, c1.D, r2.D, c2.D };
            }
        }

        static void AssertPart(double[] expected, double[] actual)
        {
            for (int i = 0; i < 4; i++)
                Assert.Equal(expected[i], actual[i], 6);
        }

        [Fact]
        public void SettingAnImagePlacesItByTheAutoDisplayMode()
        {
            var display = new Display();
            display.Display(Gray(4, 4, (r, c) => 0), "red", "old");
            // Worked example: in the default mode a 1000 by 1000 image fills the 400-pixel height,
            // and the 2:1 window then spans 2000 columns centred on it, from -500 to 1500; setting
            // the image also drops the item shown before.
            display.Image = Gray(1000, 1000, (r, c) => 0);
            Assert.Empty(display.DisplayItems);
            AssertPart(new double[] { 0, -500, 1000, 1500 }, display.Part());

            display.AutoDisplay = AutoDisplayMode.Full;
            display.Image = Gray(1000, 1000, (r, c) => 0);
            // Full stretches the whole image over the window, ignoring the aspect ratio.
            AssertPart(new double[] { 0, 0, 1000, 1000 }, display.Part());

            display.AutoDisplay = AutoDisplayMode.Original;
            display.Image = Gray(1000, 1000, (r, c) => 0);
            // Original maps one image pixel to one window pixel: 400 rows and 800 columns from the
            // origin.
            AssertPart(new double[] { 0, 0, 400, 800 }, display.Part());

            // No image, or a new one set while hidden: the window no longer shows the old one.
            display.Image = Gray(800, 400, (r, c) => 200);
            display.Image = null;
            Assert.Equal(0, Gray(display.Dump(), 10, 10).I);
            display.Image = Gray(800, 400, (r, c) => 200);
            display.Visible = false;
            display.Image = Gray(800, 400, (r, c) => 50);
            // A new image set while the control is hidden still reaches the window, so the dump
            // shows 50 and not the old 200.
            Assert.Equal(50, Gray(display.Dump(), 10, 10).I);
        }

        [Fact]
        public void TheMouseZoomsPansAndRestores()
        {
            var display = new Display { Image = Gray(1000, 1000, (r, c) => 0) };
            display.Move(200, 100);
            // The image point under the pointer is recorded so the zoom can be shown to keep that
            // point fixed.
            HOperatorSet.GetMposition(display.HalconWindow, out HTuple row, out HTuple col, out HTuple button);
            double[] before = display.Part();

            display.Wheel(200, 100, 120);
            double[] zoomed = display.Part();
            // One wheel step up divides the shown height by 1.5, and the next two asserts check
            // the pointer's relative position in the part is unchanged.
            Assert.Equal((before[2] - before[0]) / 1.5, zoomed[2] - zoomed[0], 6);
            Assert.Equal((row.D - before[0]) / (before[2] - before[0]), (row.D - zoomed[0]) / (zoomed[2] - zoomed[0]), 6);
            Assert.Equal((col.D - before[1]) / (before[3] - before[1]), (col.D - zoomed[1]) / (zoomed[3] - zoomed[1]), 6);
            display.Wheel(200, 100, -120);
            // A step down multiplies by 2 rather than 1.5, so the pair does not cancel: 1000 rows
            // become 1000 / 1.5 × 2 ≈ 1333.33.
            Assert.Equal((before[2] - before[0]) / 1.5 * 2, display.Part()[2] - display.Part()[0], 6);

            display.Down(0, 0, MouseButtons.Left, 2);
            // A left double-click restores the default fit.
            AssertPart(new double[] { 0, -500, 1000, 1500 }, display.Part());
            display.Down(100, 100, MouseButtons.Left);
            display.Move(150, 120, MouseButtons.Left);
            display.Up(150, 120, MouseButtons.Left);
            double[] panned = display.Part();
            // Worked example: at the default fit one window pixel is 2.5 image units, so dragging
            // 50 right and 20 down moves the part 125 columns and 50 rows the opposite way, from
            // (0, -500) to (-50, -625).
            AssertPart(new double[] { -50, -625, 950, 1375 }, panned);

            display.Down(0, 0, MouseButtons.Right, 2);
            // A right double-click shows the full image, and LastScale then returns to the panned
            // part saved before it.
            AssertPart(new double[] { 0, 0, 1000, 1000 }, display.Part());
            display.LastScale();
            AssertPart(panned, display.Part());
        }

        [Fact]
        public void DisplayedItemsAreKeptUnderUniqueNames()
        {
            var display = new Display { Image = Gray(100, 50, (r, c) => 0) };
            HOperatorSet.GenRectangle1(out HObject region, 0, 0, 9, 9);
            display.Display(region, "red", "a");
            display.Display(region, "red", "a");
            display.Display(region, "red", "a");
            // The names fit a loop that appends a rising counter while the name is taken: the
            // third "a" becomes "a1", which is taken, then "a12".
            Assert.Equal(new[] { "a", "a1", "a12" }, display.DisplayItems.Select(i => i.Name));
            Assert.Equal("red", display.DisplayItems["a1"].Color);

            display.ClearPaint();
            Assert.Empty(display.DisplayItems);
            Assert.NotNull(display.Image);
            // ClearPaint removes items but keeps the image, and the dump is still the 800 by 400
            // window; Clear is what drops the image.
            Assert.Equal(new[] { 800, 400 }, Size(display.Dump()));
            display.Clear();
            Assert.Null(display.Image);
        }

        [Fact]
        public void PaintMethodsAddTheirShapes()
        {
            var display = new Display { Image = Gray(100, 50, (r, c) => 0) };
            display.PaintCross(new Point2d(10, 10), Color.Red, 5);
            display.PaintLine(new Line2d(10, 20, 50, 20), Color.Red, 2);
            display.PaintLineLengthen(new Line2d(40, 30, 60, 30), Color.Lime, 2);
            display.PaintCircle(new Circle2d { X = 20, Y = 20, Radius = 5 }, Color.Red, 1);
            display.PaintRectangle(new Rectangle2d { X = 5, Y = 5, Width = 10, Height = 6 }, Color.Red, 1);
            display.PaintRotatedRectangle(new RotatedRectangle2d(50, 25, 10, 6, 0.5), Color.Red, 1);
            display.PaintString("ok", new Point2d(10, 40), Color.Red, 30);
            Assert.Equal(7, display.DisplayItems.Count);

            HOperatorSet.GetRegionPoints(display.DisplayItems[2].Value, out HTuple rows, out HTuple cols);
            var points = rows.ToIArr().Zip(cols.ToIArr(), (r, c) => (r, c)).ToList();
            // Item 2 is the lengthened line, a horizontal segment on row 30 of an image 100
            // columns wide.
            Assert.Contains((30, 0), points);      // the segment from column 40 to 60 reaches both borders
            Assert.Contains((30, 100), points);
            // Color2String writes red, green, blue and then alpha, so opaque red is "#ff0000ff".
            Assert.Equal("#ff0000ff", display.DisplayItems[0].Color);

            var text = (HWindowDisplayString)display.DisplayItems.Last();
            // The font size is scaled by window width over image width: 30 × 800 / 100 = 240.
            Assert.Equal(HWindowDisplayString.GetFontString(30 * 800 / 100f, false), text.FontString);
        }

        [Fact]
        public void ColoursRoundTripAsText()
        {
            Color color = Color.FromArgb(16, 200, 10, 255);
            // ARGB(16, 200, 10, 255) becomes c8, 0a, ff followed by the alpha 10; a string too
            // short to parse falls back to Red.
            Assert.Equal("#c80aff10", HWindowDisplay.Color2String(color));
            Assert.Equal(color, HWindowDisplay.String2Color("#c80aff10"));
            Assert.Equal(Color.Red, HWindowDisplay.String2Color("#c80a"));
        }

        /// <summary>
        /// The label and swatch are found by control name among the position display's direct
        /// children.
        /// </summary>
        static string LabelText(HPositionDisplay position) => position.Controls.Find("label_Text", false)[0].Text;
        static Color Swatch(HPositionDisplay position) => position.Controls.Find("lb_RGB", false)[0].BackColor;

        [Fact]
        public void ThePositionDisplayReportsThePixelUnderTheMouse()
        {
            var position = new HPositionDisplay();
            var display = new Display { AutoDisplay = AutoDisplayMode.Original, PositionDisplay = position };
            display.Image = Rgb(8, 4, (r, c) => new byte[] { (byte)(r * 10), (byte)(c * 10), 5 });
            display.Move(3, 2);
            // Worked example: in Original mode x 3, y 2 is row 2, column 3, whose channels are
            // 2×10, 3×10 and 5; the label reads width*height, then (row,col), then the values.
            Assert.Equal("8*4  (2,3)  [20,30,5]", LabelText(position));
            Assert.Equal(Color.FromArgb(20, 30, 5).ToArgb(), Swatch(position).ToArgb());

            HOperatorSet.ConvertImageType(Gray(8, 4, (r, c) => 100), out HObject wide, "uint2");
            HOperatorSet.ScaleImage(wide, out HObject bright, 3, 0);
            display.Image = new HImage(bright);
            display.Move(1, 1);
            Assert.Equal("8*4  (1,1)  [300]", LabelText(position));
            // A uint2 value of 300 is shown raw in the label while the swatch saturates to white.
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), Swatch(position).ToArgb());

            display.Move(2, 2, MouseButtons.Left);
            // Moving with the left button held leaves the label unchanged.
            Assert.Equal("8*4  (1,1)  [300]", LabelText(position));

            // Zoomed in, the pixel reported is the one the window shows under the pointer, up to
            // the last row and column shown.
            display.AutoDisplay = AutoDisplayMode.Full;
            display.Image = Rgb(100, 100, (r, c) => new byte[] { (byte)r, (byte)c, 5 });
            HImage shown = display.Dump();
            foreach (var (x, y) in new[] { (100, 60), (790, 395) })
            {
                display.Move(x, y);
                // The channels of the shown pixel encode its image row and column, so reading the
                // dump tells which pixel the label must report.
                int[] pixel = Gray(shown, y, x).ToIArr();
                Assert.Equal($"100*100  ({pixel[0]},{pixel[1]})  [{pixel[0]},{pixel[1]},5]", LabelText(position));
            }
        }

        [Fact]
        public void RegionsFillEveryWindowPixelOfTheirImagePixels()
        {
            var display = new Display { AutoDisplay = AutoDisplayMode.Full, Image = Rgb(100, 100, (r, c) => new byte[] { (byte)r, (byte)c, 5 }) };
            HImage image = display.Dump();
            HOperatorSet.GenRectangle1(out HObject region, 10, 20, 19, 39);
            // Text without a colour of its own is drawn in the window's colour, and the items
            // after it still are.
            display.Display(new HWindowDisplayString("plain", new Point2d(5, 5)));
            display.Display(region, "red", "box");
            display.Refresh();
            HImage shown = display.Dump();
            for (int y = 0; y < 100; y++)
                for (int x = 0; x < 400; x++)
                {
                    int[] under = Gray(image, y, x).ToIArr();
                    // Full mode puts each image pixel on 8 by 4 window pixels, so rows 10 to 19
                    // and columns 20 to 39 cover window y 40 to 79 and x 160 to 319, inside the
                    // 400 by 100 area scanned; there every pixel must be pure red.
                    bool inside = under[0] >= 10 && under[0] <= 19 && under[1] >= 20 && under[1] <= 39 && under[2] == 5;
                    Assert.Equal(inside ? new[] { 255, 0, 0 } : under, Gray(shown, y, x).ToIArr());
                }
        }

        [Fact]
        public void RecordsShowTheirContentsAndSubRecords()
        {
            var display = new Display();
            HOperatorSet.GenImageConst(out HObject contents, "byte", 20, 10);
            HOperatorSet.GenCircle(out HObject circle, 5, 5, 3);
            var record = new HcRecords("result", contents);
            record.SubRecords.Add(new HcRecords("circle", circle, "green"));

            display.Display(record);
            // Displaying a record makes its contents the image and adds each sub-record as an item
            // named after it, with its own colour.
            Assert.Equal(new[] { 20, 10 }, Size(display.Image));
            Assert.Equal("green", display.DisplayItems["circle"].Color);

            // A null record clears both the image and the items.
            display.Display((HcRecords)null);
            Assert.Null(display.Image);
            Assert.Empty(display.DisplayItems);
        }

        [Fact]
        public void ContourDisplayPlotsTheValues()
        {
            var contour = new ContourDisplay { Size = new Size(200, 100) };
            var chart = (Chart)contour.Controls[0];
            contour.RefreshGray(new[] { 10.0, 20.0, 15.0 });
            // X values are 1-based positions and Y values are the grey values in order; an empty
            // array empties the series.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, chart.Series[0].Points.Select(p => p.XValue));
            Assert.Equal(new[] { 10.0, 20.0, 15.0 }, chart.Series[0].Points.Select(p => p.YValues[0]));

            contour.RefreshGray(new double[0]);
            Assert.Empty(chart.Series[0].Points);
        }
    }
}
