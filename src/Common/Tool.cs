using System;

namespace Brarilia.Common
{
    /// <summary>A processing step of a detection program.</summary>
    public abstract class Tool : NameObject { }

    /// <summary>The settings of a tool.</summary>
    public interface IToolParameter { }

    /// <summary>A named input or output value of a tool.</summary>
    public class ToolTerminal : NameObject
    {
        public object Value { get; set; }

        public Type ValueType { get; set; }

        public ToolTerminal() { }

        public ToolTerminal(string name, Type valueType)
        {
            Name = name;
            ValueType = valueType;
        }

        public ToolTerminal(string name, object value, Type valueType) : this(name, valueType)
        {
            Value = value;
        }

        /// <summary>
        /// A plain number, string or bool value gives a detection value of the same name; any other
        /// value gives null.
        /// </summary>
        public virtual DetectionInfomation ToDetectionInfo()
        {
            if (Value == null)
                return null;
            if (Value is string || Value is bool || TypeInfo.IsNumber(Value.GetType()))
                return new DetectionValueInfomation(Name, Value);
            return null;
        }
    }

    public class ToolTerminalCollection : NCollection<ToolTerminal> { }

    /// <summary>A result of a detection.</summary>
    public class DetectionInfomation : NameObject { }

    /// <summary>One named value of a detection.</summary>
    public class DetectionValueInfomation : DetectionInfomation
    {
        public object Value { get; set; }

        public DetectionValueInfomation(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public class DetectionValueInfomationCollection : NCollection<DetectionValueInfomation> { }

    /// <summary>A flaw found by a detection: its measured values and the object that shows it.</summary>
    public class FlawInformation : DetectionInfomation
    {
        public DetectionValueInfomationCollection Values { get; set; }

        public object Tag { get; set; }
    }
}
