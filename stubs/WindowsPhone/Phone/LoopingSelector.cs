// Stand-in for the Windows Phone toolkit's LoopingSelector: a selector over an endless data source (the host steps it).
using System;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        object SelectedItem { get; set; }

        object GetNext(object relativeTo);

        object GetPrevious(object relativeTo);
    }

    /// <summary>
    /// Shows DataSource.SelectedItem; a flick of the user moves the selection to the next or previous item.
    /// </summary>
    public class LoopingSelector : Control
    {
        public ILoopingSelectorDataSource DataSource { get; set; }

        /// <summary>
        /// Moves the selection by steps items (negative: back), as the user's flicks do.
        /// </summary>
        internal void Step(int steps)
        {
            for (int i = 0; i != steps; i += Math.Sign(steps))
            {
                this.DataSource.SelectedItem = steps > 0 ? this.DataSource.GetNext(this.DataSource.SelectedItem) : this.DataSource.GetPrevious(this.DataSource.SelectedItem);
            }
        }
    }
}
