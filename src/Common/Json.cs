/*
 * Reads and writes objects as JSON through Json.NET, and wraps single values so they come back
 * with the CLR type they had when written. JsonSerializationValue writes the value's full type
 * name ahead of the value and uses that name on reading to rebuild it.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarilia.Common
{
    public static class JsonHelper
    {
        /// <summary>
        /// 用JSON文本填充已有对象（或字典）
        /// </summary>
        public static void PopulateObject(string json, ref object target)
        {
            // Updates target in place; the ref parameter is not reassigned.
            JsonConvert.PopulateObject(json, target);
        }

        public static void Write2File(object obj, string filepath)
        {
            File.WriteAllText(filepath, JsonConvert.SerializeObject(obj, Formatting.Indented));
        }

        public static T ReadFromFile<T>(string filepath)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(filepath));
        }
    }

    /// <summary>
    /// 写入JSON的值及其类型名称，读回时得到相同的CLR类型（double仍为double，int[]仍为int[]）
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonSerializationValue
    {
        protected string m_strTypeName;
        protected object m_objValue;

        public JsonSerializationValue() { }

        public JsonSerializationValue(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Order 1 puts "Type" before "Value" in written JSON. ValueToken's setter relies on this,
        /// since it converts using the type name already read.
        /// </summary>
        [JsonProperty("Type", Order = 1)]
        public string TypeName
        {
            get { return m_strTypeName; }
            set { m_strTypeName = value; }
        }

        public object Value
        {
            get { return m_objValue; }
            set
            {
                m_objValue = value;
                // Recorded together with the value so that a later write includes it; assigning
                // null clears it.
                m_strTypeName = value?.GetType().FullName;
            }
        }

        /// <summary>
        /// 值的JSON；得知类型名称后通过JToken2Object读回
        /// </summary>
        [JsonProperty("Value", Order = 2)]
        private JToken ValueToken
        {
            get { return m_objValue == null ? JValue.CreateNull() : JToken.FromObject(m_objValue); }
            set { m_objValue = value == null || value.Type == JTokenType.Null ? null : JToken2Object(value); }
        }

        /// <summary>
        /// 将值的JSON转换回所记录类型的对象
        /// </summary>
        public virtual object JToken2Object(JToken jtoken)
        {
            Type type = Type.GetType(m_strTypeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(m_strTypeName)).FirstOrDefault(t => t != null);
            return type == null ? jtoken.ToObject<object>() : jtoken.ToObject(type);
        }
    }
}
