/*
 * Drives an H3DOperateView hosted in a visible form through its tool strip menus, scripted dialogs
 * and simulated mouse input. It then checks the 3D model, the coloured height image, the scene
 * poses and the saved files with HALCON operators. xUnit builds a new instance per test, so each
 * test gets its own temporary folder with two small height images and a freshly initialised view
 * and form; Dispose closes the form and deletes the folder. Menu actions go through Click, which
 * finds a tool strip item by name and hands the dialogs it opens to a DialogDriver. Expected
 * values are traced from TifValue and the png formula.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Brarilia.Common;
using HalconDotNet;
using Xunit;
using static Brarilia.Halcon.Tests.TestImages;

namespace Brarilia.Halcon.Tests
{
    /// <summary>H3DOperateView in a shown window, driven through its menus and dialogs (under Xvfb).</summary>
    public class View3DTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the folder name keeps folders from different test instances apart, and
        /// Dispose deletes the folder recursively.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "view3d-tests-" + Guid.NewGuid().ToString("N"));
        readonly Form m_form = new Form { Width = 1000, Height = 600 };
        readonly H3DOperateView m_view = new H3DOperateView { Dock = DockStyle.Fill };

        /// <summary>A uint2 height image 8 x 6: 100 + 8 row + column, 0 (no height) where row + column is 3.</summary>
        readonly string m_tif;
        /// <summary>A byte height image 6 x 4: 5 (6 row + column), so 0 at the top-left pixel only.</summary>
        readonly string m_png;

        /// <summary>
        /// Height of the tif at row r, column c. For example (2,5) gives 100 + 16 + 5 = 121 and
        /// (5,7) gives the maximum 147. The four pixels (0,3), (1,2), (2,1) and (3,0) give 0, so 44
        /// of the 48 pixels carry a height.
        /// </summary>
        static int TifValue(int r, int c) => r + c == 3 ? 0 : 100 + 8 * r + c;

        public View3DTests()
        {
            Directory.CreateDirectory(m_dir);
            m_tif = Path.Combine(m_dir, "height.tif");
            m_png = Path.Combine(m_dir, "height.png");
            // Both files are written before the view exists, so each test starts from the same
            // inputs on disk; the png values run from 0 to 5 * 23 = 115.
            Uint2(8, 6, TifValue).WriteImage("tiff", 0, m_tif);
            new HcImageSaveHelper { Format = Brarilia.Common.ImageFormat.png }.Write2File(Gray(6, 4, (r, c) => 5 * (6 * r + c)), m_png);

            // The view is added and initialised before the form is shown, and DoEvents then pumps
            // the pending window messages before any test clicks or reads window sizes.
            m_form.Controls.Add(m_view);
            m_view.Initialize();
            m_form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Disposing the form also disposes the view it contains; the recursive delete then
            // removes any files a test saved into the folder.
            m_form.Close();
            m_form.Dispose();
            Directory.Delete(m_dir, true);
        }

        string PathOf(string name) => Path.Combine(m_dir, name);

        /// <summary>
        /// Searches only tool strips that are direct children of the view, including nested
        /// drop-down items, and takes the first item with the given name, throwing if none matches.
        /// The actions handle the dialogs the click opens, and the assertion fails the test if the
        /// driver is not Done once PerformClick returns.
        /// </summary>
        void Click(string item, params Action<Form>[] dialogs)
        {
            ToolStripItem found = m_view.Controls.OfType<ToolStrip>().SelectMany(s => Items(s.Items)).First(i => i.Name == item);
            using (var driver = new DialogDriver(dialogs))
            {
                found.PerformClick();
                Assert.True(driver.Done);
            }
        }

        /// <summary>
        /// Flattens a menu tree depth first, with each item before its own drop-down items, so a
        /// top-level item wins over a deeper one with the same name.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ToolStripItem> Items(ToolStripItemCollection items) =>
            items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem menu ? Items(menu.DropDownItems) : new ToolStripItem[0]));

        /// <summary>
        /// The first dialog receives the file path; the second, about recalibrating the pose, is
        /// accepted or cancelled.
        /// </summary>
        void OpenHeightImage(string path, bool recalibrate = true) =>
            Click("ToolStripMenuItem_OpenHeightImage", DialogDriver.File(path), recalibrate ? (Action<Form>)DialogDriver.Accept : DialogDriver.Cancel);

        /// <summary>
        /// Looks only at direct children of the view and indexes the first match, so a missing name
        /// throws instead of returning null.
        /// </summary>
        NumericUpDown Range(string name) => (NumericUpDown)m_view.Controls.Find(name, false)[0];

        HScene3DSingleCamera Scene => m_view.ObjectModel3DView.WindowDisplay3D.Scene3D;

        /// <summary>
        /// Reads back the X, Y and Z images the model keeps from the xyz map it was built from;
        /// their domain marks the pixels that have a point.
        /// </summary>
        static void ModelImages(HTuple model, out HObject x, out HObject y, out HObject z) =>
            HOperatorSet.ObjectModel3dToXyz(out x, out y, out z, model, "from_xyz_map", new HTuple(), new HTuple());

        [Fact]
        public void OpeningAHeightImageBuildsTheModelAndColoursTheView()
        {
            OpenHeightImage(m_tif);

            ModelImages(new HTuple(m_view.ObjectGroup3D.ObjectModel3D), out HObject x, out HObject y, out HObject z);
            HOperatorSet.GetDomain(z, out HObject domain);
            HOperatorSet.GetRegionPoints(domain, out HTuple rows, out HTuple cols);
            // The z domain drops exactly the four zero pixels. At row 2, column 5 the default
            // resolution maps X to the column, Y to the row and Z to the raw height 121.
            Assert.Equal(48 - 4, rows.Length);
            Assert.DoesNotContain(Enumerable.Range(0, rows.Length), i => rows[i].I + cols[i].I == 3);
            Assert.Equal(new[] { 5.0, 2.0, TifValue(2, 5) }, new[] { Gray(x, 2, 5).D, Gray(y, 2, 5).D, Gray(z, 2, 5).D });

            // The range defaults to the smallest and largest non-zero heights, 100 at (0,0) and
            // 147 at (5,7). The shown RGB image paints the maximum pure red and gives the minimum
            // full blue with no red.
            Assert.Equal(100m, Range("numericUpDown_Lower").Value);
            Assert.Equal(147m, Range("numericUpDown_Upper").Value);
            HImage shown = m_view.HeightImageView.WindowDisplay.Image;
            Assert.Same(m_view.ObjectGroup3D.HeightImage.RGB, shown);
            Assert.Equal(new HTuple(255, 0, 0), Gray(shown, 5, 7));
            Assert.Equal(255, Gray(shown, 0, 0)[2].I);
            Assert.Equal(0, Gray(shown, 0, 0)[0].I);
        }

        [Fact]
        public void RecalibratingThePoseIsAskedOnEachOpen()
        {
            OpenHeightImage(m_tif);
            HTuple first = Scene.Model3DInfos[0].Pose;
            HOperatorSet.GetObjectModel3dParams(new HTuple(m_view.ObjectGroup3D.ObjectModel3D), "center", out HTuple tifCentre);
            // The pose translates the model by minus its centre in X and Y.
            Assert.Equal(new[] { -tifCentre[0].D, -tifCentre[1].D }, first.ToDArr().Take(2));

            // Declining recalibration keeps the previous pose even though a different image was
            // loaded.
            OpenHeightImage(m_png, recalibrate: false);
            Assert.Equal(first, (HTuple)Scene.Model3DInfos[0].Pose);

            // Accepting recalibrates against the png model's centre, and the scene still holds a
            // single model.
            OpenHeightImage(m_png, recalibrate: true);
            HTuple fresh = Scene.Model3DInfos[0].Pose;
            HOperatorSet.GetObjectModel3dParams(new HTuple(m_view.ObjectGroup3D.ObjectModel3D), "center", out HTuple pngCentre);
            Assert.Equal(new[] { -pngCentre[0].D, -pngCentre[1].D }, fresh.ToDArr().Take(2));
            Assert.NotEqual(first, fresh);
            Assert.Single(Scene.Model3DInfos);
        }

        [Fact]
        public void ChangingTheRangeRecoloursTheImageAndTheModel()
        {
            OpenHeightImage(m_tif);
            HImage before = m_view.ObjectGroup3D.HeightImage.RGB;

            // Lowering the upper bound to 120 builds a new RGB image and sets the model's colour
            // attribute to run from 120 down to 100, upper bound first.
            Range("numericUpDown_Upper").Value = 120;
            HImage after = m_view.ObjectGroup3D.HeightImage.RGB;
            Assert.NotSame(before, after);
            Assert.Equal(new HTuple(255, 0, 0), Gray(after, 3, 0));
            HObjectModel3DInfomation info = Scene.Model3DInfos[0];
            Assert.Equal(120.0, info.Params["color_attrib_start"].D);
            Assert.Equal(100.0, info.Params["color_attrib_end"].D);

            // A lower bound of 130 lies above the upper bound of 120; afterwards the RGB image is
            // the same object and the model's end value is still 100.
            Range("numericUpDown_Lower").Value = 130;
            Assert.Same(after, m_view.ObjectGroup3D.HeightImage.RGB);
            Assert.Equal(100.0, info.Params["color_attrib_end"].D);
        }

        [Fact]
        public void ModelsAndHeightImagesAreSavedAndOpenedAgain()
        {
            OpenHeightImage(m_tif);
            HTuple saved = new HTuple(m_view.ObjectGroup3D.ObjectModel3D);
            Click("ToolStripMenuItem_SaveAs3DModel", DialogDriver.File(PathOf("model.om3")));
            Click("ToolStripMenuItem_SaveAsHeightImage", DialogDriver.File(PathOf("saved.tif")));

            // The written tif keeps the 8 x 6 size and the raw values: 100 + 32 + 6 = 138 at
            // (4,6), and 0 where row + column is 3.
            HImage written = new HImage(PathOf("saved.tif"));
            Assert.Equal(new[] { 8, 6 }, Size(written));
            Assert.Equal(TifValue(4, 6), Gray(written, 4, 6).I);
            Assert.Equal(0, Gray(written, 1, 2).I);

            // Opening the model yields a new handle with the saved model's bounding box and 44
            // points. The height image is rebuilt from it, with source value 138 at (4,6).
            Click("ToolStripMenuItem_Open3DModel", DialogDriver.File(PathOf("model.om3")), DialogDriver.Accept);
            HTuple opened = new HTuple(m_view.ObjectGroup3D.ObjectModel3D);
            Assert.NotEqual(saved, opened);
            HOperatorSet.GetObjectModel3dParams(saved, "bounding_box1", out HTuple expected);
            HOperatorSet.GetObjectModel3dParams(opened, "bounding_box1", out HTuple actual);
            Assert.Equal(expected, actual);
            Assert.Equal(48 - 4, PointCount(opened));
            Assert.Equal(TifValue(4, 6), Gray(m_view.ObjectGroup3D.HeightImage.Source, 4, 6).D);
            Assert.Same(m_view.ObjectGroup3D.HeightImage.RGB, m_view.HeightImageView.WindowDisplay.Image);
        }

        [Fact]
        public void TheResolutionDialogEditsTheResolutionOfTheNextImage()
        {
            // Cancelling the dialog discards the six numbers, so the X resolution keeps its
            // default of 1.
            Click("ToolStripMenuItem_ResolutionSetting", DialogDriver.Numbers(false, 9, 9, 9, 9, 9, 9));
            Assert.Equal(1, m_view.Resolution.XResolution);

            Click("ToolStripMenuItem_ResolutionSetting", DialogDriver.Numbers(true, 0.5, 1, 0.25, 2, 2, 3));
            Assert.Equal(new[] { 0.5, 1, 0.25, 2, 2, 3 }, new[] { m_view.Resolution.XResolution, m_view.Resolution.XOffset,
                m_view.Resolution.YResolution, m_view.Resolution.YOffset, m_view.Resolution.ZResolution, m_view.Resolution.ZOffset });

            OpenHeightImage(m_tif);
            ModelImages(new HTuple(m_view.ObjectGroup3D.ObjectModel3D), out HObject x, out HObject y, out HObject z);
            // The next image applies the accepted scale and offset per axis: X = 5 * 0.5 + 1 =
            // 3.5, Y = 2 * 0.25 + 2 = 2.5, Z = 121 * 2 + 3 = 245.
            Assert.Equal(new[] { 5 * 0.5 + 1, 2 * 0.25 + 2, TifValue(2, 5) * 2 + 3.0 }, new[] { Gray(x, 2, 5).D, Gray(y, 2, 5).D, Gray(z, 2, 5).D });
        }

        [Fact]
        public void TheProfileLineShowsTheHeightsAlongIt()
        {
            var contour = m_view.Controls.OfType<ContourDisplay>().Single();
            // Without an image the draw-line button leaves the profile hidden. With an image it
            // shows the profile and puts the height window into drawing mode, and a further click
            // hides the profile again.
            Click("toolStripButton_DrawLine");
            Assert.False(contour.Visible);

            OpenHeightImage(m_tif);
            Click("toolStripButton_DrawLine");
            Assert.True(contour.Visible);
            Assert.True(m_view.HeightImageView.WindowDisplay.IsDrawing);

            HWindowDisplay window = m_view.HeightImageView.WindowDisplay;
            // OnMouseMove is protected on Control, so reflection raises a move to the centre of
            // the height window before the chart is read.
            typeof(Control).GetMethod("OnMouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(window, new object[] { new MouseEventArgs(MouseButtons.None, 0, window.Width / 2, window.Height / 2, 0) });
            var chart = (Chart)contour.Controls[0];
            // The line runs down column 4 from row 1 to row 3 (a quarter to three quarters of 6 rows).
            Assert.Equal(new double[] { TifValue(1, 4), TifValue(2, 4), TifValue(3, 4) }, chart.Series[0].Points.Select(p => p.YValues[0]));

            Click("toolStripButton_DrawLine");
            Assert.False(contour.Visible);
        }

        [Fact]
        public void ADragTurnsTheShownModelAndClearEmptiesTheScene()
        {
            OpenHeightImage(m_tif);
            HWindowDisplay3D window = m_view.ObjectModel3DView.WindowDisplay3D;
            HTuple before = Scene.Model3DInfos[0].Pose;
            // OnMouseDown is protected and raised through reflection at (10,10); the move to
            // (30,10) uses the window's public overload with the left button held, a 20 pixel
            // horizontal drag.
            var raise = typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            raise.Invoke(window, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
            window.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 30, 10, 0), KeyModifiers.None, MouseButtons.Left);

            HTuple after = Scene.Model3DInfos[0].Pose;
            // Composing the inverse of the old pose with the new one isolates the turn: no
            // translation and 10 degrees about Y, rounded to nine places to absorb floating-point
            // noise.
            HOperatorSet.PoseInvert(before, out HTuple inverse);
            HOperatorSet.PoseCompose(inverse, after, out HTuple turn);
            Assert.Equal(new[] { 0, 0, 0, 0, 10.0, 0 }, turn.ToDArr().Take(6).Select(v => Math.Round(v, 9)));

            window.Clear();
            Assert.True(window.IsEmptyObjectModel3D);
        }

        [Fact]
        public void SceneModelsGetTheirIndexAndAreClearedFromTheScene()
        {
            // Parameters of an area scan camera with the division model: focal length, kappa, cell
            // sizes, image centre, then a 400 x 300 image size.
            var camera = new HCamPar(new HTuple("area_scan_division").TupleConcat(new HTuple(0.016, 0.0, 5.2e-6, 5.2e-6, 200.0, 150.0)).TupleConcat(new HTuple(400, 300)));
            var scene = new HScene3DSingleCamera(camera);

            // A 3 x 2 real image of constant 1 serves as X, Y and Z for a small model. The first
            // entry is placed 1 along Z, and the second is added without a pose.
            HOperatorSet.GenImageSurfaceFirstOrder(out HObject z, "real", 0, 0, 1, 0, 0, 3, 2);
            HOperatorSet.XyzToObjectModel3d(z, z, z, out HTuple model);
            var pose = new HPose(new HTuple(0.0, 0.0, 1.0, 0.0, 0.0, 0.0).TupleConcat(0));
            var first = new HObjectModel3DInfomation("a", new HObjectModel3D(model.H), pose);
            var second = new HObjectModel3DInfomation("b", new HObjectModel3D(model.H));
            scene.Model3DInfos.Add(first);
            scene.Model3DInfos.Add(second);
            // Indexes follow the order in which models are added to the scene, starting at 0.
            Assert.Equal(new[] { 0, 1 }, new[] { first.Index, second.Index });

            // A clone has no model or scene set, shares the parameter object with the original,
            // and holds a pose that is a separate object with equal values.
            var clone = (HObjectModel3DInfomation)first.Clone();
            Assert.Null(clone.Model3D);
            Assert.Null(clone.Scene3D);
            Assert.Same(first.Params, clone.Params);
            Assert.NotSame(first.Pose, clone.Pose);
            Assert.Equal((HTuple)first.Pose, (HTuple)clone.Pose);

            scene.Clear();
            Assert.Empty(scene.Model3DInfos);
            // After Clear the old index no longer names a scene instance, so HALCON raises an
            // error on its removal.
            Assert.Throws<HalconException>(() => scene.RemoveScene3dInstance(first.Index));
        }

        /// <summary>The number of points of a model, counted on its xyz images.</summary>
        static int PointCount(HTuple model)
        {
            ModelImages(model, out _, out _, out HObject z);
            HOperatorSet.GetDomain(z, out HObject domain);
            HOperatorSet.GetRegionPoints(domain, out HTuple rows, out _);
            return rows.Length;
        }

        [Fact]
        public void ModelFilesAreReadAsModelHandles()
        {
            // The generic image reader, used on an om3 file, returns a model handle that converts
            // to an HTuple. The png's 24 pixels less the single zero at the top-left give 23
            // points.
            IImageReadWrite<object> helper = new HcImageSaveHelper();
            OpenHeightImage(m_png);
            HOperatorSet.WriteObjectModel3d(new HTuple(m_view.ObjectGroup3D.ObjectModel3D), "om3", PathOf("a.om3"), new HTuple(), new HTuple());
            Assert.Equal(23, PointCount((HTuple)helper.ReadFromFile(PathOf("a.om3"))));
        }
    }
}
