// Stand-in for MVTec HALCON's HTuple and its kin (HalconDotNet), written from the calls that
// Brarilia.Halcon makes. A tuple is a list of int, long, double, string and handle values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace HalconDotNet
{
    public enum HTupleType
    {
        EMPTY = 0,
        INTEGER = 1,
        DOUBLE = 2,
        STRING = 4,
        MIXED = 8,
        HANDLE = 16,
        LONG = 129
    }

    /// <summary>Error of an operator, as HALCON raises it.</summary>
    [Serializable]
    public class HalconException : Exception
    {
        public HalconException(string message) : base(message) { }
        protected HalconException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The tuple holds only the message in this stub, whereas HALCON's exception tuple starts
        /// with the error code.
        /// </summary>
        public void ToHTuple(out HTuple exception)
        {
            exception = new HTuple(Message);
        }
    }

    /// <summary>A handle: a reference to data kept by the stand-in (dictionary, model, ...).</summary>
    public class HHandle : IDisposable
    {
        internal object Target;

        public HHandle() { }
        public HHandle(HHandle handle) { Target = handle?.Target; }
        internal HHandle(object target) { Target = target; }

        internal T Get<T>(string what) where T : class
        {
            if (Target is T t)
                return t;
            throw new HalconException("Wrong type of handle: " + what + " expected");
        }

        /// <summary>
        /// Disposing does nothing in this stub, unlike HALCON, where disposing a handle frees the
        /// resource it refers to.
        /// </summary>
        public virtual void Dispose() { }

        public static implicit operator HTuple(HHandle handle) { return new HTuple(handle); }
    }

    [Serializable]
    public class HTuple : ISerializable, IDisposable
    {
        internal object[] Values;

        #region construction
        public HTuple() { Values = new object[0]; }
        internal HTuple(object[] values, bool _) { Values = values; }
        public HTuple(int value) { Values = new object[] { value }; }
        public HTuple(long value) { Values = new object[] { value }; }
        public HTuple(double value) { Values = new object[] { value }; }
        public HTuple(string value) { Values = new object[] { value }; }
        public HTuple(HHandle value) { Values = new object[] { value }; }
        public HTuple(params int[] values) { Values = values.Cast<object>().ToArray(); }
        public HTuple(params long[] values) { Values = values.Cast<object>().ToArray(); }
        public HTuple(params double[] values) { Values = values.Cast<object>().ToArray(); }
        public HTuple(params string[] values) { Values = values.Cast<object>().ToArray(); }
        public HTuple(HTuple tuple) { Values = tuple == null ? new object[0] : (object[])tuple.Values.Clone(); }
        public HTuple(params HTuple[] tuples) { Values = tuples.SelectMany(t => t.Values).ToArray(); }

        protected HTuple(SerializationInfo info, StreamingContext context)
        {
            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(info.GetString("tuple")))))
                Values = HSerial.ReadTuple(reader).Values;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
                HSerial.WriteTuple(writer, this);
            info.AddValue("tuple", Convert.ToBase64String(stream.ToArray()));
        }
        #endregion

        #region access
        public int Length => Values.Length;

        public HTupleType Type
        {
            get
            {
                if (Values.Length == 0)
                    return HTupleType.EMPTY;
                HTupleType first = TypeOf(Values[0]);
                return Values.All(v => TypeOf(v) == first) ? first : HTupleType.MIXED;
            }
        }

        static HTupleType TypeOf(object v)
        {
            switch (v)
            {
                case int _: return HTupleType.INTEGER;
                case long _: return HTupleType.LONG;
                case double _: return HTupleType.DOUBLE;
                case string _: return HTupleType.STRING;
                default: return HTupleType.HANDLE;
            }
        }

        public HTuple this[int index]
        {
            get
            {
                if (index < 0 || index >= Values.Length)
                    throw new HalconException("Index out of range: " + index);
                return new HTuple(new[] { Values[index] }, true);
            }
            set
            {
                if (index < 0)
                    throw new HalconException("Index out of range: " + index);
                if (index >= Values.Length)
                {
                    var grown = new object[index + 1];
                    Values.CopyTo(grown, 0);
                    for (int i = Values.Length; i < index; i++)
                        grown[i] = 0;
                    Values = grown;
                }
                Values[index] = value.Values[0];
            }
        }

        public HTuple this[HTuple indices]
        {
            get { return TupleSelect(indices); }
            set { for (int i = 0; i < indices.Length; i++) this[indices.IntAt(i)] = value.Length == 1 ? value : value[i]; }
        }

        internal object First
        {
            get
            {
                if (Values.Length == 0)
                    throw new HalconException("Empty tuple where a value is expected");
                return Values[0];
            }
        }

        internal static double ToDouble(object v)
        {
            switch (v)
            {
                case int i: return i;
                case long l: return l;
                case double d: return d;
            }
            throw new HalconException("Number expected, got " + Describe(v));
        }

        internal static long ToLong(object v)
        {
            switch (v)
            {
                case int i: return i;
                case long l: return l;
                case double d: return (long)d;
            }
            throw new HalconException("Integer expected, got " + Describe(v));
        }

        static string Describe(object v) => v is string s ? "'" + s + "'" : v?.ToString() ?? "nothing";

        internal double DoubleAt(int i) => ToDouble(Values[i]);
        internal int IntAt(int i) => (int)ToLong(Values[i]);
        internal string StringAt(int i) => Values[i] is string s ? s : throw new HalconException("String expected, got " + Describe(Values[i]));
        internal bool IsNumber(int i) => Values[i] is int || Values[i] is long || Values[i] is double;

        public double D { get => ToDouble(First); set => Values = new object[] { value }; }
        public int I { get => (int)ToLong(First); set => Values = new object[] { value }; }
        public long L { get => ToLong(First); set => Values = new object[] { value }; }
        public string S
        {
            get => First is string s ? s : throw new HalconException("String expected, got " + Describe(First));
            set => Values = new object[] { value };
        }
        public HHandle H => First as HHandle ?? throw new HalconException("Handle expected, got " + Describe(First));

        public double[] DArr { get => ToDArr(); set => Values = value.Cast<object>().ToArray(); }
        public int[] IArr { get => ToIArr(); set => Values = value.Cast<object>().ToArray(); }
        public long[] LArr { get => ToLArr(); set => Values = value.Cast<object>().ToArray(); }
        public string[] SArr { get => ToSArr(); set => Values = value.Cast<object>().ToArray(); }

        public double[] ToDArr() => Values.Select(ToDouble).ToArray();
        public int[] ToIArr() => Values.Select(v => (int)ToLong(v)).ToArray();
        public long[] ToLArr() => Values.Select(ToLong).ToArray();
        public string[] ToSArr() => Values.Select((v, i) => StringAt(i)).ToArray();

        public void Dispose() { }

        public override string ToString()
        {
            var parts = Values.Select(v => v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : v is string s ? "'" + s + "'" : Convert.ToString(v, CultureInfo.InvariantCulture));
            return Values.Length == 1 ? parts.First() : "[" + string.Join(",", parts) + "]";
        }

        public override bool Equals(object obj) => obj is HTuple t && ValuesEqual(this, t);
        public override int GetHashCode() => Values.Length == 0 ? 0 : Values[0].GetHashCode();

        static bool ValuesEqual(HTuple a, HTuple b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!ElementEqual(a.Values[i], b.Values[i]))
                    return false;
            return true;
        }

        static bool ElementEqual(object a, object b)
        {
            if (a is string || b is string || a is HHandle || b is HHandle)
                return Equals(a, b);
            return ToDouble(a) == ToDouble(b);
        }
        #endregion

        #region conversions and operators
        public static implicit operator HTuple(int value) => new HTuple(value);
        public static implicit operator HTuple(double value) => new HTuple(value);
        public static implicit operator HTuple(string value) => new HTuple(value);
        public static implicit operator string(HTuple t) => t?.S;
        public static explicit operator int(HTuple t) => t.I;

        public static bool operator true(HTuple t) => t.Length > 0 && ToDouble(t.First) != 0;
        public static bool operator false(HTuple t) => !(t.Length > 0 && ToDouble(t.First) != 0);

        public static bool operator ==(HTuple a, HTuple b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return ValuesEqual(a, b);
        }
        public static bool operator !=(HTuple a, HTuple b) => !(a == b);
        public static bool operator <=(HTuple a, HTuple b) => Compare(a, b) <= 0;
        public static bool operator >=(HTuple a, HTuple b) => Compare(a, b) >= 0;

        static int Compare(HTuple a, HTuple b)
        {
            object x = a.First, y = b.First;
            if (x is string || y is string)
                return string.CompareOrdinal(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
            return ToDouble(x).CompareTo(ToDouble(y));
        }

        public static HTuple operator +(HTuple a, HTuple b) => a.TupleAdd(b);
        public static HTuple operator -(HTuple a, HTuple b) => a.TupleSub(b);
        public static HTuple operator *(HTuple a, HTuple b) => a.TupleMult(b);
        public static HTuple operator /(HTuple a, HTuple b) => a.TupleDiv(b);
        public static HTuple operator -(HTuple a) => a.TupleNeg();
        #endregion

        #region element-wise helpers
        /// <summary>Applies a binary operation element by element; a single value pairs with each.</summary>
        static HTuple Elementwise(HTuple a, HTuple b, Func<object, object, object> op)
        {
            if (a.Length == 0 || b.Length == 0)
                return new HTuple();
            if (a.Length != b.Length && a.Length != 1 && b.Length != 1)
                throw new HalconException("Tuples of different length: " + a.Length + " and " + b.Length);
            int n = Math.Max(a.Length, b.Length);
            var result = new object[n];
            for (int i = 0; i < n; i++)
                result[i] = op(a.Values[a.Length == 1 ? 0 : i], b.Values[b.Length == 1 ? 0 : i]);
            return new HTuple(result, true);
        }

        HTuple Map(Func<object, object> op) => new HTuple(Values.Select(op).ToArray(), true);
        HTuple MapD(Func<double, double> op) => Map(v => op(ToDouble(v)));

        static bool Integral(object v) => v is int || v is long;

        static object Integer(long value, object a, object b)
        {
            if (a is int && b is int && value >= int.MinValue && value <= int.MaxValue)
                return (int)value;
            return value;
        }

        static object Arith(object a, object b, Func<long, long, long> l, Func<double, double, double> d)
        {
            if (Integral(a) && Integral(b))
                return Integer(l(ToLong(a), ToLong(b)), a, b);
            return d(ToDouble(a), ToDouble(b));
        }

        static HTuple Bool(bool value) => new HTuple(value ? 1 : 0);
        #endregion

        #region Tuple operators
        public HTuple TupleAdd(HTuple b) => Elementwise(this, b, (x, y) =>
            x is string || y is string ? (object)(Str(x) + Str(y)) : Arith(x, y, (p, q) => p + q, (p, q) => p + q));
        public HTuple TupleSub(HTuple b) => Elementwise(this, b, (x, y) => Arith(x, y, (p, q) => p - q, (p, q) => p - q));
        public HTuple TupleMult(HTuple b) => Elementwise(this, b, (x, y) => Arith(x, y, (p, q) => p * q, (p, q) => p * q));
        public HTuple TupleDiv(HTuple b) => Elementwise(this, b, (x, y) =>
        {
            if (Integral(x) && Integral(y) && ToLong(y) == 0 || !Integral(x) && ToDouble(y) == 0 && Integral(y))
                throw new HalconException("Division by zero");
            return Arith(x, y, (p, q) => p / q, (p, q) => p / q);
        });
        public HTuple TupleFmod(HTuple b) => Elementwise(this, b, (x, y) => ToDouble(x) % ToDouble(y));
        public HTuple TupleNeg() => Map(v => Integral(v) ? Integer(-ToLong(v), v, v) : (object)(-ToDouble(v)));

        static string Str(object v) => v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);

        public HTuple TupleConcat(HTuple b) => new HTuple(Values.Concat(b.Values).ToArray(), true);
        public HTuple TupleLength() => new HTuple(Values.Length);

        public HTuple TupleSelect(HTuple indices)
        {
            var result = new object[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                int index = indices.IntAt(i);
                if (index < 0 || index >= Values.Length)
                    throw new HalconException("Index out of range: " + index);
                result[i] = Values[index];
            }
            return new HTuple(result, true);
        }

        public HTuple TupleSelectRange(HTuple leftindex, HTuple rightindex)
        {
            int l = leftindex.I, r = rightindex.I;
            if (l < 0 || r >= Values.Length || r < l - 1)
                throw new HalconException("Index range out of bounds: " + l + ".." + r);
            return new HTuple(Values.Skip(l).Take(r - l + 1).ToArray(), true);
        }

        public HTuple TupleEqual(HTuple b) => Bool(ValuesEqual(this, b));
        public HTuple TupleNotEqual(HTuple b) => Bool(!ValuesEqual(this, b));
        public HTuple TupleLess(HTuple b) => Bool(CompareTuples(this, b) < 0);
        public HTuple TupleGreater(HTuple b) => Bool(CompareTuples(this, b) > 0);

        /// <summary>Lexicographic comparison, as the tuple comparison operators use it.</summary>
        static int CompareTuples(HTuple a, HTuple b)
        {
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int c = Compare(a[i], b[i]);
                if (c != 0)
                    return c;
            }
            return a.Length.CompareTo(b.Length);
        }

        public HTuple TupleGreaterElem(HTuple b) => Elementwise(this, b, (x, y) => Compare(new HTuple(new[] { x }, true), new HTuple(new[] { y }, true)) > 0 ? 1 : 0);

        public HTuple TupleAnd(HTuple b) => Elementwise(this, b, (x, y) => ToLong(x) != 0 && ToLong(y) != 0 ? 1 : 0);
        public HTuple TupleOr(HTuple b) => Elementwise(this, b, (x, y) => ToLong(x) != 0 || ToLong(y) != 0 ? 1 : 0);
        public HTuple TupleNot() => Map(v => ToLong(v) == 0 ? 1 : 0);

        public HTuple TupleFabs() => MapD(Math.Abs);
        public HTuple TupleSqrt() => MapD(Math.Sqrt);
        public HTuple TupleSin() => MapD(Math.Sin);
        public HTuple TupleCos() => MapD(Math.Cos);
        public HTuple TupleAcos() => MapD(Math.Acos);
        public HTuple TupleRad() => MapD(v => v * Math.PI / 180.0);
        public HTuple TupleDeg() => MapD(v => v * 180.0 / Math.PI);
        public HTuple TupleReal() => MapD(v => v);
        public HTuple TupleInt() => Map(v => Integer((long)ToDouble(v), 0, 0));

        public HTuple TupleMin()
        {
            if (Values.Length == 0) throw new HalconException("Empty tuple");
            return this[Enumerable.Range(0, Length).OrderBy(DoubleAt).First()];
        }

        public HTuple TupleMax()
        {
            if (Values.Length == 0) throw new HalconException("Empty tuple");
            return this[Enumerable.Range(0, Length).OrderByDescending(DoubleAt).First()];
        }

        public HTuple TupleSum()
        {
            if (Values.Length == 0) return new HTuple(0);
            HTuple sum = this[0];
            for (int i = 1; i < Length; i++) sum = sum + this[i];
            return sum;
        }

        public HTuple TupleSort()
        {
            if (Values.All(v => v is string))
                return new HTuple(Values.OrderBy(v => (string)v, StringComparer.Ordinal).ToArray(), true);
            return new HTuple(Values.OrderBy(ToDouble).ToArray(), true);
        }

        public HTuple TupleFind(HTuple toFind)
        {
            var found = new List<int>();
            if (toFind.Length > 0)
                for (int i = 0; i + toFind.Length <= Length; i++)
                    if (Enumerable.Range(0, toFind.Length).All(k => ElementEqual(Values[i + k], toFind.Values[k])))
                        found.Add(i);
            return found.Count == 0 ? new HTuple(-1) : new HTuple(found.ToArray());
        }

        public HTuple TupleString(HTuple format)
        {
            string f = format.S;
            return Map(v => FormatValue(v, f));
        }

        /// <summary>Formats a value as HALCON's tuple_string does for integer ("2d") and string formats.</summary>
        static string FormatValue(object v, string f)
        {
            char kind = f.Length > 0 ? f[f.Length - 1] : 's';
            string spec = f.Length > 0 ? f.Substring(0, f.Length - 1) : "";
            int width = 0, precision = -1;
            string[] parts = spec.TrimStart('-', '+', '#', ' ').Split('.');
            if (parts[0].Length > 0) int.TryParse(parts[0].TrimStart('0'), out width);
            if (parts.Length > 1) int.TryParse(parts[1], out precision);
            string text;
            switch (kind)
            {
                case 'd': case 'i': text = ToLong(v).ToString(CultureInfo.InvariantCulture); break;
                // Any kind other than d and i, including f, e, g and x, is written here as plain
                // text cut to the precision. For example, '.2f' of 3.14159 gives "3." because
                // "3.14159" is cut to two characters, where HALCON's tuple_string gives "3.14".
                default: text = Str(v); if (precision >= 0 && text.Length > precision) text = text.Substring(0, precision); break;
            }
            return spec.StartsWith("-") ? text.PadRight(width) : text.PadLeft(width);
        }

        public HTuple TupleIsString() => Bool(Values.Length > 0 && Values.All(v => v is string));
        public HTuple TupleIsInt() => Bool(Values.Length > 0 && Values.All(Integral));
        public HTuple TupleIsReal() => Bool(Values.Length > 0 && Values.All(v => v is double));

        public static HTuple TupleGenConst(HTuple length, HTuple value) => new HTuple(Enumerable.Repeat(value.First, length.I).ToArray(), true);

        /// <summary>Loop test of exported for-loops: whether this value has not passed the end, in the step's direction.</summary>
        public bool Continue(HTuple finalValue, HTuple increment) => increment.D >= 0 ? D <= finalValue.D : D >= finalValue.D;

        public static HTuple TupleGenSequence(HTuple start, HTuple end, HTuple step)
        {
            var result = new List<object>();
            bool integral = Integral(start.First) && Integral(end.First) && Integral(step.First);
            double s = start.D, e = end.D, d = step.D;
            if (d == 0) throw new HalconException("Step of 0");
            for (int i = 0; d > 0 ? s + i * d <= e : s + i * d >= e; i++)
                result.Add(integral ? (object)(int)(s + i * d) : s + i * d);
            return new HTuple(result.ToArray(), true);
        }

        public HTuple TupleRegexpTest(HTuple expression)
        {
            // Only the first element is used as the pattern, and it runs as a .NET regular
            // expression. HALCON's tuple_regexp_test also accepts options such as ignore_case
            // after the pattern.
            var regex = new System.Text.RegularExpressions.Regex(expression.S);
            return new HTuple(Values.Count(v => v is string s && regex.IsMatch(s)));
        }
        #endregion
    }

    /// <summary>A vector of tuples, as exported HDevelop code uses it.</summary>
    public class HTupleVector : IDisposable
    {
        readonly List<HTupleVector> m_items = new List<HTupleVector>();
        HTuple m_tuple;

        public HTupleVector(int dimension) { m_tuple = dimension == 0 ? new HTuple() : null; }
        public HTupleVector(HTuple tuple) { m_tuple = new HTuple(tuple); }

        public HTuple T
        {
            get => m_tuple ?? throw new HalconException("Vector of dimension > 0 holds no tuple");
            set => m_tuple = value;
        }

        public HTupleVector this[int index]
        {
            get
            {
                if (index < 0 || index >= m_items.Count)
                    throw new HalconException("Vector index out of range: " + index);
                return m_items[index];
            }
            set
            {
                while (m_items.Count <= index)
                    m_items.Add(new HTupleVector(0));
                m_items[index] = value;
            }
        }

        public void Dispose() { }
    }

    /// <summary>Scope helper of exported HDevelop code; the stand-in has nothing to free.</summary>
    public class HDevDisposeHelper : IDisposable
    {
        /// <summary>
        /// Add only hands the value back and Dispose frees nothing, unlike HALCON's helper, which
        /// disposes the objects added to it when the scope ends.
        /// </summary>
        public T Add<T>(T value) { return value; }
        public void Dispose() { }
    }
}
