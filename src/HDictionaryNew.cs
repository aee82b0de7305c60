/*
 * Makes a HALCON dictionary JSON-serializable. HDictionaryNew publishes its contents as the Data
 * property and hides the handle from Json.NET. DictDataSerializer rebuilds Data on reading by
 * routing the JSON text through a temporary HALCON dictionary. HDictionaryValue restores HTuple
 * and HObject values from their recorded type names. Reading Data takes a fresh snapshot of the
 * handle each time, and assigning it merges into the handle.
 */
using System;
using System.Collections.Generic;

using HDevEngineCs = HalconDotNet.HDevEngine;

using HalconDotNet;

using Newtonsoft.Json;

namespace Brarilia.Halcon
{
    /// <summary>
    /// halcon中的字典类
    /// C#中推荐用HDictionaryNew,里面的Data是字典实例,用Json形式访问,不用显示调用基类的各个方法
    /// </summary>
    public class HDictionaryNew : HDictionary
    {
        /// <summary>
        /// 保存全部数据且方便Json转换类的字段
        /// </summary>
        [JsonConverter(typeof(DictDataSerializer))]
        public Dictionary<string, HDictionaryValue> Data
        {
            get
            {
                // Each get builds a new snapshot through ToDictionary; changing the returned
                // dictionary does not change the HALCON dictionary.
                return ToDictionary();
            }
            set
            {
                // The setter merges into the current handle, so keys missing from value remain.
                FromDictionary(value);
            }
        }

        /// <summary>
        /// Json序列化之后,不会保存此属性到文件
        /// </summary>
#pragma warning disable CS0809 // 重写已过时的成员
        [JsonIgnore]
        public override HTuple DictHandle
        {
            get
            {
                return base.DictHandle;
            }
            set
            {
                base.DictHandle = value;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public HDictionaryNew() : base() { }
        /// <summary>
        /// 根据句柄构建
        /// </summary>
        /// <param name="tuple"></param>
        public HDictionaryNew(HTuple tuple) : base(tuple) { }
        /// <summary>
        /// 从dictionary构造
        /// </summary>
        /// <param name="dict"></param>
        public HDictionaryNew(HDictionary dict) : this(dict.DictHandle) { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="strFilePath"></param>
        public HDictionaryNew(string strFilePath) : this()
        {
            // The chained constructor first creates an empty dictionary, which LoadFromFile then
            // replaces with the one read from strFilePath.
            LoadFromFile(strFilePath);
        }
#pragma warning restore CS0809 // 重写已过时的成员
    }

    /// <summary>
    /// 自定义Dictionary序列化类,不可删除
    /// </summary>
    public class DictDataSerializer : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Applies only to the exact type of the Data property.
            return objectType == typeof(Dictionary<string, HDictionaryValue>);
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing uses the serializer's normal output for the dictionary.
            serializer.Serialize(writer, value);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The JSON object is turned back into a string so the existing JSON-to-dictionary path
            // can be reused; existingValue is ignored.
            Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.Linq.JObject.Load(reader);
            string str = jobj.ToString();

            // 这里为什么不将HDictionaryValue对象直接反序列化为Halcon字典里的键对应的类型呢?
            // 因为在Json字符串里面,全部都是根据不通类型转换后的字符串,在字符串中已经无法区别当前key的类型了
            // 现在的解决方法是:先将数据生成Dictionary<string, HDictionaryValue>数据,
            // 再通过Dictionary<string, HDictionaryValue>中的Type类型,将HDictionaryValue中Value对象转换为相应的C#中的类型.
            HDictionaryNew dictNew = new HDictionaryNew();
            dictNew.FromDictionaryJsonString(str);
            // The result has passed through a HALCON dictionary and back, so nested dictionaries,
            // empty values and numbers come out as HDictToDictionary maps them.
            return dictNew.Data;
        }
    }

    /// <summary>
    /// HalconDotnet.HTuple类的Json序列化扩展类
    /// </summary>
    public class HDictionaryValue : Brarilia.Common.JsonSerializationValue
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public HDictionaryValue() : base() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value"></param>
        public HDictionaryValue(object value) : base(value) { }

        /// <summary>
        /// 反序列化对象
        /// </summary>
        /// <param name="jtoken"></param>
        /// <returns></returns>
        public override object JToken2Object(Newtonsoft.Json.Linq.JToken jtoken)
        {
            // m_strTypeName holds the value's recorded type name; HTuple and HObject are matched
            // by full name here and every other type is left to the base class.
            if (m_strTypeName.Equals(typeof(HTuple).FullName))
            {
                return jtoken.ToObject<HalconDotNet.HTuple>();
            }
            else if (m_strTypeName.Equals(typeof(HObject).FullName))
            {
                return jtoken.ToObject<HalconDotNet.HObject>();
            }
            return base.JToken2Object(jtoken);
        }
    }
}
