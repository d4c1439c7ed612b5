// Stand-in for Silverlight's Style, Setter and ResourceDictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    public sealed class Setter
    {
        public Setter()
        {
        }

        public Setter(DependencyProperty property, object value)
        {
            this.Property = property;
            this.Value = value;
        }

        public DependencyProperty Property { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The property as XAML names it ("Width", "Grid.Row"), used when Property is not set.
        /// </summary>
        internal string PropertyName { get; set; }
    }

    public class Style
    {
        public Style()
        {
            this.Setters = new List<Setter>();
        }

        public Style(Type targetType)
            : this()
        {
            this.TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public Style BasedOn { get; set; }

        public IList<Setter> Setters { get; private set; }

        internal void ApplyTo(FrameworkElement element)
        {
            if (this.BasedOn != null)
            {
                this.BasedOn.ApplyTo(element);
            }

            foreach (var setter in this.Setters)
            {
                if (setter.Property != null)
                {
                    element.SetValue(setter.Property, setter.Value);
                }
                else
                {
                    XamlLoader.SetMember(element, setter.PropertyName, setter.Value, null);
                }
            }
        }
    }

    public class ResourceDictionary : IDictionary
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
        private readonly List<ResourceDictionary> merged = new List<ResourceDictionary>();
        private Uri source;

        public IList<ResourceDictionary> MergedDictionaries
        {
            get { return this.merged; }
        }

        /// <summary>
        /// Loads the dictionary from a component XAML; throws when there is none at that address.
        /// </summary>
        public Uri Source
        {
            get
            {
                return this.source;
            }

            set
            {
                XamlLoader.LoadInto(this, value);
                this.source = value;
            }
        }

        public int Count
        {
            get { return this.entries.Count; }
        }

        public ICollection Keys
        {
            get { return this.entries.Keys; }
        }

        public ICollection Values
        {
            get { return this.entries.Values; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public object this[object key]
        {
            get
            {
                object value;
                if (this.entries.TryGetValue(key, out value))
                {
                    return value;
                }

                for (int i = this.merged.Count - 1; i >= 0; i--)
                {
                    if (this.merged[i].Contains(key))
                    {
                        return this.merged[i][key];
                    }
                }

                return null;
            }

            set
            {
                this.entries[key] = value;
            }
        }

        public void Add(object key, object value)
        {
            this.entries.Add(key, value);
        }

        public bool Contains(object key)
        {
            if (this.entries.ContainsKey(key))
            {
                return true;
            }

            foreach (var d in this.merged)
            {
                if (d.Contains(key))
                {
                    return true;
                }
            }

            return false;
        }

        public void Remove(object key)
        {
            this.entries.Remove(key);
        }

        public void Clear()
        {
            this.entries.Clear();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)this.entries).CopyTo(array, index);
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return ((IDictionary)this.entries).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
