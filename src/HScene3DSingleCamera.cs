/*
 * A 3D scene with a single camera slot and a collection whose inserted model entries become
 * instances of this scene. Clear removes those instances from the scene and empties the
 * collection.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 单相机下的三维场景
    /// </summary>
    public class HScene3DSingleCamera : HScene3D
    {
        public HObjectModel3DInfomationCollection  Model3DInfos { get; protected set; }

        private HCamPar _CamParam;
        public HCamPar CamParam
        {
            get
            {
                return _CamParam;
            }
            set
            {
                // The earlier camera, at index 0, is removed before the new one is added, so the
                // scene keeps one camera; the first assignment only adds.
                if (_CamParam != null)
                {
                    RemoveScene3dCamera(0);
                }
                _CamParam = value;
                AddScene3dCamera(_CamParam);
            }
        }

        public HScene3DSingleCamera(HCamPar camParam)
        {
            Model3DInfos = new HObjectModel3DInfomationCollection(this);
            CamParam = camParam;
        }

        public void SetScene3dParam(Dictionary<string,string> param)
        {
            // Each key/value pair is passed to the base class's single-parameter overload.
            foreach (string key in param.Keys)
            {
                SetScene3dParam(key, param[key]);
            }
        }

        /// <summary>
        /// 清理场景的所有模型
        /// </summary>
        public void Clear()
        {
            // Each instance is removed by the index it received when it was added, and only then
            // are the entries dropped from the collection.
            foreach(HObjectModel3DInfomation model in Model3DInfos)
            {
                RemoveScene3dInstance(model.Index);
            }
            Model3DInfos.Clear();
        }
    }
}
