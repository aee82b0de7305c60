using System;
using System.Windows.Forms;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 三维场景显示窗口，左键拖动旋转模型
    /// </summary>
    public class HWindowDisplay3D : HWindowControl, IWindowDisplay
    {
        /// <summary>
        /// Degrees the model turns for each pixel of a drag.
        /// </summary>
        private const double DegreesPerPixel = 0.5;

        private System.Drawing.Point m_ptLastMouse;

        /// <summary>
        /// 显示的三维场景
        /// </summary>
        public HScene3DSingleCamera Scene3D { get; protected set; }

        /// <summary>
        /// 场景中没有模型
        /// </summary>
        public bool IsEmptyObjectModel3D => Scene3D.Model3DInfos.Count == 0;

        public bool UsingInteraction { get; set; }

        public KeyModifiers KeyModifier
        {
            get
            {
                Keys keys = ModifierKeys;
                return ((keys & Keys.Alt) != 0 ? KeyModifiers.Alt : KeyModifiers.None)
                    | ((keys & Keys.Control) != 0 ? KeyModifiers.Ctrl : KeyModifiers.None)
                    | ((keys & Keys.Shift) != 0 ? KeyModifiers.Shift : KeyModifiers.None);
            }
        }

        public MouseButtons MouseDownButton { get; protected set; }

        public HWindowDisplay3D()
        {
            UsingInteraction = true;
            MouseDownButton = MouseButtons.None;
            Scene3D = new HScene3DSingleCamera(new HCamPar(CameraParam(Width, Height)));
        }

        /// <summary>
        /// A camera whose image has the window's size.
        /// </summary>
        private static HTuple CameraParam(int width, int height)
        {
            // Sizes are at least 1, so a collapsed or not yet laid-out control still gives valid
            // camera parameters. The principal point is the window center.
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);
            return new HTuple("area_scan_division", 0.016, 0.0, 5.2e-6, 5.2e-6, width / 2.0, height / 2.0, width, height);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The base constructor resizes the control before the scene exists.
            if (Scene3D == null)
                return;
            // A camera matching the new size replaces the old one, then the scene is drawn again.
            Scene3D.CamParam = new HCamPar(CameraParam(Width, Height));
            Repaint();
        }

        public void Clear()
        {
            Scene3D.Clear();
            Repaint();
        }

        public void Repaint()
        {
            HOperatorSet.DisplayScene3d(HalconWindow, Scene3D, 0);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseDownButton = e.Button;
            m_ptLastMouse = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            MouseDownButton = MouseButtons.None;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            OnMouseMove(e, KeyModifier, MouseDownButton);
        }

        /// <summary>
        /// A left-button drag turns each shown model about its own x and y axes.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e, KeyModifiers key, MouseButtons button)
        {
            int dx = e.X - m_ptLastMouse.X;
            int dy = e.Y - m_ptLastMouse.Y;
            // The last position is updated before the early return. A drag therefore measures from
            // the previous event, even when earlier moves were ignored.
            m_ptLastMouse = e.Location;
            if (!UsingInteraction || button != MouseButtons.Left || IsEmptyObjectModel3D || (dx == 0 && dy == 0))
                return;
            // Vertical motion turns about x and horizontal motion about y. Example: a 10-pixel
            // drag to the right turns 5° about y.
            HOperatorSet.CreatePose(0, 0, 0, dy * DegreesPerPixel, dx * DegreesPerPixel, 0, "Rp+T", "gba", "point", out HTuple turn);
            foreach (HObjectModel3DInfomation info in Scene3D.Model3DInfos)
            {
                // The turn is composed on the right of each model's pose, so it acts in the
                // model's own frame.
                HOperatorSet.PoseCompose(info.Pose, turn, out HTuple pose);
                info.Pose = new HPose(pose);
                info.UpdatePose();
            }
            // One repaint after all models have turned.
            Repaint();
        }
    }
}
