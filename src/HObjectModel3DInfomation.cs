/*
 * Links a Halcon 3D object model, its pose and a set of named display parameters to one instance
 * inside a 3D scene. A companion collection puts every inserted item into the collection's scene.
 * Assigning a scene adds the model as a new scene instance, stores the returned index and pushes
 * the stored parameters. UpdateParams and UpdatePose then send later changes to that same instance
 * by its index. Model and pose must be set before the scene, which is why the constructor assigns
 * the scene last.
 */
using HalconDotNet;
using Brarilia.Common;
using System;
using System.Collections.Generic;

namespace Brarilia.Halcon
{
    /// <summary>
    /// HObjectModel3d 的截图信息
    /// </summary>
    public class HObjectModel3DInfomation : INameObject, ICloneable
    {
        private HScene3D _Scene3D;
        private string _Name;

        /// <summary>
        /// Halcon 3D对象
        /// </summary>
        public HObjectModel3D Model3D { get; set; }

        public event EventHandler NameChanged;

        public event ValueChanged<string> NameChanging;

        /// <summary>
        /// 对应的三维场景
        /// </summary>
        public HScene3D Scene3D
        {
            get
            {
                return _Scene3D;
            }
            set
            {
                // Assigning the same scene again, or null, does nothing, so the model is added
                // only when the scene actually changes; a different scene gets a new instance and
                // Index is overwritten.
                if (_Scene3D != value && value != null)
                {
                    _Scene3D = value;
                    Index = _Scene3D.AddScene3dInstance(Model3D, Pose);
                    UpdateParams();
                }
            }
        }

        /// <summary>
        /// 三维场景中的索引
        /// </summary>
        public int Index { get; protected set; }

        /// <summary>
        /// 三维场景参数
        /// </summary>
        public Dictionary<string, HTuple> Params { get; protected set; }

        /// <summary>
        /// 位姿
        /// </summary>
        public HPose Pose { get; set; }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get => _Name; set
            {
                // The event fires on the first non-empty assignment and on every later change;
                // assigning an equal name is ignored.
                if (string.IsNullOrEmpty(_Name) || !_Name.Equals(value))
                {
                    _Name = value;
                    NameChanged?.Invoke(this, new EventArgs());
                }
            } }

        public HObjectModel3DInfomation(string name, HObjectModel3D model, HPose pose = null, HScene3D scene3d = null)
        {
            Name = name;
            Selected = true;
            Params = new Dictionary<string, HTuple>();
            Model3D = model;
            Pose = pose;
            // A missing pose becomes a default HPose, so the scene instance is added with a pose
            // and Clone has one to copy.
            if(Pose == null) { Pose = new HPose(); }
            if (scene3d != null) { Scene3D = scene3d;  }
        }

        /// <summary>
        /// 更新参数到三维场景
        /// </summary>
        public void UpdateParams()
        {
            // A scene must be assigned first; each stored entry is sent to the instance at Index.
            foreach (string name in Params.Keys)
            {
                _Scene3D.SetScene3dInstanceParam(Index, name, Params[name]);
            }
        }

        /// <summary>
        /// 更新位置
        /// </summary>
        public void UpdatePose()
        {
            _Scene3D.SetScene3dInstancePose(Index, Pose);
        }

        public object Clone()
        {
            // The clone gets no model and no scene and its own copy of the pose, but the same
            // Params dictionary object, so parameter edits made through either one are seen by
            // both.
            HObjectModel3DInfomation result = new HObjectModel3DInfomation(Name, null)
            {
                Pose = new HPose((HTuple)Pose),
                Params = Params,
                Selected = Selected,
            };
            return result;
        }
    }

    public class HObjectModel3DInfomationCollection : NCollection<HObjectModel3DInfomation>
    {

        public HScene3D Scene3D { get; protected set; }

        public HObjectModel3DInfomationCollection(HScene3D scene3d)
        {
            Scene3D = scene3d;
        }

        /// <summary>
        /// The item is stored first and then given the collection's scene, and that assignment adds
        /// it to the scene as an instance.
        /// </summary>
        protected override void InsertItem(int index, HObjectModel3DInfomation item)
        {
            base.InsertItem(index, item);
            item.Scene3D = this.Scene3D;
        }
    }
}
