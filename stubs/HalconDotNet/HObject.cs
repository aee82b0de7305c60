// Stand-in for MVTec HALCON's iconic objects (HalconDotNet): an HObject is a tuple of images,
// regions and XLD contours kept as plain managed data, written from the calls that
// Brarilia.Halcon makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace HalconDotNet
{
    /// <summary>One element of an iconic object.</summary>
    internal abstract class HIconic
    {
        public abstract string ClassName { get; }
        public abstract HIconic Copy();
    }

    /// <summary>A region as a set of pixels (row, column).</summary>
    internal class HRegionData : HIconic
    {
        public readonly HashSet<long> Pixels;

        public HRegionData() { Pixels = new HashSet<long>(); }
        public HRegionData(IEnumerable<long> pixels) { Pixels = new HashSet<long>(pixels); }

        public override string ClassName => "region";
        public override HIconic Copy() => new HRegionData(Pixels);

        public static long Key(int row, int col) => ((long)row << 32) | (uint)col;
        public static int Row(long key) => (int)(key >> 32);
        public static int Col(long key) => (int)(key & 0xffffffff);

        public void Add(int row, int col) => Pixels.Add(Key(row, col));
        public bool Contains(int row, int col) => Pixels.Contains(Key(row, col));

        /// <summary>The pixels sorted by row, then column.</summary>
        public IEnumerable<long> Sorted => Pixels.OrderBy(k => k);

        public static HRegionData Rectangle(int row1, int col1, int row2, int col2)
        {
            var region = new HRegionData();
            for (int r = row1; r <= row2; r++)
                for (int c = col1; c <= col2; c++)
                    region.Add(r, c);
            return region;
        }
    }

    /// <summary>An XLD contour as a list of sub-pixel points.</summary>
    internal class HXldData : HIconic
    {
        public double[] Rows;
        public double[] Cols;

        public HXldData(double[] rows, double[] cols) { Rows = rows; Cols = cols; }
        public override string ClassName => "xld_cont";
        public override HIconic Copy() => new HXldData((double[])Rows.Clone(), (double[])Cols.Clone());
    }

    /// <summary>An image: one buffer a channel, all of one pixel type, and a domain (null: the whole image).</summary>
    internal class HImageData : HIconic
    {
        public string PixelType;
        public int Width;
        public int Height;
        public Array[] Channels;
        public HRegionData Domain;
        GCHandle[] m_pins;

        public HImageData(string type, int width, int height, int channels)
        {
            if (width <= 0 || height <= 0)
                throw new HalconException("Wrong image size: " + width + " x " + height);
            PixelType = type;
            Width = width;
            Height = height;
            Channels = new Array[channels];
            for (int i = 0; i < channels; i++)
                Channels[i] = NewBuffer(type, width * height);
        }

        ~HImageData()
        {
            if (m_pins != null)
                foreach (var pin in m_pins)
                    if (pin.IsAllocated)
                        pin.Free();
        }

        public static Array NewBuffer(string type, int size)
        {
            switch (type)
            {
                case "byte": return new byte[size];
                case "uint2": return new ushort[size];
                case "int2": return new short[size];
                case "int4": return new int[size];
                case "real": return new float[size];
            }
            throw new HalconException("Pixel type not supported: " + type);
        }

        public override string ClassName => "image";

        public override HIconic Copy()
        {
            var copy = (HImageData)MemberwiseClone();
            copy.m_pins = null;
            copy.Channels = Channels.Select(c => (Array)c.Clone()).ToArray();
            copy.Domain = (HRegionData)Domain?.Copy();
            return copy;
        }

        public double Get(int channel, int index)
        {
            switch (Channels[channel])
            {
                case byte[] b: return b[index];
                case ushort[] u: return u[index];
                case short[] s: return s[index];
                case int[] i: return i[index];
                case float[] f: return f[index];
            }
            throw new HalconException("Pixel type not supported");
        }

        /// <summary>Stores a value, clipped to the pixel type's range as HALCON does.</summary>
        public void Set(int channel, int index, double value)
        {
            switch (Channels[channel])
            {
                case byte[] b: b[index] = (byte)Math.Max(0, Math.Min(255, Math.Round(value))); return;
                case ushort[] u: u[index] = (ushort)Math.Max(0, Math.Min(65535, Math.Round(value))); return;
                case short[] s: s[index] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value))); return;
                case int[] i: i[index] = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(value))); return;
                case float[] f: f[index] = (float)value; return;
            }
        }

        public bool InDomain(int row, int col) =>
            row >= 0 && col >= 0 && row < Height && col < Width && (Domain == null || Domain.Contains(row, col));

        /// <summary>The domain's pixels in row order.</summary>
        public IEnumerable<long> DomainPixels =>
            Domain != null ? Domain.Sorted.Where(k => InDomain(HRegionData.Row(k), HRegionData.Col(k)))
                : Enumerable.Range(0, Width * Height).Select(i => HRegionData.Key(i / Width, i % Width));

        /// <summary>Pins a channel's buffer and gives its address, which stays valid while the image lives.</summary>
        public IntPtr Pointer(int channel)
        {
            if (m_pins == null)
                m_pins = new GCHandle[Channels.Length];
            if (!m_pins[channel].IsAllocated)
                m_pins[channel] = GCHandle.Alloc(Channels[channel], GCHandleType.Pinned);
            return m_pins[channel].AddrOfPinnedObject();
        }

        public static int BytesPerPixel(string type)
        {
            switch (type)
            {
                case "byte": return 1;
                case "uint2": case "int2": return 2;
                case "int4": case "real": return 4;
            }
            throw new HalconException("Pixel type not supported: " + type);
        }

        /// <summary>Copies width * height pixels from unmanaged memory into a channel.</summary>
        public void CopyFrom(int channel, IntPtr source)
        {
            int n = Width * Height;
            switch (Channels[channel])
            {
                case byte[] b: Marshal.Copy(source, b, 0, n); break;
                case short[] s: Marshal.Copy(source, s, 0, n); break;
                case int[] i: Marshal.Copy(source, i, 0, n); break;
                case float[] f: Marshal.Copy(source, f, 0, n); break;
                case ushort[] u:
                    var tmp = new short[n];
                    Marshal.Copy(source, tmp, 0, n);
                    Buffer.BlockCopy(tmp, 0, u, 0, n * 2);
                    break;
            }
        }
    }

    /// <summary>An iconic object: a tuple of images, regions or contours.</summary>
    [Serializable]
    public class HObject : ISerializable, IDisposable
    {
        internal List<HIconic> Elements;

        /// <summary>An uninitialized object, as HALCON gives before an operator fills it.</summary>
        public HObject() { }

        public HObject(HObject obj)
        {
            Elements = obj?.Elements;
        }

        internal HObject(IEnumerable<HIconic> elements) { Elements = elements.ToList(); }

        protected HObject(SerializationInfo info, StreamingContext context)
        {
            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(info.GetString("object")))))
                Elements = HSerial.ReadObject(reader).Elements;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
                HSerial.WriteObject(writer, this);
            info.AddValue("object", Convert.ToBase64String(stream.ToArray()));
        }

        internal List<HIconic> Items =>
            Elements ?? throw new HalconException("Uninitialized iconic object");

        internal static HObject Of(IEnumerable<HIconic> elements) => new HObject(elements);

        internal IEnumerable<T> All<T>(string what) where T : HIconic =>
            Items.Select(e => e as T ?? throw new HalconException("Wrong type of object: " + what + " expected, got " + e.ClassName));

        public bool IsInitialized() => Elements != null;

        public int CountObj() => Items.Count;

        public HTuple GetObjClass() => new HTuple(Items.Select(e => e.ClassName).ToArray());

        public HObject SelectObj(HTuple index)
        {
            var selected = new List<HIconic>();
            for (int i = 0; i < index.Length; i++)
            {
                int k = index.IntAt(i);
                if (k < 1 || k > Items.Count)
                    throw new HalconException("Wrong index of object: " + k);
                selected.Add(Items[k - 1]);
            }
            return new HObject(selected);
        }

        public HObject ConcatObj(HObject other) => new HObject(Items.Concat(other.Items));

        public HObject Clone() => new HObject(Items.Select(e => e.Copy()));

        /// <summary>
        /// HALCON's HObject.Dispose frees the object held by the HALCON library; here it does
        /// nothing, and the elements stay usable after the call.
        /// </summary>
        public virtual void Dispose() { }
    }
}
