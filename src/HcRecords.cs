/*
 * Holds a named record with a display color, an optional HALCON object and child records, forming
 * a tree. Each constructor chains to the parameterless one, so SubRecords starts as an empty
 * collection, and color defaults to "red".
 */
using HalconDotNet;
using Brarilia.Common;
using Newtonsoft.Json;

namespace Brarilia.Halcon
{
    public class HcRecords : NameObject
    {
        public string Color { get; set; }

        public HObject Contents { get; set; }

        public NCollection<HcRecords> SubRecords { get; protected set; }

        public HcRecords()
        {
            SubRecords = new NCollection<HcRecords>();
        }

        /// <param name="name">名称</param>
        /// <param name="color">颜色</param>
        public HcRecords(string name, string color = "red") : this()
        {
            Name = name;
            Color = color;
        }

        public HcRecords(string name, HObject contents, string color = "red") : this(name, color)
        {
            Contents = contents;
        }
    }
}
