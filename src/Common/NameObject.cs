using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brarilia.Common
{
    /// <summary>Raised with the value before and after a change.</summary>
    public delegate void ValueChanged<T>(object sender, T oldValue, T newValue);

    /// <summary>An object known by its name.</summary>
    public interface INameObject
    {
        string Name { get; set; }
        event EventHandler NameChanged;
        event ValueChanged<string> NameChanging;
    }

    /// <summary>Base of named objects: raises NameChanging before and NameChanged after a new name is set.</summary>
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
                if (m_strName == value)
                    return;
                NameChanging?.Invoke(this, m_strName, value);
                m_strName = value;
                NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A collection of named items that can also be looked up by name.</summary>
    public class NCollection<T> : Collection<T> where T : INameObject
    {
        /// <summary>The first item of that name, or null when there is none.</summary>
        public T this[string name]
        {
            get { return this.FirstOrDefault(item => item != null && item.Name == name); }
        }

        public bool Contains(string name)
        {
            return this.Any(item => item != null && item.Name == name);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }

    /// <summary>An object whose settings are loaded from and saved to a file.</summary>
    public interface IFileLoadAndSaveBase { }

    public interface IFileLoadAndSave : IFileLoadAndSaveBase { }
}
