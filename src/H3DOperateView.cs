/*
 * Loads a 3D object model or a height image, derives the other form from it, and shows both side
 * by side: the model in a right-docked view and the height image in a left-docked view inside
 * panel_View. Initialize must run after the constructor, because it creates the views, the profile
 * strip and Resolution, and only then wires the handlers through SetEvents. Each file load stores
 * both forms in ObjectGroup3D, sets the height-range boxes from the model's Z extent, recolors
 * through UpdateParams and redraws through UpdateDisplay. The lower/upper range drives both the
 * height image's colors and the 3D model's color range, and a line on the height image feeds a
 * height profile into the bottom strip.
 */
using HalconDotNet;
using Brarilia.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brarilia.Halcon
{
    public partial class H3DOperateView : UserControl
    {
        /// <summary>
        /// Pairs a 3D model with the height image it matches; both are replaced together on every
        /// file load and are null until the first load.
        /// </summary>
        public class ObjectModel3DGroup
        {
            private HObjectModel3D _ObjectModel3D;
            private HeightImageGroup _HeightImage;
            public HObjectModel3D ObjectModel3D { get => _ObjectModel3D; set => _ObjectModel3D = value; }
            public HeightImageGroup HeightImage { get => _HeightImage; set => _HeightImage = value; }
        }

        /// <summary>
        /// Created in Initialize, so ContourDisplayVisible fails if it is used before Initialize
        /// has run.
        /// </summary>
        ContourDisplay _ContourDisplay;

        /// <summary>
        /// Set to resolution 1 and offset 0 on every axis in Initialize; read only when a height
        /// image is opened, and the same instance is handed to the resolution dialog.
        /// </summary>
        public ResolutionXYZ Resolution { get; set; }

        public ObjectModel3DGroup ObjectGroup3D { get; protected set; }

        public HWindowObjectModel3DView ObjectModel3DView { get; protected set; }

        public HWindowHeightImageView HeightImageView { get; protected set; }

        /// <summary>
        /// The setter shrinks panel_View by the strip's height when showing it and grows it back
        /// when hiding it, so callers must alternate true and false for the panel to return to its
        /// size.
        /// </summary>
        private bool ContourDisplayVisible 
        {
            get => _ContourDisplay.Visible; 
            set 
            {
                _ContourDisplay.Visible = value;
                if (_ContourDisplay.Visible)
                {
                    panel_View.Height -= _ContourDisplay.Height;
                }
                else panel_View.Height += _ContourDisplay.Height;
            }
        }

        // 绘制划线
        private HTuple _lineDrawID = null;

        /// <summary>
        /// Supplies the procedures used here for height-to-color conversion, the XYZ range query
        /// and building a model from a height image.
        /// </summary>
        HDevelopExport _export = new HDevelopExport();
        public H3DOperateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The 3D view is added and docked right, then the height view is added and docked left, so
        /// the two share panel_View. SetEvents comes last because it subscribes to
        /// HeightImageView.WindowDisplay, which exists only after the view is created.
        /// </summary>
        public virtual void Initialize()
        {
            _ContourDisplay = new ContourDisplay();
            _ContourDisplay.Visible = false;
            Controls.Add(_ContourDisplay);
            _ContourDisplay.Dock = DockStyle.Bottom;
            _ContourDisplay.Height = 240;
            _ContourDisplay.BringToFront();

            ObjectGroup3D = new ObjectModel3DGroup();

            ObjectModel3DView = new HWindowObjectModel3DView();
            ObjectModel3DView.Initialize();
            panel_View.Controls.Add(ObjectModel3DView);
            ObjectModel3DView.Dock = DockStyle.Right;

            HeightImageView = new HWindowHeightImageView();
            HeightImageView.Initialize();
            panel_View.Controls.Add(HeightImageView);
            HeightImageView.Dock = DockStyle.Left;

            Resolution = new ResolutionXYZ();

            SetEvents();
        }

        /// <summary>
        /// Recolors both displays from the two boxes. The range is rejected without any change when
        /// lower &gt;= upper, e.g. 5.00 and 5.00.
        /// </summary>
        protected virtual void UpdateParams()
        {
            double lower = (double)numericUpDown_Lower.Value;
            double upper = (double)numericUpDown_Upper.Value;

            if (lower >= upper)
                return;

            if (ObjectGroup3D.HeightImage != null)
            {
                if (ObjectGroup3D.HeightImage.Source != null)
                {
                    // Rebuilds only the RGB form of the height image, mapping heights between
                    // lower and upper to color; Source keeps the raw heights.
                    _export.convert_height_image_contrast(ObjectGroup3D.HeightImage.Source,
                    out HObject RGB, "color", lower, upper);
                    ObjectGroup3D.HeightImage.RGB = new HImage(RGB);
                }
            }
            // The empty check guards index 0. Only the first model in the scene is recolored, with
            // start set to upper and end set to lower, the same order
            // CheckPoseDisplayObjectModel3D uses.
            if (!ObjectModel3DView.WindowDisplay3D.IsEmptyObjectModel3D)
            {
                ObjectModel3DView.WindowDisplay3D.Scene3D.Model3DInfos[0].Params["color_attrib_start"] = upper;
                ObjectModel3DView.WindowDisplay3D.Scene3D.Model3DInfos[0].Params["color_attrib_end"] = lower;
                ObjectModel3DView.WindowDisplay3D.Scene3D.Model3DInfos[0].UpdateParams();
            }
        }

        /// <summary>
        /// With checkpose true the 3D scene is rebuilt through CheckPoseDisplayObjectModel3D, which
        /// asks the user about the pose. With false it is only repainted.
        /// </summary>
        public void UpdateDisplay(bool checkpose = false)
        {
            if (checkpose)
            {
                CheckPoseDisplayObjectModel3D(ObjectGroup3D.ObjectModel3D);
            }
            else
            {
                ObjectModel3DView.WindowDisplay3D.Repaint();
            }

            HeightImageView.Display(ObjectGroup3D.HeightImage);

            // The profile line is created only once, as a vertical line in the middle column from
            // a quarter to three quarters of the height. For a 640x480 image it runs from row 120
            // to row 360 at column 320. Images loaded later keep these coordinates.
            if (_lineDrawID == null && ObjectGroup3D.HeightImage!=null)
            {
                ObjectGroup3D.HeightImage.Source.GetImageSize(out int width, out int height);
                HOperatorSet.CreateDrawingObjectLine(height / 4, width / 2, height / 4 * 3, width / 2, out _lineDrawID);
            }
        }

        #region Method
        /// <summary>
        /// Each call adds another subscription to every handler, so it must run exactly once, after
        /// the views exist; overrides can add more handlers.
        /// </summary>
        public virtual void SetEvents()
        {
            ToolStripMenuItem_OpenHeightImage.Click += ToolStripMenuItem_OpenHeightImage_Click;
            ToolStripMenuItem_SaveAsHeightImage.Click += ToolStripMenuItem_SaveAsHeightImage_Click;
            ToolStripMenuItem_SaveAs3DModel.Click += ToolStripMenuItem_SaveAs3DModel_Click;
            ToolStripMenuItem_Open3DModel.Click += ToolStripMenuItem_Open3DModel_Click;

            ToolStripMenuItem_ResolutionSetting.Click += ToolStripMenuItem_ResolutionSetting_Click;

            panel_View.SizeChanged += Panel_View_SizeChanged;
            numericUpDown_Lower.ValueChanged += NumericUpDown_ValueChanged;
            numericUpDown_Upper.ValueChanged += NumericUpDown_ValueChanged;
            HeightImageView.WindowDisplay.MouseLocationChanged += WindowDisplay_MouseLocationChanged;
        }

        //划线剖断
        private void WindowDisplay_MouseLocationChanged(object sender, DisplayMouseLocationChangedEventArgs e)
        {
            // Runs only while the profile strip is shown, using mouse movement as the refresh
            // trigger. It reads the line's current endpoints, turns the line into a region, takes
            // the region's contour points, samples the height image at each point and sends the
            // values to the strip.
            if (ContourDisplayVisible)
            {
                HOperatorSet.GetDrawingObjectParams(_lineDrawID, new HTuple(new string[] { "row1", "column1", "row2", "column2" }), out HTuple lineParams);
                HOperatorSet.GenRegionLine(out HObject line, lineParams[0], lineParams[1], lineParams[2], lineParams[3]);
                HOperatorSet.GetRegionContour(line, out HTuple row, out HTuple col);
                HOperatorSet.GetGrayval(ObjectGroup3D.HeightImage.Source, row, col, out HTuple grayLine);
                _ContourDisplay.RefreshGray(grayLine.ToDArr());
            }
            
        }

        /// <summary>
        /// Unhooks the change handlers so that setting both boxes does not run UpdateParams and
        /// UpdateDisplay twice, once with a half-updated range. Callers then call UpdateParams
        /// themselves. A value outside ±99999999 makes NumericUpDown throw.
        /// </summary>
        protected virtual void SetHeightLowerAndUpper(double lower, double upper)
        {
            numericUpDown_Lower.ValueChanged -= NumericUpDown_ValueChanged;
            numericUpDown_Upper.ValueChanged -= NumericUpDown_ValueChanged;

            numericUpDown_Lower.Value = (decimal)lower;
            numericUpDown_Upper.Value = (decimal)upper;

            numericUpDown_Lower.ValueChanged += NumericUpDown_ValueChanged;
            numericUpDown_Upper.ValueChanged += NumericUpDown_ValueChanged;
        }
        #endregion

        #region 事件
        /// <summary>
        /// Passes this control's Resolution instance to the dialog, which is disposed when the
        /// using block ends.
        /// </summary>
        private void ToolStripMenuItem_ResolutionSetting_Click(object sender, EventArgs e)
        {
            using (ResolutionSettingDialog dlg = new ResolutionSettingDialog())
            {
                dlg.Resolution = Resolution;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Any edit to either box recolors and repaints without the pose prompt.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateParams();
            UpdateDisplay();
        }

        /// <summary>
        /// Splits the panel width between the two views, leaving a gap. With a width of 963,
        /// integer division gives 481, minus 3 is 478 each.
        /// </summary>
        private void Panel_View_SizeChanged(object sender, EventArgs e)
        {
            if (ObjectModel3DView != null)
            {
                ObjectModel3DView.Width = panel_View.Width / 2 - 3;
                HeightImageView.Width = ObjectModel3DView.Width;
            }
        }

        /// <summary>
        /// Reads an .om3 file and converts it to X, Y and Z images through its XYZ mapping. X and Y
        /// are disposed, and Z becomes the height image. The Z extent of the model seeds the range
        /// boxes, then the display is rebuilt with the pose prompt.
        /// </summary>
        private void ToolStripMenuItem_Open3DModel_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Object Model 3D(.om3) | *.om3";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    HOperatorSet.ReadObjectModel3d(dlg.FileName, 1, new HTuple(), new HTuple(),
                        out HTuple objects, out HTuple status);
                    HObjectModel3D objectmodel3d = new HObjectModel3D(objects.H);
                    HOperatorSet.ObjectModel3dToXyz(out HObject X, out HObject Y, out HObject Z,
                        objectmodel3d, "from_xyz_map", new HTuple(), new HTuple());
                    X.Dispose();
                    Y.Dispose();

                    ObjectGroup3D.HeightImage = new HeightImageGroup()
                    {
                        Source = new HImage(Z),
                        Gray = null,
                        RGB = null
                    };
                    ObjectGroup3D.ObjectModel3D = objectmodel3d;

                    _export.get_object_model_3d_params_xyz_range(objectmodel3d, out HTuple minXYZ,
                        out HTuple maxXYZ);
                    SetHeightLowerAndUpper(minXYZ[2].D, maxXYZ[2].D);
                    UpdateParams();
                    UpdateDisplay(true);
                }
            }
        }
        /// <summary>
        /// Does nothing until a height image with a Source exists. It writes Source, the scaled
        /// heights, as TIFF with fill value 0.
        /// </summary>
        private void ToolStripMenuItem_SaveAsHeightImage_Click(object sender, EventArgs e)
        {
            if (ObjectGroup3D.HeightImage != null)
            {
                if (ObjectGroup3D.HeightImage.Source != null)
                {
                    using (SaveFileDialog dlg = new SaveFileDialog())
                    {
                        dlg.Filter = "Tiff Image(.tif) | *.tif";
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            ObjectGroup3D.HeightImage.Source.WriteImage("tiff", 0, dlg.FileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing until a model is loaded; writes it in om3 format.
        /// </summary>
        private void ToolStripMenuItem_SaveAs3DModel_Click(object sender, EventArgs e)
        {
            if (ObjectGroup3D.ObjectModel3D != null)
            {
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Filter = "Object Model 3D(.om3) | *.om3";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        HOperatorSet.WriteObjectModel3d(ObjectGroup3D.ObjectModel3D,
                            "om3", dlg.FileName, new HTuple(), new HTuple());
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the pose of the first model already in the scene, or null if the scene is empty.
        /// Answering Yes replaces it with null. The model is colored with upper as start and lower
        /// as end before it is displayed.
        /// </summary>
        public void CheckPoseDisplayObjectModel3D(HObjectModel3D objectmodel3d)
        {
            HPose pose = ObjectModel3DView.WindowDisplay3D.Scene3D.Model3DInfos.Count == 0 ? null :
                ObjectModel3DView.WindowDisplay3D.Scene3D.Model3DInfos[0].Pose;
            if (MessageBox.Show("是否重新校准位姿?", "问题", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                == DialogResult.Yes)
            {
                pose = null;
            }

            HObjectModel3DInfomation info = new HObjectModel3DInfomation("model3d",
              new HObjectModel3D(objectmodel3d), pose, null);

            double lower = (double)numericUpDown_Lower.Value;
            double upper = (double)numericUpDown_Upper.Value;

            info.Params["color_attrib_start"] = upper;
            info.Params["color_attrib_end"] = lower;
            ObjectModel3DView.DisplayObjectModel3D(info);
        }

        /// <summary>
        /// Reads a TIFF or PNG height image. The threshold from 1 to 65535 limits the domain to
        /// nonzero pixels, so gray value 0 is left out as having no height. The remaining values
        /// are scaled as value*ZResolution+ZOffset; for example 1000*0.001+(-0.5) gives 0.5.
        /// </summary>
        private void ToolStripMenuItem_OpenHeightImage_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Tag Image File Format(.tif)|*.tif;*.tiff|Portable Network Graphics(.png)|*.png";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    HImage image = new HImage(dlg.FileName);
                    HImage zImage = image.ReduceDomain(image.Threshold(1, 65535)).ScaleImage(Resolution.ZResolution,
                        Resolution.ZOffset);

                    // Builds the 3D model from the scaled heights, using the X and Y resolutions
                    // and offsets for the pixel coordinates.
                    _export.gen_object_model_3d_from_height_image(zImage, null, new HTuple(),
                        Resolution.XResolution, Resolution.XOffset, Resolution.YResolution, Resolution.YOffset,
                         1, 0, out HTuple objects);

                    ObjectGroup3D.HeightImage = new HeightImageGroup()
                    {
                        Source = new HImage(zImage),
                        Gray = null,
                        RGB = null
                    };

                    // As with an .om3 load, the model's Z extent seeds the range boxes before
                    // recoloring and the pose prompt.
                    ObjectGroup3D.ObjectModel3D = new HObjectModel3D(objects.H);
                    _export.get_object_model_3d_params_xyz_range(objects, out HTuple minXYZ,
                        out HTuple maxXYZ);
                    SetHeightLowerAndUpper(minXYZ[2].D, maxXYZ[2].D);
                    UpdateParams();
                    UpdateDisplay(true);
                }
            }
        }
        /// <summary>
        /// Ignored until the first UpdateDisplay with an image has created the line. Each click
        /// toggles drawing mode. Turning it on shows the profile strip and attaches the line to the
        /// height window so it can be dragged; turning it off hides the strip and detaches the
        /// line.
        /// </summary>
        private void toolStripButton_DrawLine_Click(object sender, EventArgs e)
        {
            if (_lineDrawID == null)
                return;
            if (HeightImageView.WindowDisplay.IsDrawing)
            {
                ContourDisplayVisible = false;

                HeightImageView.WindowDisplay.IsDrawing = false;
                toolStripButton_DrawLine.BackColor = Color.Transparent;
                HOperatorSet.DetachDrawingObjectFromWindow(HeightImageView.WindowDisplay.HalconWindow, _lineDrawID);
                
            }
            else
            {
                ContourDisplayVisible = true;

                HeightImageView.WindowDisplay.IsDrawing = true;
                toolStripButton_DrawLine.BackColor = Color.Blue;
                HOperatorSet.AttachDrawingObjectToWindow(HeightImageView.WindowDisplay.HalconWindow, _lineDrawID);

            }
        }
        #endregion
    }
}
