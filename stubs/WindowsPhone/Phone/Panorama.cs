// Stand-in for the Windows Phone Panorama control: its items side by side, the default item on screen.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Items are its children, each a screen wide, laid out in a row that starts at DefaultItem (else the first item).
    /// </summary>
    public class Panorama : Panel
    {
        public object DefaultItem { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in this.Children)
            {
                child.Measure(availableSize);
            }

            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? this.Children.Select(c => c.DesiredSize.Height).DefaultIfEmpty(0).Max() : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int first = Math.Max(0, this.Children.IndexOf(this.DefaultItem as UIElement));
            for (int i = 0; i < this.Children.Count; i++)
            {
                this.Children[i].Arrange(new Rect((i - first) * finalSize.Width, 0, finalSize.Width, finalSize.Height));
            }

            return finalSize;
        }
    }

    public class PanoramaItem : ContentControl
    {
    }
}
