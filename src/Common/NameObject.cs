/*
 * Gives objects a name that raises events around each change, and collects such objects in a list
 * that can be searched by name. NameObject raises NameChanging before storing a new name and
 * NameChanged after it. NCollection compares names ordinally and skips null items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brarilia.Common
{
    /// <summary>
    /// 值改变时触发，带有改变前后的值
    /// </summary>
    public delegate void ValueChanged<T>(object sender, T oldValue, T newValue);

    /// <summary>
    /// 有名称的对象
    /// </summary>
    public interface INameObject
    {
        string Name { get; set; }
        event EventHandler NameChanged;
        event ValueChanged<string> NameChanging;
    }

    /// <summary>
    /// 有名称对象的基类：设置新名称之前触发NameChanging，之后触发NameChanged
    /// </summary>
    public class NameObject : INameObject
    {
        private string m_strName;

        public event EventHandler NameChanged;
        public event ValueChanged<string> NameChanging;

        public virtual string Name
        {
            get { return m_strName; }
            set
            {
                // Assigning the current name again returns here without raising either event.
                if (m_strName == value)
                    return;
                // Handlers still read the old name from Name, and receive the old and new names as
                // arguments.
                NameChanging?.Invoke(this, m_strName, value);
                m_strName = value;
                NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// 有名称项目的集合，也可按名称查找
    /// </summary>
    public class NCollection<T> : Collection<T> where T : INameObject
    {
        /// <summary>
        /// 该名称的第一个项目；没有时返回null
        /// </summary>
        public T this[string name]
        {
            // With duplicate names, the earliest item in list order wins.
            get { return this.FirstOrDefault(item => item != null && item.Name == name); }
        }

        public bool Contains(string name)
        {
            return this.Any(item => item != null && item.Name == name);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Each item goes through Add, so any InsertItem override in a derived collection
            // applies to it.
            foreach (var item in items)
                Add(item);
        }
    }

    /// <summary>
    /// 从文件加载设置并保存到文件的对象
    /// </summary>
    public interface IFileLoadAndSaveBase { }

    public interface IFileLoadAndSave : IFileLoadAndSaveBase { }
}
