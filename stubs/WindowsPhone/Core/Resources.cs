// Stand-in for Silverlight's Style, Setter and ResourceDictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    public sealed class Setter
    {
        public object Value { get; set; }

        /// <summary>
        /// The property as XAML names it ("Width", "Grid.Row").
        /// </summary>
        internal string PropertyName { get; set; }
    }

    public class Style
    {
        public Style()
        {
            this.Setters = new List<Setter>();
        }

        public Type TargetType { get; set; }

        public IList<Setter> Setters { get; private set; }

        /// <summary>
        /// Setters go through the XAML attribute path as ordinary property sets, so a later
        /// assignment replaces them; in Silverlight a local value outranks a style value whatever
        /// the order.
        /// </summary>
        internal void ApplyTo(FrameworkElement element)
        {
            foreach (var setter in this.Setters)
            {
                XamlLoader.SetMember(element, setter.PropertyName, setter.Value, null);
            }
        }
    }

    public class ResourceDictionary : IEnumerable
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
        private Uri source;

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

        public object this[object key]
        {
            get
            {
                object value;
                return this.entries.TryGetValue(key, out value) ? value : null;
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
            return this.entries.ContainsKey(key);
        }

        public void Remove(object key)
        {
            this.entries.Remove(key);
        }

        /// <summary>
        /// Enumerates DictionaryEntry items.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return ((IDictionary)this.entries).GetEnumerator();
        }
    }
}
