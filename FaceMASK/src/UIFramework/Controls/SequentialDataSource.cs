using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls.Primitives;

namespace UIFramework.Controls
{
    /// <summary>
    /// A looping selector's items in their order, the last followed by the first.
    /// </summary>
    public class SequentialDataSource : ILoopingSelectorDataSource
    {
        private readonly List<object> items;
        private object selectedItem;

        public SequentialDataSource(IEnumerable<object> items)
        {
            this.items = items.ToList();
        }

        /// <summary>
        /// Raised when SelectedItem changes.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                if (object.Equals(this.selectedItem, value))
                {
                    return;
                }
                object removed = this.selectedItem;
                this.selectedItem = value;
                EventHandler<SelectionChangedEventArgs> handler = this.SelectionChanged;
                if (handler != null)
                {
                    handler(this, new SelectionChangedEventArgs(removed == null ? new object[0] : new[] { removed }, new[] { value }));
                }
            }
        }

        /// <summary>
        /// Gets the item after the given one.
        /// </summary>
        public object GetNext(object relativeTo)
        {
            return this.items.Count == 0 ? null : this.items[(this.items.IndexOf(relativeTo) + 1) % this.items.Count];
        }

        /// <summary>
        /// Gets the item before the given one.
        /// </summary>
        public object GetPrevious(object relativeTo)
        {
            int index = this.items.IndexOf(relativeTo);
            return this.items.Count == 0 ? null : this.items[(index <= 0 ? this.items.Count : index) - 1];
        }
    }
}
