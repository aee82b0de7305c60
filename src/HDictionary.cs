/*
 * Wraps a HALCON dictionary handle as a typed key store. Tuples and iconic objects are written and
 * read by key, and nested dictionaries are stored as handles under a key. Whole dictionaries
 * convert to and from Dictionary<string, HDictionaryValue> for JSON, or are saved in HALCON's own
 * file format. Every instance member works on the single handle in m_hDict, so two wrappers built
 * from one handle see each other's changes. Single-key reads turn HALCON errors into null, while
 * writes let them propagate. The static helpers read key lists and per-key data types, which the
 * tuple/object split and the conversions rely on.
 */
using HalconDotNet;
using Brarilia.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 字典处理类，HALCON的字典使用真心难用，实在无法理解，非要搞那么复杂干嘛
    /// </summary>
    public class HDictionary : ICloneable,IFileLoadAndSaveBase
    {
        /// <summary>
        /// The dictionary handle all members act on; it is replaced wholesale by the DictHandle
        /// setter and by LoadFromFile.
        /// </summary>
        private HTuple m_hDict;

        /// <summary>
        /// Virtual so a derived class can attach its own attributes; setting it only re-points this
        /// wrapper, and nothing is done with the previous handle.
        /// </summary>
        public virtual HTuple DictHandle
        {
            get { return m_hDict; }
            set { m_hDict = value; }
        }

        /// <summary>
        /// 通过已有的字典句柄初始化
        /// </summary>
        public HDictionary(HTuple dict)
        {
            // Stores the given handle as is, so the caller and this wrapper share one dictionary;
            // no check is made that the tuple really is a dictionary handle.
            m_hDict = dict;
        }

        /// <summary>
        /// 空字典
        /// </summary>
        public HDictionary()
        {
            // Each parameterless construction creates a fresh empty HALCON dictionary.
            HOperatorSet.CreateDict(out m_hDict);
        }

        /// <summary>
        /// 清除字典中所有的参数
        /// </summary>
        public void Clear()
        {
            // Removes every key listed by Keys(), tuple and object valued alike, in one call; the
            // handle itself stays the same.
            HOperatorSet.RemoveDictKey(m_hDict, new HTuple(Keys()));
        }

        public void RemoveKey(string key)
        {
            HOperatorSet.RemoveDictKey(m_hDict, key);
        }

        /// <summary>
        /// 设置数值到字典
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Set(string key, HTuple value)
        {
            // Tuple values go through SetDictTuple; a nested dictionary is stored this way too, as
            // its handle tuple.
            HOperatorSet.SetDictTuple(m_hDict, key, value);
        }

        /// <summary>
        /// 获取字典
        /// </summary>
        /// <param name="keyDict"></param>
        /// <returns></returns>
        public HDictionary GetDict(string keyDict)
        {
            // GetTuple returns null for a missing key, which becomes a null result here; a present
            // key is wrapped as a dictionary without checking its type.
            HTuple hdict = GetTuple(keyDict);
            if (hdict == null)
                return null;
            return new HDictionary(hdict);
        }

        /// <summary>
        /// 设置参数，如果不存在字典自动生成新的缓存字典
        /// </summary>
        /// <param name="keyDict">设定缓存字典的key，若要在缓存字典下一层写入参数设置为“keyDict.key”如parameter.region</param>
        /// <param name="key">要写入的键</param>
        /// <param name="value">要写入的值</param>
        public void Set(string keyDict, string key, HTuple value)
        {
            // keyDict is looked up directly as one key of this dictionary.
            HTuple dict = GetTuple(keyDict);
            HDictionary buffDict;
            if (dict == null)
            {
                buffDict = new HDictionary();
                // The new sub-dictionary's handle is stored before the value is written; since it
                // is a handle, the write below still lands in the stored sub-dictionary.
                Set(keyDict, buffDict.DictHandle);
            }
            else
                buffDict = new HDictionary(dict);
            buffDict.Set(key, value);
        }

        /// <summary>
        /// 设置参数，如果不存在字典自动生成新的缓存字典
        /// </summary>
        /// <param name="keyDict">设定缓存字典的key，若要在缓存字典下一层写入参数设置为“keyDict.key”如parameter.region</param>
        /// <param name="key">要写入的键</param>
        /// <param name="value">要写入的值</param>
        public void Set(string keyDict, string key, HObject value)
        {
            // Follows the same create-or-reuse path as the HTuple overload above, only the final
            // write stores an iconic object.
            HTuple dict = GetTuple(keyDict);
            HDictionary buffDict;
            if (dict == null)
            {
                buffDict = new HDictionary();
                Set(keyDict, buffDict.DictHandle);
            }
            else
            {
                buffDict = new HDictionary(dict);
            }
            buffDict.Set(key, value);
        }

        /// <summary>
        /// 设置图像对象到字典
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Set(string key, HObject value)
        {
            // Iconic values go through SetDictObject, so GetObject and Objects() see them while
            // GetTuple and Tuples() do not.
            HOperatorSet.SetDictObject(value, m_hDict, key);
        }

        /// <summary>
        /// 按键值列表获取数值，list的最后要写具体元素名称
        /// </summary>
        /// <param name="keys">键值列表  如parameter.region</param>
        /// <returns>值，不存在返回NULL</returns>
        public HTuple GetTuple(string[] keys, bool ifInexistenceReturnNull = false)
        {
            // Walks one level per key: every key but the last must name a nested dictionary, and
            // the last key is read as a tuple. Example: {"parameter","region"} calls
            // GetDict("parameter") and then GetTuple("region") on the result.
            HDictionary dict = this;
            for (int i = 0; i < keys.Length; i++)
            {
                if (i == keys.Length - 1)
                    return dict.GetTuple(keys[i]);
                dict = dict.GetDict(keys[i]);
                if (dict == null)
                {
                    // With the flag false a missing intermediate dictionary throws
                    // ArgumentNullException; a missing final key returns null either way.
                    if (ifInexistenceReturnNull)
                        return null;
                    throw new ArgumentNullException("未找到名称为" + keys[i] + "的字典");
                }
            }
            // Reached only for an empty key array, which yields null.
            return null;
        }
        /// <summary>
        /// 获取数值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public HTuple GetTuple(string key)
        {
            HTuple value;
            try
            {
                // GetDictTuple throws for a missing key or a key holding an iconic object; both
                // cases return null.
                HOperatorSet.GetDictTuple(m_hDict, key, out value);
            }
            catch
            {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// 获取字典中的子字典的数值
        /// </summary>
        /// <param name="keyDict">子字典名称</param>
        /// <param name="key">子字典键</param>
        /// <returns>子字典的数值</returns>
        public HTuple GetDictTuple(string keyDict, string key)
        {
            // Null when either the sub-dictionary or the key inside it is missing.
            HDictionary subdict = GetDict(keyDict);
            if (subdict != null)
                return subdict.GetTuple(key);
            return null;
        }

        /// <summary>
        /// 获取数值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public HTuple GetTuple(string key, double defaultValue)
        {
            HTuple value = GetTuple(key);
            // This overload also replaces an empty tuple by the default, so a key stored as an
            // empty HTuple returns HTuple(defaultValue); the int and string overloads below
            // replace only a missing key.
            if (value == null || value.Type == HTupleType.EMPTY || value.Length == 0)
                value = new HTuple(defaultValue);
            return value;
        }

        public HTuple GetTuple(string key, int defaultValue)
        {
            HTuple value = GetTuple(key);
            // Only a missing key falls back to the default; an empty stored tuple is returned
            // unchanged.
            if (value == null)
                value = new HTuple(defaultValue);
            return value;
        }

        public HTuple GetTuple(string key, string defaultValue)
        {
            HTuple value = GetTuple(key);
            if (value == null)
                value = new HTuple(defaultValue);
            return value;
        }

        /// <summary>
        /// 获取图像对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public HObject GetObject(string key)
        {
            HObject value;
            try
            {
                // GetDictObject throws for a missing key or a tuple-valued key; both are mapped to
                // null.
                HOperatorSet.GetDictObject(out value, m_hDict, key);
            }
            catch
            {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// 获取字典中的子字典的数值
        /// </summary>
        /// <param name="keyDict">子字典名称</param>
        /// <param name="key">子字典键</param>
        /// <returns>子字典的数值</returns>
        public HObject GetDictObject(string keyDict, string key)
        {
            HDictionary subdict = GetDict(keyDict);
            if (subdict != null)
                return subdict.GetObject(key);
            return null;
        }

        /// <summary>
        /// 是否包含某个键值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Contains(string key)
        {
            // Delegates to the static Contains, which returns false instead of throwing on HALCON
            // errors.
            return Contains(m_hDict, key);
        }

        /// <summary>
        /// 字典中字典成员的数量
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            // Counts all keys, tuple and object valued.
            return Keys().Length;
        }

        /// <summary>
        /// 获取字典中子字典的所有键值名
        /// </summary>
        /// <returns></returns>
        public string[] Keys()
        {
            return Keys(m_hDict);
        }

        /// <summary>
        /// 获取所有数值
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<string, HTuple>[] Tuples()
        {
            // Only tuple-valued entries, nested dictionary handles included.
            return GetDictTuples(m_hDict);
        }

        /// <summary>
        /// 获取所有图像对象
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<string, HObject>[] Objects()
        {
            // Only iconic entries; tuple-valued keys are skipped.
            return GetDictObjects(m_hDict);
        }

        /// <summary>
        /// 转换为检测数据的集合
        /// </summary>
        /// <returns></returns>
        public DetectionValueInfomationCollection ToDetectionValues()
        {
            DetectionValueInfomationCollection collection = new DetectionValueInfomationCollection();
            // Tuple entries are added first and object entries after them, so the collection order
            // follows Tuples() then Objects().
            foreach (var tuple in Tuples())
            {
                collection.Add(new DetectionValueInfomation(tuple.Key, tuple.Value));
            }
            foreach (var obj in Objects())
            {
                collection.Add(new DetectionValueInfomation(obj.Key, obj.Value));
            }
            return collection;
        }

        /// <summary>
        /// 转换为ToolTerminal
        /// </summary>
        /// <returns></returns>
        public ToolTerminalCollection ToToolTerminal()
        {
            ToolTerminalCollection collection = new ToolTerminalCollection();
            // Same order as ToDetectionValues: tuple-valued keys first, then iconic ones.
            foreach (var tuple in Tuples())
            {
                collection.Add(new HcToolTerminal(tuple.Key, tuple.Value));
            }
            foreach (var obj in Objects())
            {
                collection.Add(new HcToolTerminal(obj.Key, obj.Value));
            }
            return collection;
        }

        public object Clone()
        {
            HTuple hTuple;
            // Returns a new wrapper around the new handle produced by CopyDict, so later key
            // changes on either dictionary do not show in the other.
            HOperatorSet.CopyDict(m_hDict, "raise_error_if_content_not_serializable", "false", out hTuple);
            return new HDictionary(hTuple);
        }

        public virtual void LoadFromFile(string filepath)
        {
            HTuple hv_DictionaryHandle;
            // Replaces the handle with the dictionary just read; the previously held handle is no
            // longer referenced by this wrapper.
            HOperatorSet.ReadDict(filepath, new HTuple(), new HTuple(), out hv_DictionaryHandle);
            m_hDict = hv_DictionaryHandle;
        }

        public virtual void SaveToFile(string filepath)
        {
            // Writes through DictHandle, so an override of that property decides which dictionary
            // is saved.
            HOperatorSet.WriteDict(DictHandle, filepath, "raise_error_if_content_not_serializable", "false");
        }

        /// <summary>
        /// Builds one plain dictionary per HALCON dictionary level: iconic values are wrapped
        /// first, then each tuple value is mapped by its HTupleType. Keys are unique in a HALCON
        /// dictionary, so the two loops never overwrite each other.
        /// </summary>
        public static Dictionary<string, HDictionaryValue> HDictToDictionary(HDictionary dict)
        {
            Dictionary<string, HDictionaryValue> t = new Dictionary<string, HDictionaryValue>();
            foreach (var obj in dict.Objects())
            {
                t[obj.Key] = new HDictionaryValue(obj.Value);
            }
            foreach (var tuple in dict.Tuples())
            {
                HTupleType type = tuple.Value.Type;
                switch (type)
                {
                    // A handle-typed tuple is treated as a nested dictionary and converted
                    // recursively, so nesting depth is kept.
                    case HTupleType.HANDLE:
                        {
                            HDictionary tempDict = new HDictionary(tuple.Value);
                            t[tuple.Key] = new HDictionaryValue(tempDict.ToDictionary());
                        }
                        break;
                    case HTupleType.INTEGER:
                    case HTupleType.DOUBLE:
                    case HTupleType.STRING:
                    case HTupleType.LONG:
                        {
                            // Single-type numeric or string tuples become C# values through
                            // HcToolTerminal.HTuple2Object before wrapping.
                            t[tuple.Key] = new HDictionaryValue(HcToolTerminal.HTuple2Object(tuple.Value));
                        }
                        break;
                    case HTupleType.EMPTY:
                        {
                            // An empty tuple becomes a null entry, which DictionaryToHDict writes
                            // back as an empty HTuple.
                            t[tuple.Key] = null;
                        }
                        break;
                    case HTupleType.MIXED:
                        {
                            // Mixed tuples, and any type not listed, keep the raw HTuple inside
                            // the wrapper.
                            t[tuple.Key] = new HDictionaryValue(tuple.Value);
                        }
                        break;
                    default:
                        t[tuple.Key] = new HDictionaryValue(tuple.Value);
                        break;
                }
            }
            return t;
        }

        public Dictionary<string, HDictionaryValue> ToDictionary()
        {
            return HDictToDictionary(this);
        }

        public void FromDictionary(Dictionary<string, HDictionaryValue> dict)
        {
            // Writes into this instance's own handle: keys in the input are set or overwritten,
            // and keys absent from it stay as they were.
            HDictionary hdict = this;
            DictionaryToHDict(dict, ref hdict);
        }

        /// <summary>
        /// 通过Json格式的字符串生成HDictionary对象，主要用作通信使用
        /// </summary>
        /// <param name="jsonString"></param>
        public void FromDictionaryJsonString(string jsonString)
        {
            // Populates a fresh plain dictionary from the JSON text, then merges it into this one
            // through FromDictionary.
            object obj = new Dictionary<string, HDictionaryValue>();
            Brarilia.Common.JsonHelper.PopulateObject(jsonString, ref obj);
            FromDictionary(obj as Dictionary<string, HDictionaryValue>);
        }

        public static void DictionaryToHDict(Dictionary<string, HDictionaryValue> dict, ref HDictionary hdict)
        {
            // Each value is dispatched on its exact runtime type.
            foreach (var itemKey in dict.Keys)
            {
                HDictionaryValue value = dict[itemKey];
                if (value == null || value.Value == null)
                {
                    // A null entry, or one whose Value is null, is stored as an empty HTuple.
                    hdict.Set(itemKey, new HTuple());
                }
                else if (value.Value.GetType() == typeof(Dictionary<string, HDictionaryValue>))
                {
                    // A nested Dictionary becomes a new HALCON dictionary, filled recursively,
                    // whose handle is stored under the key.
                    HDictionary tempHDict = new HDictionary();
                    DictionaryToHDict(value.Value as Dictionary<string, HDictionaryValue>, ref tempHDict);
                    hdict.Set(itemKey, tempHDict.DictHandle);
                }
                else if (value.Value.GetType() == typeof(HTuple))
                {
                    hdict.Set(itemKey, value.Value as HTuple);
                }
                else if (value.Value.GetType() == typeof(HObject))
                {
                    hdict.Set(itemKey, value.Value as HObject);
                }
                else
                {
                    // Every other value, including subclasses of HTuple or HObject since the
                    // checks above compare exact types, is converted by
                    // HcToolTerminal.Object2HTuple.
                    hdict.Set(itemKey, HcToolTerminal.Object2HTuple(value.Value));
                }
            }
        }

        public virtual void Write2JsonFile(string filepath)
        {
            // Creates the target directory first, then writes the ToDictionary() snapshot as JSON.
            LhxFile.CheckAndCreateFilepathDirectory(filepath);
            JsonHelper.Write2File(ToDictionary(), filepath);
        }

        public virtual void ReadFromJsonFile(string filepath)
        {
            // The file is read into a plain dictionary and merged into the current handle, so
            // existing keys absent from the file remain.
            Dictionary<string, HDictionaryValue> buff = Brarilia.Common.JsonHelper.ReadFromFile<Dictionary<string, HDictionaryValue>>(filepath);
            FromDictionary(buff);
        }

        public static bool IsTuple(HTuple dict, string key)
        {
            HTuple type;
            // key_data_type gives "tuple" or "object" per key, as GetDictTuples and GetDictObjects
            // compare; any other answer returns false.
            HOperatorSet.GetDictParam(dict, "key_data_type", key, out type);
            return type.S.Equals("tuple");
        }

        /// <summary>
        /// 获取字典中子字典的所有键值名
        /// </summary>
        /// <returns></returns>
        public static string[] Keys(HTuple dict)
        {
            HTuple keys;
            HOperatorSet.GetDictParam(dict, "keys", new HTuple(), out keys);
            // SArr reads the key list as strings.
            return keys.SArr;
        }

        public static bool Contains(HTuple dict, string key)
        {
            HTuple exists;
            try
            {
                HOperatorSet.GetDictParam(dict, "key_exists", key, out exists);
            }
            catch (Exception)
            {
                // Any HALCON error, such as an invalid handle, is reported as false.
                return false;
            }
            // key_exists answers with an integer, and nonzero means present.
            return exists.I != 0;
        }

        public static KeyValuePair<string, HTuple>[] GetDictTuples(HTuple dict)
        {
            List<KeyValuePair<string, HTuple>> ary = new List<KeyValuePair<string, HTuple>>();
            try
            {
                HTuple keys;
                HOperatorSet.GetDictParam(dict, "keys", new HTuple(), out keys);
                if (keys.Length > 0)
                {
                    HTuple keyTypes;
                    // Data types are fetched for all keys in one call, so keyTypes[i] belongs to
                    // keys[i].
                    HOperatorSet.GetDictParam(dict, "key_data_type", keys, out keyTypes);
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if ((string)keyTypes[i] == "tuple")  //在C#中没有非常好的方法对HTuple类型进行判断，所以采用此方法对数据类型进行确认
                        {
                            HTuple value;
                            HOperatorSet.GetDictTuple(dict, keys[i], out value);
                            ary.Add(new KeyValuePair<string, HTuple>(keys[i].S, value));
                        }
                    }
                }
            }
            catch (Exception)
            { }
            // Any exception above is swallowed, so this returns the entries gathered so far,
            // possibly none.
            return ary.ToArray();
        }

        public static KeyValuePair<string, HObject>[] GetDictObjects(HTuple dict)
        {
            List<KeyValuePair<string, HObject>> ary = new List<KeyValuePair<string, HObject>>();
            HTuple keys;
            try
            {
                // Only reading the key list is guarded: an invalid handle gives an empty array,
                // while errors in the loop below propagate.
                HOperatorSet.GetDictParam(dict, "keys", new HTuple(), out keys);
            }
            catch (Exception)
            {
                return ary.ToArray();
            }
            if (keys.Length > 0)
            {
                HTuple keyTypes;
                HOperatorSet.GetDictParam(dict, "key_data_type", keys, out keyTypes);
                for (int i = 0; i < keys.Length; i++)
                {
                    if ((string)keyTypes[i] == "object")  //在C#中没有非常好的方法对HObject类型进行判断，所以采用此方法对数据类型进行确认
                    {
                        HObject value;
                        HOperatorSet.GetDictObject(out value, dict, keys[i]);
                        ary.Add(new KeyValuePair<string, HObject>(keys[i].S, value));
                    }
                }
            }
            return ary.ToArray();
        }
    }
}
