/*
 * Wraps a HALCON dictionary of tool parameters and turns its scalar entries into a
 * ToolTerminalCollection. Clone and Copy give the target its own dictionary through
 * HDictionary.Clone instead of sharing the source's.
 */
using HalconDotNet;
using Brarilia.Common;
using Newtonsoft.Json;


namespace Brarilia.Halcon
{
    /// <summary>
    /// 工具配置
    /// </summary>
    public class HcToolParameter : IToolParameter
    {
        private HDictionary m_hdicParams;

        public HDictionary ParamsDict
        {
            get { return m_hdicParams; }
            set { m_hdicParams = value; }
        }

        public HcToolParameter() { }

        public HcToolParameter(HTuple dict)
        {
            // The tuple is treated as a dictionary handle.
            ParamsDict = new HDictionary(dict);
        }

        /// <summary>
        /// 将字典中属性参数转换为ToolTerminalCollection
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static ToolTerminalCollection ConvertDictToToolTerminalCollection(HTuple dict)
        {
            ToolTerminalCollection collection = new ToolTerminalCollection();
            HTuple keys;
            // Reads all keys, then the data type of each key, one type per key in the same order.
            HOperatorSet.GetDictParam(dict, "keys", "", out keys);
            HTuple keyTypes;
            HOperatorSet.GetDictParam(dict, "key_data_type", keys, out keyTypes);
            for (int i = 0; i < keys.Length; i++)
            {
                // Only "tuple" entries are converted, so entries holding iconic objects are
                // skipped.
                if ((string)keyTypes[i] == "tuple")
                {
                    string name = keys[i].S;
                    HTuple htuple;
                    HOperatorSet.GetDictTuple(dict, keys[i], out htuple);
                    HcToolTerminal tool = null;
                    // A tuple that is none of integer, real or string leaves tool null, and that
                    // key is dropped from the collection.
                    if (htuple.TupleIsInt())
                    {
                        tool = new HcToolTerminal(name, htuple.I);
                    }else if (htuple.TupleIsReal()){
                        tool = new HcToolTerminal(name, htuple.D);
                    }else if (htuple.TupleIsString())
                    {
                        tool = new HcToolTerminal(name, htuple.S);
                    }
                    if (tool != null)
                        collection.Add(tool);
                }
            }
            return collection;
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies only the dictionary reference, so a present dictionary is
            // replaced with its own clone.
            HcToolParameter t = this.MemberwiseClone() as HcToolParameter;
            if (m_hdicParams != null)
            {
                t.ParamsDict = m_hdicParams.Clone() as HDictionary;
            }
            return t;
        }

        public virtual void Copy(object obj)
        {
            HcToolParameter t = obj as HcToolParameter;
            if (t != null)
            {
                // As with Clone, a source without ParamsDict leaves none.
                m_hdicParams = t.ParamsDict?.Clone() as HDictionary;
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
