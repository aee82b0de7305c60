// Stand-in for MVTec HALCON's 3D types (HalconDotNet): object models as point sets that keep
// their pixel mapping, poses and camera parameters as tuples, and the bookkeeping of 3D scenes
// (cameras, instance indices, parameters). 3D rendering is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>The points of a 3D object model; Rows and Cols (when not null) map each point to its pixel.</summary>
    internal class HModel3DData
    {
        public double[] X = new double[0], Y = new double[0], Z = new double[0];
        public int[] Rows, Cols;
        public int MapWidth, MapHeight;

        public int Count => X.Length;
    }

    public class HObjectModel3D : HHandle
    {
        /// <summary>Another reference to the model behind the handle.</summary>
        public HObjectModel3D(HHandle handle) : base(handle) { }
    }

    /// <summary>A pose: translation in metres, rotation in degrees and its type code.</summary>
    public class HPose
    {
        internal HTuple RawData;

        public HPose() { RawData = new HTuple(); }

        public HPose(HTuple tuple) { RawData = new HTuple(tuple); }

        public static implicit operator HTuple(HPose pose) => pose?.RawData;
    }

    /// <summary>Camera parameters as a tuple: the model's name, then its values.</summary>
    public class HCamPar
    {
        internal HTuple RawData;

        public HCamPar(HTuple tuple) { RawData = new HTuple(tuple); }

        public static implicit operator HTuple(HCamPar camPar) => camPar?.RawData;
    }

    /// <summary>The bookkeeping of a 3D scene; a removed instance leaves its index free, later cameras move up.</summary>
    internal class HScene3DData
    {
        public readonly List<HTuple> Cameras = new List<HTuple>();
        /// <summary>Whether each instance index is in use (false once removed).</summary>
        public readonly List<bool> Instances = new List<bool>();
        public readonly Dictionary<string, HTuple> Params = new Dictionary<string, HTuple>();

        public void CheckInstance(int index)
        {
            if (index < 0 || index >= Instances.Count || !Instances[index])
                throw new HalconException("Wrong instance index: " + index);
        }
    }

    public class HScene3D : HHandle
    {
        public HScene3D() { Target = new HScene3DData(); }

        internal HScene3DData Data => Get<HScene3DData>("3D scene");

        public int AddScene3dCamera(HCamPar cameraParam)
        {
            HOperatorSet.CheckCamPar(cameraParam);
            Data.Cameras.Add(new HTuple(cameraParam.RawData));
            return Data.Cameras.Count - 1;
        }

        public void RemoveScene3dCamera(int cameraIndex)
        {
            if (cameraIndex < 0 || cameraIndex >= Data.Cameras.Count || Data.Cameras[cameraIndex] == null)
                throw new HalconException("Wrong camera index: " + cameraIndex);
            // Later cameras move up one index, so a removed and re-added single camera is camera 0 again.
            Data.Cameras.RemoveAt(cameraIndex);
        }

        public int AddScene3dInstance(HObjectModel3D objectModel3D, HPose pose)
        {
            if (objectModel3D == null)
                throw new HalconException("No 3D object model given");
            objectModel3D.Get<HModel3DData>("3D object model");
            Data.Instances.Add(true);
            return Data.Instances.Count - 1;
        }

        public void RemoveScene3dInstance(int instanceIndex)
        {
            Data.CheckInstance(instanceIndex);
            Data.Instances[instanceIndex] = false;
        }

        public void SetScene3dParam(string genParamName, HTuple genParamValue)
        {
            Data.Params[genParamName] = genParamValue;
        }

        public void SetScene3dInstanceParam(int instanceIndex, string genParamName, HTuple genParamValue)
        {
            Data.CheckInstance(instanceIndex);
        }

        public void SetScene3dInstancePose(int instanceIndex, HPose pose)
        {
            Data.CheckInstance(instanceIndex);
        }
    }
}
