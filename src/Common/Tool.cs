/*
 * Base types for inspection tools: named input and output terminals that hold values, and the
 * detection results those values turn into. A ToolTerminal converts a simple value into a
 * DetectionValueInfomation carrying the terminal's name. A flaw groups several such values with a
 * display object.
 */
using System;

namespace Brarilia.Common
{
    /// <summary>
    /// 检测程序中的一个处理步骤
    /// </summary>
    public abstract class Tool : NameObject { }

    /// <summary>
    /// 工具的参数
    /// </summary>
    public interface IToolParameter { }

    /// <summary>
    /// 工具的有名称的输入或输出值
    /// </summary>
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

        /// <summary>
        /// Runs the two-argument constructor first, so Name and ValueType are set before Value.
        /// </summary>
        public ToolTerminal(string name, object value, Type valueType) : this(name, valueType)
        {
            Value = value;
        }

        /// <summary>
        /// 数字、字符串或bool值生成同名的检测值；其他值返回null
        /// </summary>
        public virtual DetectionInfomation ToDetectionInfo()
        {
            if (Value == null)
                return null;
            // TypeInfo.IsNumber matches only the built-in numeric types. A value of 3.5 therefore
            // yields a DetectionValueInfomation named after the terminal, while a char, an enum or
            // a Point2d yields null.
            if (Value is string || Value is bool || TypeInfo.IsNumber(Value.GetType()))
                return new DetectionValueInfomation(Name, Value);
            return null;
        }
    }

    public class ToolTerminalCollection : NCollection<ToolTerminal> { }

    /// <summary>
    /// 检测结果
    /// </summary>
    public class DetectionInfomation : NameObject { }

    /// <summary>
    /// 检测结果中的一个有名称的值
    /// </summary>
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

    /// <summary>
    /// 检测到的缺陷：测量值以及显示缺陷的对象
    /// </summary>
    public class FlawInformation : DetectionInfomation
    {
        public DetectionValueInfomationCollection Values { get; set; }

        public object Tag { get; set; }
    }
}
