using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarilia.Common
{
    public static class JsonHelper
    {
        /// <summary>Fills an existing object (or dictionary) from JSON text.</summary>
        public static void PopulateObject(string json, ref object target)
        {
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
    /// A value written to JSON together with the name of its type, so that reading it back gives
    /// the same CLR type (a double stays a double, an int[] an int[]).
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
                m_strTypeName = value?.GetType().FullName;
            }
        }

        /// <summary>The value as JSON; read back through JToken2Object once the type name is known.</summary>
        [JsonProperty("Value", Order = 2)]
        private JToken ValueToken
        {
            get { return m_objValue == null ? JValue.CreateNull() : JToken.FromObject(m_objValue); }
            set { m_objValue = value == null || value.Type == JTokenType.Null ? null : JToken2Object(value); }
        }

        /// <summary>Turns the JSON of the value back into an object of the recorded type.</summary>
        public virtual object JToken2Object(JToken jtoken)
        {
            Type type = Type.GetType(m_strTypeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(m_strTypeName)).FirstOrDefault(t => t != null);
            return type == null ? jtoken.ToObject<object>() : jtoken.ToObject(type);
        }
    }
}
