// Stand-in for MVTec HALCON's dictionaries (HalconDotNet): create, set, get, query, remove, copy,
// and an own file format for write_dict/read_dict, written from the calls that Brarilia.Halcon makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>The data behind a dictionary handle: keys in the order they were set, each a tuple or an object.</summary>
    internal class HDictData
    {
        /// <summary>
        /// Dictionary contents live in memory behind HHandle values and are saved in a binary
        /// format of this stub's own, not HALCON's, so a file written by HALCON's write_dict cannot
        /// be read here and the reverse.
        /// </summary>
        public readonly List<string> Keys = new List<string>();
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            if (!Values.ContainsKey(key))
                Keys.Add(key);
            Values[key] = value;
        }

        public void Remove(string key)
        {
            if (Values.Remove(key))
                Keys.Remove(key);
        }

        public object Get(string key) =>
            Values.TryGetValue(key, out object value) ? value : throw new HalconException("Key '" + key + "' not found in dictionary");

        /// <summary>A deep copy: nested dictionaries and objects are copied too.</summary>
        public HDictData Copy()
        {
            var copy = new HDictData();
            foreach (var key in Keys)
                copy.Set(key, DeepCopy(Values[key]));
            return copy;
        }

        /// <summary>A copy of a value as set_dict_tuple/set_dict_object store it: handles stay references.</summary>
        public static object CopyValue(object value)
        {
            if (value is HObject obj)
                return obj.Clone();
            return new HTuple((HTuple)value);
        }

        static object DeepCopy(object value)
        {
            if (value is HObject obj)
                return obj.IsInitialized() ? obj.Clone() : new HObject();
            var tuple = (HTuple)value;
            return new HTuple(tuple.Values.Select(v => v is HHandle h && h.Target is HDictData d ? new HHandle(d.Copy()) : v).ToArray(), true);
        }
    }

    /// <summary>The stand-in's own binary format for tuples, objects and dictionaries.</summary>
    internal static class HSerial
    {
        const string Magic = "HDICT-STANDIN-1";

        public static void WriteTuple(BinaryWriter w, HTuple t)
        {
            w.Write(t.Length);
            foreach (var v in t.Values)
            {
                switch (v)
                {
                    case int i: w.Write((byte)0); w.Write(i); break;
                    case long l: w.Write((byte)1); w.Write(l); break;
                    case double d: w.Write((byte)2); w.Write(d); break;
                    case string s: w.Write((byte)3); w.Write(s); break;
                    case HHandle h when h.Target is HDictData dict: w.Write((byte)4); WriteDict(w, dict); break;
                    default: w.Write((byte)5); break;   // a handle that cannot be serialized
                }
            }
        }

        public static HTuple ReadTuple(BinaryReader r)
        {
            var values = new object[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                switch (r.ReadByte())
                {
                    case 0: values[i] = r.ReadInt32(); break;
                    case 1: values[i] = r.ReadInt64(); break;
                    case 2: values[i] = r.ReadDouble(); break;
                    case 3: values[i] = r.ReadString(); break;
                    case 4: values[i] = new HHandle(ReadDict(r)); break;
                    default: values[i] = new HHandle(); break;
                }
            }
            return new HTuple(values, true);
        }

        public static void WriteObject(BinaryWriter w, HObject obj)
        {
            if (!obj.IsInitialized())
            {
                w.Write(-1);
                return;
            }
            w.Write(obj.Elements.Count);
            foreach (var e in obj.Elements)
            {
                switch (e)
                {
                    case HImageData img:
                        w.Write((byte)0);
                        w.Write(img.PixelType);
                        w.Write(img.Width);
                        w.Write(img.Height);
                        w.Write(img.Channels.Length);
                        for (int c = 0; c < img.Channels.Length; c++)
                            for (int i = 0; i < img.Width * img.Height; i++)
                                w.Write(img.Get(c, i));
                        WriteRegion(w, img.Domain);
                        break;
                    case HRegionData region:
                        w.Write((byte)1);
                        WriteRegion(w, region);
                        break;
                    case HXldData xld:
                        w.Write((byte)2);
                        w.Write(xld.Rows.Length);
                        for (int i = 0; i < xld.Rows.Length; i++)
                        {
                            w.Write(xld.Rows[i]);
                            w.Write(xld.Cols[i]);
                        }
                        break;
                }
            }
        }

        static void WriteRegion(BinaryWriter w, HRegionData region)
        {
            w.Write(region == null ? -1 : region.Pixels.Count);
            if (region != null)
                foreach (var k in region.Sorted)
                    w.Write(k);
        }

        static HRegionData ReadRegion(BinaryReader r)
        {
            int n = r.ReadInt32();
            if (n < 0)
                return null;
            var region = new HRegionData();
            for (int i = 0; i < n; i++)
                region.Pixels.Add(r.ReadInt64());
            return region;
        }

        public static HObject ReadObject(BinaryReader r)
        {
            int n = r.ReadInt32();
            if (n < 0)
                return new HObject();
            var elements = new List<HIconic>();
            for (int e = 0; e < n; e++)
            {
                switch (r.ReadByte())
                {
                    case 0:
                        string type = r.ReadString();
                        int width = r.ReadInt32(), height = r.ReadInt32(), channels = r.ReadInt32();
                        var img = new HImageData(type, width, height, channels);
                        for (int c = 0; c < channels; c++)
                            for (int i = 0; i < width * height; i++)
                                img.Set(c, i, r.ReadDouble());
                        img.Domain = ReadRegion(r);
                        elements.Add(img);
                        break;
                    case 1:
                        elements.Add(ReadRegion(r));
                        break;
                    default:
                        int count = r.ReadInt32();
                        var rows = new double[count];
                        var cols = new double[count];
                        for (int i = 0; i < count; i++)
                        {
                            rows[i] = r.ReadDouble();
                            cols[i] = r.ReadDouble();
                        }
                        elements.Add(new HXldData(rows, cols));
                        break;
                }
            }
            return HObject.Of(elements);
        }

        public static void WriteDict(BinaryWriter w, HDictData dict)
        {
            w.Write(dict.Keys.Count);
            foreach (var key in dict.Keys)
            {
                w.Write(key);
                if (dict.Values[key] is HObject obj)
                {
                    w.Write((byte)1);
                    WriteObject(w, obj);
                }
                else
                {
                    w.Write((byte)0);
                    WriteTuple(w, (HTuple)dict.Values[key]);
                }
            }
        }

        public static HDictData ReadDict(BinaryReader r)
        {
            var dict = new HDictData();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string key = r.ReadString();
                dict.Set(key, r.ReadByte() == 1 ? (object)ReadObject(r) : ReadTuple(r));
            }
            return dict;
        }

        public static void WriteDictFile(HDictData dict, string path)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Magic);
                WriteDict(w, dict);
            }
        }

        public static HDictData ReadDictFile(string path)
        {
            if (!File.Exists(path))
                throw new HalconException("File not found: " + path);
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                try
                {
                    if (r.ReadString() != Magic)
                        throw new HalconException("Not a dictionary file: " + path);
                    return ReadDict(r);
                }
                catch (EndOfStreamException)
                {
                    throw new HalconException("Not a dictionary file: " + path);
                }
            }
        }
    }

    public static partial class HOperatorSet
    {
        internal static HDictData Dict(HTuple handle)
        {
            if (handle == null || handle.Length != 1 || !(handle.Values[0] is HHandle h))
                throw new HalconException("Wrong dictionary handle");
            return h.Get<HDictData>("dictionary");
        }

        static IEnumerable<string> KeysOf(HTuple keys) => keys.Values.Select(k => Convert.ToString(k, System.Globalization.CultureInfo.InvariantCulture));

        public static void CreateDict(out HTuple dictHandle)
        {
            dictHandle = new HTuple(new HHandle(new HDictData()));
        }

        public static void SetDictTuple(HTuple dictHandle, HTuple key, HTuple tuple)
        {
            // A null tuple is taken as the empty tuple.
            Dict(dictHandle).Set(KeysOf(key).Single(), HDictData.CopyValue(tuple ?? new HTuple()));
        }

        public static void SetDictObject(HObject obj, HTuple dictHandle, HTuple key)
        {
            if (obj == null || !obj.IsInitialized())
                throw new HalconException("Uninitialized object for key " + key);
            Dict(dictHandle).Set(KeysOf(key).Single(), HDictData.CopyValue(obj));
        }

        public static void GetDictTuple(HTuple dictHandle, HTuple key, out HTuple tuple)
        {
            string name = KeysOf(key).Single();
            tuple = new HTuple(Dict(dictHandle).Get(name) as HTuple ?? throw new HalconException("Key '" + name + "' holds an object, not a tuple"));
        }

        public static void GetDictObject(out HObject obj, HTuple dictHandle, HTuple key)
        {
            string name = KeysOf(key).Single();
            obj = Dict(dictHandle).Get(name) as HObject ?? throw new HalconException("Key '" + name + "' holds a tuple, not an object");
        }

        public static void GetDictParam(HTuple dictHandle, HTuple genParamName, HTuple key, out HTuple genParamValue)
        {
            HDictData dict = Dict(dictHandle);
            switch (genParamName.S)
            {
                case "keys":
                    genParamValue = new HTuple(dict.Keys.ToArray());
                    break;
                case "key_exists":
                    genParamValue = new HTuple(KeysOf(key).Select(k => dict.Values.ContainsKey(k) ? 1 : 0).ToArray());
                    break;
                case "key_data_type":
                    genParamValue = new HTuple(KeysOf(key).Select(k => dict.Get(k) is HObject ? "object" : "tuple").ToArray());
                    break;
                default:
                    throw new HalconException("Wrong value of control parameter GenParamName: " + genParamName.S);
            }
        }

        public static void RemoveDictKey(HTuple dictHandle, HTuple key)
        {
            HDictData dict = Dict(dictHandle);
            foreach (var k in KeysOf(key))
                dict.Remove(k);
        }

        public static void CopyDict(HTuple dictHandle, HTuple genParamName, HTuple genParamValue, out HTuple copiedDictHandle)
        {
            // The generic parameters are ignored in this stub, so every copy is made the same way,
            // whereas HALCON's copy_dict reads its GenParamName and GenParamValue options.
            copiedDictHandle = new HTuple(new HHandle(Dict(dictHandle).Copy()));
        }

        public static void WriteDict(HTuple dictHandle, HTuple fileName, HTuple genParamName, HTuple genParamValue)
        {
            // The generic parameters are ignored in this stub, unlike HALCON's write_dict, which
            // accepts options through them.
            HSerial.WriteDictFile(Dict(dictHandle), fileName.S);
        }

        public static void ReadDict(HTuple fileName, HTuple genParamName, HTuple genParamValue, out HTuple dictHandle)
        {
            // The generic parameters are ignored in this stub, unlike HALCON's read_dict, which
            // accepts options through them.
            dictHandle = new HTuple(new HHandle(HSerial.ReadDictFile(fileName.S)));
        }
    }
}
