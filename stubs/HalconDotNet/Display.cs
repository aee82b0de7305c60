// Stand-in for MVTec HALCON's windows (HalconDotNet). HALCON's window is a renderer and is not
// rebuilt: HWindow keeps its part, extents, colour and draw mode and maps mouse positions
// to image coordinates; nothing is painted on screen. Each window keeps an image of its extents
// (what a "buffer" window holds, and what DumpWindowImage gives): images are copied in, regions
// filled in the set colour; text and contours are not drawn. Drawing objects keep their
// parameters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HalconDotNet
{
    public class HWindow : HHandle
    {
        internal double Row1, Col1, Row2, Col2;
        internal int WindowWidth, WindowHeight;
        internal string Color = "white";
        internal string DrawMode = "fill";
        internal HImageData Buffer;
        internal double MouseRow, MouseCol;
        internal int MouseButton;

        public HWindow() { Target = this; }

        public HWindow(int row, int column, int width, int height, IntPtr fatherWindow, string mode, string machine) : this()
        {
            OpenWindow(row, column, width, height, fatherWindow, mode, machine);
        }

        public void OpenWindow(int row, int column, int width, int height, IntPtr fatherWindow, string mode, string machine)
        {
            SetWindowExtents(row, column, width, height);
            SetPart(0, 0, WindowHeight - 1, WindowWidth - 1);
        }

        public void SetWindowExtents(int row, int column, int width, int height)
        {
            WindowWidth = Math.Max(width, 1);
            WindowHeight = Math.Max(height, 1);
            Buffer = new HImageData("byte", WindowWidth, WindowHeight, 3);
        }

        public void SetPart(HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            Row1 = row1.D;
            Col1 = column1.D;
            Row2 = row2.D;
            Col2 = column2.D;
        }

        public void GetPart(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            row1 = new HTuple(Row1);
            column1 = new HTuple(Col1);
            row2 = new HTuple(Row2);
            column2 = new HTuple(Col2);
        }

        public void SetColor(string color)
        {
            ParseColor(color);
            Color = color;
        }

        public void SetDraw(string mode)
        {
            if (mode != "fill" && mode != "margin")
                throw new HalconException("Wrong draw mode: " + mode);
            DrawMode = mode;
        }

        public void SetFont(string font) { }

        public void SetLineWidth(double width) { }

        /// <summary>Text is not drawn; its colour must be one the window knows, or '' for the current one.</summary>
        public void DispText(HTuple text, HTuple coordSystem, HTuple row, HTuple column, HTuple color, HTuple genParamName, HTuple genParamValue)
        {
            if (color.Length > 0 && color.S != "")
                ParseColor(color.S);
        }

        public void ClearWindow()
        {
            Buffer = new HImageData("byte", WindowWidth, WindowHeight, 3);
        }

        /// <summary>
        /// Image row and column of a window position, through the part; as in HALCON, pixel
        /// centres lie at whole numbers, so pixel (r, c) covers r - 0.5 .. r + 0.5.
        /// </summary>
        internal void WindowToImage(double y, double x, out double row, out double col)
        {
            row = Row1 - 0.5 + y * (Row2 - Row1 + 1) / WindowHeight;
            col = Col1 - 0.5 + x * (Col2 - Col1 + 1) / WindowWidth;
        }

        /// <summary>Images are copied into the buffer, regions filled (or their border, in margin mode) in the set colour.</summary>
        public void DispObj(HObject obj)
        {
            if (obj == null || !obj.IsInitialized())
                throw new HalconException("Uninitialized object");
            foreach (var element in obj.Elements)
            {
                if (element is HImageData image)
                    CopyImage(image);
                else if (element is HRegionData region)
                    FillRegion(DrawMode == "margin" ? HOperatorSet.Border(region) : region);
            }
        }

        /// <summary>Each window pixel (its buffer index) with the image pixel shown there.</summary>
        IEnumerable<(int index, int row, int col)> WindowPixels()
        {
            for (int y = 0; y < WindowHeight; y++)
                for (int x = 0; x < WindowWidth; x++)
                {
                    WindowToImage(y, x, out double row, out double col);
                    yield return (y * WindowWidth + x, (int)Math.Floor(row + 0.5), (int)Math.Floor(col + 0.5));
                }
        }

        void CopyImage(HImageData image)
        {
            foreach (var (i, r, c) in WindowPixels())
                if (image.InDomain(r, c))
                    for (int ch = 0; ch < 3; ch++)
                        Buffer.Set(ch, i, image.Get(image.Channels.Length == 3 ? ch : 0, r * image.Width + c));
        }

        void FillRegion(HRegionData region)
        {
            Color color = ParseColor(Color);
            foreach (var (i, r, c) in WindowPixels())
                if (region.Contains(r, c))
                {
                    Buffer.Set(0, i, color.R);
                    Buffer.Set(1, i, color.G);
                    Buffer.Set(2, i, color.B);
                }
        }

        /// <summary>A colour name or "#rrggbb[aa]".</summary>
        internal static Color ParseColor(string color)
        {
            if (!string.IsNullOrEmpty(color) && color[0] == '#' && (color.Length == 7 || color.Length == 9))
                return System.Drawing.Color.FromArgb(Convert.ToInt32(color.Substring(1, 2), 16), Convert.ToInt32(color.Substring(3, 2), 16), Convert.ToInt32(color.Substring(5, 2), 16));
            Color named = System.Drawing.Color.FromName(color ?? "");
            if (!named.IsKnownColor)
                throw new HalconException("Wrong color: " + color);
            return named;
        }

        public HImage DumpWindowImage()
        {
            return new HImage(HObject.Of(new[] { Buffer.Copy() }));
        }

        public override void Dispose() { }
    }

    public class HMouseEventArgs : EventArgs
    {
        public MouseButtons Button { get; }
        /// <summary>Image column of the mouse.</summary>
        public double X { get; }
        /// <summary>Image row of the mouse.</summary>
        public double Y { get; }

        public HMouseEventArgs(MouseButtons button, double x, double y)
        {
            Button = button;
            X = x;
            Y = y;
        }
    }

    /// <summary>A WinForms control holding an HWindow of its size; mouse moves are reported in image coordinates.</summary>
    public class HWindowControl : UserControl
    {
        public HWindow HalconWindow { get; }

        public HWindowControl()
        {
            HalconWindow = new HWindow(0, 0, Math.Max(Width, 1), Math.Max(Height, 1), IntPtr.Zero, "visible", "");
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            HalconWindow?.SetWindowExtents(0, 0, Width, Height);
        }

        /// <summary>Records the mouse position in image coordinates, as GetMposition reports it.</summary>
        void RecordMouse(MouseEventArgs e, out double row, out double col)
        {
            HalconWindow.WindowToImage(e.Y, e.X, out row, out col);
            HalconWindow.MouseRow = row;
            HalconWindow.MouseCol = col;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            RecordMouse(e, out double row, out double col);
            HalconWindow.MouseButton = (int)e.Button;
            base.OnMouseMove(e);
            OnHMouseMove(new HMouseEventArgs(e.Button, col, row));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            RecordMouse(e, out _, out _);
            base.OnMouseWheel(e);
        }

        /// <summary>A mouse move over the window, in image coordinates.</summary>
        protected virtual void OnHMouseMove(HMouseEventArgs e) { }
    }

    public static partial class HOperatorSet
    {
        static HWindow Window(HTuple handle) => handle.H.Get<HWindow>("window");

        public static void SetWindowAttr(HTuple attributeName, HTuple attributeValue) { }

        public static void SetPart(HTuple windowHandle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            Window(windowHandle).SetPart(row1, column1, row2, column2);
        }

        public static void GetPart(HTuple windowHandle, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            Window(windowHandle).GetPart(out row1, out column1, out row2, out column2);
        }

        /// <summary>The last mouse position over the window in image coordinates, and the button state.</summary>
        public static void GetMposition(HTuple windowHandle, out HTuple row, out HTuple column, out HTuple button)
        {
            HWindow window = Window(windowHandle);
            row = new HTuple(window.MouseRow);
            column = new HTuple(window.MouseCol);
            button = new HTuple(window.MouseButton);
        }

        public static void AttachBackgroundToWindow(HObject image, HTuple windowHandle) { Window(windowHandle); }

        public static void DetachBackgroundFromWindow(HTuple windowHandle) { Window(windowHandle); }

        public static void DumpWindowImage(out HObject image, HTuple windowHandle)
        {
            image = Window(windowHandle).DumpWindowImage();
        }

        #region drawing objects
        class DrawingObject
        {
            public readonly Dictionary<string, HTuple> Params = new Dictionary<string, HTuple>();
        }

        static DrawingObject Drawing(HTuple handle) => handle.H.Get<DrawingObject>("drawing object");

        public static void CreateDrawingObjectLine(HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple drawID)
        {
            var drawing = new DrawingObject();
            drawing.Params["type"] = new HTuple("line");
            drawing.Params["row1"] = row1;
            drawing.Params["column1"] = column1;
            drawing.Params["row2"] = row2;
            drawing.Params["column2"] = column2;
            drawID = new HTuple(new HHandle(drawing));
        }

        public static void GetDrawingObjectParams(HTuple drawID, HTuple genParamName, out HTuple genParamValue)
        {
            DrawingObject drawing = Drawing(drawID);
            genParamValue = new HTuple();
            foreach (var name in genParamName.ToSArr())
            {
                if (!drawing.Params.TryGetValue(name, out HTuple value))
                    throw new HalconException("Unknown parameter of drawing object: " + name);
                genParamValue = genParamValue.TupleConcat(value);
            }
        }

        public static void AttachDrawingObjectToWindow(HTuple windowHandle, HTuple drawID)
        {
            Drawing(drawID);
            Window(windowHandle);
        }

        public static void DetachDrawingObjectFromWindow(HTuple windowHandle, HTuple drawID)
        {
            Window(windowHandle);
        }
        #endregion
    }
}
