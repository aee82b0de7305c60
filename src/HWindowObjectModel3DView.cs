using System;
using System.Windows.Forms;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 三维模型显示控件
    /// </summary>
    public class HWindowObjectModel3DView : UserControl
    {
        /// <summary>
        /// 三维显示窗口
        /// </summary>
        public HWindowDisplay3D WindowDisplay3D { get; protected set; }

        public virtual void Initialize()
        {
            WindowDisplay3D = new HWindowDisplay3D();
            WindowDisplay3D.Dock = DockStyle.Fill;
            Controls.Add(WindowDisplay3D);
        }

        /// <summary>
        /// Replaces the shown model with the given one. A model without a pose is placed with its
        /// centre in front of the scene's camera, far enough for the whole model to fit the view.
        /// </summary>
        public void DisplayObjectModel3D(HObjectModel3DInfomation info)
        {
            HScene3DSingleCamera scene = WindowDisplay3D.Scene3D;
            scene.Clear();
            if (((HTuple)info.Pose).Length == 0)
            {
                HOperatorSet.GetObjectModel3dParams(info.Model3D, "center", out HTuple center);
                HOperatorSet.GetObjectModel3dParams(info.Model3D, "diameter_axis_aligned_bounding_box", out HTuple diameter);
                HTuple camParam = scene.CamParam;
                // The smaller half field of view of the camera decides the distance.
                double focus = camParam[1].D;
                double halfView = Math.Min(camParam[3].D * camParam[7].D, camParam[4].D * camParam[8].D) / 2;
                double distance = diameter.D / 2 * focus / halfView + diameter.D;
                HOperatorSet.CreatePose(-center[0].D, -center[1].D, -center[2].D + distance, 0, 0, 0,
                    "Rp+T", "gba", "point", out HTuple pose);
                info.Pose = new HPose(pose);
            }
            scene.Model3DInfos.Add(info);
            WindowDisplay3D.Repaint();
        }
    }
}
