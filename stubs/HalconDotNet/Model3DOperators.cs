// Stand-in for MVTec HALCON's 3D object model operators (HalconDotNet): models from and to xyz
// images (keeping the pixel mapping), parameters, om3 files in the stand-in's own format, stl
// files read (binary and ASCII). DisplayScene3d draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        const string Om3Magic = "OM3-STANDIN-1";

        static HModel3DData Model(HTuple handle) => handle.H.Get<HModel3DData>("3D object model");

        static HTuple NewModel(HModel3DData data) => new HTuple(new HObjectModel3D(new HHandle(data)));

        /// <summary>One point for each pixel in the domains of all three images, mapped to that pixel.</summary>
        public static void XyzToObjectModel3d(HObject x, HObject y, HObject z, out HTuple objectModel3D)
        {
            HImageData ix = ImagesOf(x).First(), iy = ImagesOf(y).First(), iz = ImagesOf(z).First();
            if (ix.Width != iy.Width || ix.Width != iz.Width || ix.Height != iy.Height || ix.Height != iz.Height)
                throw new HalconException("Images of different size");
            long[] pixels = ix.DomainPixels.Where(k => iy.InDomain(HRegionData.Row(k), HRegionData.Col(k)) && iz.InDomain(HRegionData.Row(k), HRegionData.Col(k))).ToArray();
            int[] index = pixels.Select(k => HRegionData.Row(k) * ix.Width + HRegionData.Col(k)).ToArray();
            objectModel3D = NewModel(new HModel3DData
            {
                X = index.Select(i => ix.Get(0, i)).ToArray(),
                Y = index.Select(i => iy.Get(0, i)).ToArray(),
                Z = index.Select(i => iz.Get(0, i)).ToArray(),
                Rows = pixels.Select(HRegionData.Row).ToArray(),
                Cols = pixels.Select(HRegionData.Col).ToArray(),
                MapWidth = ix.Width,
                MapHeight = ix.Height
            });
        }

        /// <summary>"from_xyz_map": real images of the mapping's size whose domain holds the mapped points.</summary>
        public static void ObjectModel3dToXyz(out HObject x, out HObject y, out HObject z, HTuple objectModel3D, HTuple type,
            HTuple camParam, HTuple pose)
        {
            HModel3DData data = Model(objectModel3D);
            // HALCON also accepts the types "cartesian" and "cartesian_faces", which project the
            // points through camParam and pose. This stub supports only "from_xyz_map" and ignores
            // both of those arguments.
            if (type.S != "from_xyz_map")
                throw new HalconException("Only from_xyz_map is supported by the stand-in: " + type.S);
            if (data.Rows == null)
                throw new HalconException("The 3D object model has no xyz mapping");
            var domain = new HRegionData();
            for (int i = 0; i < data.Count; i++)
                domain.Add(data.Rows[i], data.Cols[i]);
            HObject Image(double[] values)
            {
                var image = new HImageData("real", data.MapWidth, data.MapHeight, 1) { Domain = domain };
                for (int i = 0; i < data.Count; i++)
                    image.Set(0, data.Rows[i] * data.MapWidth + data.Cols[i], values[i]);
                return HObject.Of(new[] { image });
            }
            x = Image(data.X);
            y = Image(data.Y);
            z = Image(data.Z);
        }

        public static void GetObjectModel3dParams(HTuple objectModel3D, HTuple genParamName, out HTuple genParamValue)
        {
            HModel3DData data = Model(objectModel3D);
            genParamValue = new HTuple();
            foreach (string name in genParamName.ToSArr())
            {
                switch (name)
                {
                    case "bounding_box1":
                        Bounds(data, out double[] min, out double[] max);
                        genParamValue = genParamValue.TupleConcat(new HTuple(min.Concat(max).ToArray()));
                        break;
                    case "center":
                        Bounds(data, out min, out max);
                        genParamValue = genParamValue.TupleConcat(new HTuple(min.Select((v, i) => (v + max[i]) / 2).ToArray()));
                        break;
                    case "diameter_axis_aligned_bounding_box":
                        Bounds(data, out min, out max);
                        genParamValue = genParamValue.TupleConcat(Math.Sqrt(min.Select((v, i) => (max[i] - v) * (max[i] - v)).Sum()));
                        break;
                    // HALCON answers many more parameter names, such as "num_points". In this
                    // stub, any name other than the three above throws.
                    default:
                        throw new HalconException("Parameter of 3D object models not kept by the stand-in: " + name);
                }
            }
        }

        static void Bounds(HModel3DData data, out double[] min, out double[] max)
        {
            if (data.Count == 0)
                throw new HalconException("The 3D object model has no points");
            min = new[] { data.X.Min(), data.Y.Min(), data.Z.Min() };
            max = new[] { data.X.Max(), data.Y.Max(), data.Z.Max() };
        }

        public static void WriteObjectModel3d(HTuple objectModel3D, HTuple fileType, HTuple fileName, HTuple genParamName, HTuple genParamValue)
        {
            HModel3DData data = Model(objectModel3D);
            // HALCON writes its own om3 format and also formats such as ply and obj. This stub
            // writes only a layout of its own, marked by Om3Magic, and ignores the generic
            // parameters.
            if (fileType.S != "om3")
                throw new HalconException("Only om3 files are written by the stand-in: " + fileType.S);
            using (var w = new BinaryWriter(new FileStream(fileName.S, FileMode.Create)))
            {
                w.Write(Om3Magic);
                w.Write(data.Count);
                for (int i = 0; i < data.Count; i++)
                {
                    w.Write(data.X[i]);
                    w.Write(data.Y[i]);
                    w.Write(data.Z[i]);
                }
                w.Write(data.Rows != null);
                if (data.Rows != null)
                {
                    w.Write(data.MapWidth);
                    w.Write(data.MapHeight);
                    for (int i = 0; i < data.Count; i++)
                    {
                        w.Write(data.Rows[i]);
                        w.Write(data.Cols[i]);
                    }
                }
            }
        }

        /// <summary>om3 (the stand-in's own format) and stl; stl coordinates are multiplied by the scale ("m", "mm", ... or a number).</summary>
        public static void ReadObjectModel3d(HTuple fileName, HTuple scale, HTuple genParamName, HTuple genParamValue,
            out HTuple objectModel3D, out HTuple status)
        {
            string path = fileName.S;
            if (!File.Exists(path))
                throw new HalconException("File not found: " + path);
            byte[] bytes = File.ReadAllBytes(path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            HModel3DData data;
            // HALCON also reads formats such as ply, obj and dxf and honours the generic
            // parameters. This stub ignores genParamName and genParamValue and always returns an
            // empty status.
            if (ext == ".om3")
                data = ReadOm3(bytes, path);
            else if (ext == ".stl")
                data = ReadStl(bytes, 1 / UnitFactor(scale));
            else
                throw new HalconException("3D file format not supported by the stand-in: " + path);
            objectModel3D = NewModel(data);
            status = new HTuple();
        }

        static HModel3DData ReadOm3(byte[] bytes, string path)
        {
            try
            {
                using (var r = new BinaryReader(new MemoryStream(bytes)))
                {
                    if (r.ReadString() != Om3Magic)
                        throw new HalconException("Not an om3 file: " + path);
                    int n = r.ReadInt32();
                    var data = new HModel3DData { X = new double[n], Y = new double[n], Z = new double[n] };
                    for (int i = 0; i < n; i++)
                    {
                        data.X[i] = r.ReadDouble();
                        data.Y[i] = r.ReadDouble();
                        data.Z[i] = r.ReadDouble();
                    }
                    if (r.ReadBoolean())
                    {
                        data.MapWidth = r.ReadInt32();
                        data.MapHeight = r.ReadInt32();
                        data.Rows = new int[n];
                        data.Cols = new int[n];
                        for (int i = 0; i < n; i++)
                        {
                            data.Rows[i] = r.ReadInt32();
                            data.Cols[i] = r.ReadInt32();
                        }
                    }
                    return data;
                }
            }
            catch (EndOfStreamException)
            {
                throw new HalconException("Not an om3 file: " + path);
            }
        }

        /// <summary>The distinct corner points of the triangles.</summary>
        static HModel3DData ReadStl(byte[] bytes, double factor)
        {
            var points = new List<(double, double, double)>();
            string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 512)).TrimStart();
            bool binary = bytes.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length;
            if (!binary && head.StartsWith("solid"))
            {
                foreach (string line in Encoding.ASCII.GetString(bytes).Split('\n'))
                {
                    string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 4 && parts[0] == "vertex")
                        points.Add((Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                }
            }
            else if (binary)
            {
                uint count = BitConverter.ToUInt32(bytes, 80);
                for (int t = 0; t < count; t++)
                    for (int v = 0; v < 3; v++)
                    {
                        int at = 84 + t * 50 + 12 + v * 12;
                        points.Add((BitConverter.ToSingle(bytes, at), BitConverter.ToSingle(bytes, at + 4), BitConverter.ToSingle(bytes, at + 8)));
                    }
            }
            else
                throw new HalconException("Not an stl file");
            // Only the distinct vertices survive, with no triangles stored. HALCON, by contrast,
            // keeps the faces of an stl model.
            var distinct = points.Distinct().ToList();
            return new HModel3DData
            {
                X = distinct.Select(p => p.Item1 * factor).ToArray(),
                Y = distinct.Select(p => p.Item2 * factor).ToArray(),
                Z = distinct.Select(p => p.Item3 * factor).ToArray()
            };
        }

        static double Parse(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>3D rendering is not rebuilt: the scene and window are checked, nothing is drawn.</summary>
        public static void DisplayScene3d(HTuple windowHandle, HTuple scene3D, HTuple cameraIndex)
        {
            Window(windowHandle);
            HScene3DData scene = scene3D.H.Get<HScene3DData>("3D scene");
            int camera = cameraIndex.I;
            if (camera < 0 || camera >= scene.Cameras.Count || scene.Cameras[camera] == null)
                throw new HalconException("Wrong camera index: " + camera);
        }
    }
}
