/*
 * Stores a named value, usually an HObject or HTuple, as a ToolTerminal and converts between
 * HTuple and plain .NET values. HTuple2Object and Object2HTuple map integer, long, double and
 * string data in both directions, using a scalar for one element and an array otherwise.
 * ToDetectionInfo extends the base conversion. When the base gives nothing for an HTuple value,
 * numeric and string tuples become a value entry. A handle whose name starts with the defect
 * prefix is read as a dictionary into a flaw record.
 */
using HalconDotNet;
using Brarilia.Common;
using System;


namespace Brarilia.Halcon
{
    /// <summary>
    /// HALCON对象存储提供类
    /// </summary>
    public class HcToolTerminal : ToolTerminal
    {
        /// <summary>
        /// Names that begin with this prefix mark handle outputs that ToDetectionInfo reads as flaw
        /// dictionaries.
        /// </summary>
        public const string Defect_Prefix = "defect";

        public HcToolTerminal()
        { }

        public HcToolTerminal(string name, object value, Type valueType)
            : base(name, value, valueType)
        {
            this.Name = name;
            this.ValueType = valueType;
            this.Value = value;
        }

        /// <summary>
        /// ValueType is taken from the runtime type of value, so value must not be null here.
        /// </summary>
        public HcToolTerminal(string name, object value)
            : this(name, value, value.GetType())
        { }

        /// <summary>
        /// Declares a terminal with a type but no value.
        /// </summary>
        public HcToolTerminal(string name, Type valueType)
            : base(name, valueType)
        {
            this.Name = name;
            this.ValueType = valueType;
        }

        /// <summary>
        /// 将HTuple对象转化为object
        /// </summary>
        /// <param name="tuple"></param>
        /// <returns></returns>
        public static object HTuple2Object(HTuple tuple)
        {
            object value = null;
            // Tuple types outside the four cases, such as mixed or handle tuples, return null.
            switch (tuple.Type)
            {
                case HTupleType.DOUBLE:
                    // A one-element tuple gives a scalar and a longer one gives an array. For
                    // example, a tuple holding 3.5 gives double 3.5, while one holding 1.0 and 2.0
                    // gives double[].
                    if (tuple.Length == 1)
                    {
                        value = tuple.D;
                    }
                    else
                    {
                        value = tuple.DArr;
                    }
                    break;
                case HTupleType.INTEGER:
                    if (tuple.Length == 1)
                    {
                        value = tuple.I;
                    }
                    else
                    {
                        value = tuple.IArr;
                    }
                    break;
                case HTupleType.LONG:
                    if (tuple.Length == 1)
                    {
                        value = tuple.L;
                    }
                    else
                    {
                        value = tuple.LArr;
                    }
                    break;
                case HTupleType.STRING:
                    if (tuple.Length == 1)
                    {
                        value = tuple.S;
                    }
                    else
                    {
                        value = tuple.SArr;
                    }
                    break;
            }
            return value;
        }

        /// <summary>
        /// 将各中类型的值转换为HTple类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static HTuple Object2HTuple(object obj)
        {
            HTuple tuple = null;
            if (obj != null)
            {
                Type type = obj.GetType();
                // The exact runtime type is compared, so other types such as float or List<int>,
                // and null, all give a null tuple.
                if (type == typeof(double))
                {
                    tuple = new HTuple((double)obj);
                }
                else if (type == typeof(double[]))
                {
                    tuple = new HTuple((double[])obj);
                }
                else if (type == typeof(int))
                {
                    tuple = new HTuple((int)obj);
                }
                else if (type == typeof(int[]))
                {
                    tuple = new HTuple((int[])obj);
                }
                else if (type == typeof(long))
                {
                    tuple = new HTuple((long)obj);
                }
                else if (type == typeof(long[]))
                {
                    tuple = new HTuple((long[])obj);
                }
                else if (type == typeof(string))
                {
                    tuple = new HTuple((string)obj);
                }
                else if (type == typeof(string[]))
                {
                    tuple = new HTuple((string[])obj);
                }
            }
            return tuple;
        }

        public override DetectionInfomation ToDetectionInfo()
        {
            DetectionInfomation info = base.ToDetectionInfo();
            // The HTuple handling runs only when the base conversion returned null, ValueType is
            // exactly HTuple and a value is present.
            if (info == null && ValueType == typeof(HTuple) && Value != null)
            {
                HTuple tuple = Value as HTuple;
                HTupleType type = tuple.Type;
                switch (type)
                {
                    case HTupleType.INTEGER:
                    case HTupleType.LONG:
                    case HTupleType.DOUBLE:
                    case HTupleType.STRING:
                        {
                            // Values pass through HTuple2Object, so a one-element tuple yields a
                            // scalar and a longer one an array.
                            info = new DetectionValueInfomation(this.Name, HTuple2Object(tuple));
                        }
                        break;
                    case HTupleType.HANDLE:
                        // IndexOf == 0 means the name begins with the prefix, compared
                        // case-sensitively. Handles with other names leave info null.
                        if (this.Name.IndexOf(Defect_Prefix) == 0 )  //瑕疵检测信息
                        {
                            // The handle is wrapped as a dictionary, and each control entry
                            // becomes a named value in the flaw record.
                            HDictionary hDict = new HDictionary(tuple);
                            FlawInformation fInfo = new FlawInformation();
                            fInfo.Values = new DetectionValueInfomationCollection();
                            foreach (var tp in hDict.Tuples())
                            {
                                type = tp.Value.Type;
                                switch (type)
                                { 
                                    case HTupleType.DOUBLE:
                                        fInfo.Values.Add(new DetectionValueInfomation(tp.Key,tp.Value.D));
                                        break;
                                    case HTupleType.INTEGER:
                                        fInfo.Values.Add(new DetectionValueInfomation(tp.Key, tp.Value.I));
                                        break;
                                    case HTupleType.LONG:
                                        // Long values are stored as double.
                                        fInfo.Values.Add(new DetectionValueInfomation(tp.Key, (double)tp.Value.L));
                                        break;
                                    case HTupleType.STRING:
                                        fInfo.Values.Add(new DetectionValueInfomation(tp.Key, tp.Value.S));
                                        break;
                                }
                            }
                            // Each iconic entry overwrites Tag, so with several object entries
                            // only the last one enumerated remains.
                            foreach (var o in hDict.Objects())
                            {
                                fInfo.Tag = o.Value;
                            }
                            // A flaw record is returned even when the dictionary has no entries.
                            info = fInfo;
                        }
                        break;
                }
            }
            return info;
        }
    }
}
