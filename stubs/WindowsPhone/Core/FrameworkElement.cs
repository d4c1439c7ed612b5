// Stand-in for Silverlight's FrameworkElement: size, margin, alignment, names, resources, styles, Loaded and layout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows
{
    public partial class FrameworkElement : UIElement
    {
        private ResourceDictionary resources;
        private Style style;
        private object dataContext;
        private bool dataContextSet;
        private bool loadedRaised;

        public FrameworkElement()
        {
            this.Width = double.NaN;
            this.Height = double.NaN;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
        }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        public event EventHandler LayoutUpdated;

        public double Width { get; set; }

        public double Height { get; set; }

        public double ActualWidth
        {
            get { return this.RenderSize.Width; }
        }

        public double ActualHeight
        {
            get { return this.RenderSize.Height; }
        }

        public Thickness Margin { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public string Name { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// The logical parent: the element whose content or children this is.
        /// </summary>
        public DependencyObject Parent
        {
            // This returns the visual parent, whereas Silverlight keeps the logical parent apart,
            // so there the root element of an applied control template has a null Parent although
            // it has a visual parent.
            get { return this.VisualParent; }
        }

        /// <summary>
        /// Inherited down the tree unless set.
        /// </summary>
        public object DataContext
        {
            get
            {
                if (this.dataContextSet)
                {
                    return this.dataContext;
                }

                var parent = this.VisualParent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }

            set
            {
                this.dataContext = value;
                this.dataContextSet = true;
            }
        }

        public ResourceDictionary Resources
        {
            get { return this.resources ?? (this.resources = new ResourceDictionary()); }
            set { this.resources = value; }
        }

        /// <summary>
        /// Setting a style applies its setters to this element.
        /// </summary>
        public Style Style
        {
            get
            {
                return this.style;
            }

            set
            {
                this.style = value;
                if (value != null)
                {
                    value.ApplyTo(this);
                }
            }
        }

        internal NameScope NameScope { get; set; }

        /// <summary>
        /// Finds a named element in the name scope this element belongs to (the XAML load that made it), else in its subtree.
        /// </summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                if (fe != null && fe.NameScope != null)
                {
                    object found = fe.NameScope.Find(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            // The fallback search of this element's subtree by Name is extra here; Silverlight's
            // FindName looks only in name scopes and gives null when none of them holds the name.
            return FindInTree(this, name);
        }

        /// <summary>
        /// Looks a resource key up this element's resources, then its ancestors', then the application's.
        /// </summary>
        internal object FindResource(object key)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                if (fe != null && fe.resources != null && fe.resources.Contains(key))
                {
                    return fe.resources[key];
                }
            }

            var app = Application.Current;
            return app != null && app.Resources.Contains(key) ? app.Resources[key] : null;
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            var size = new Size(0, 0);
            foreach (var child in this.VisualChildren)
            {
                child.Measure(availableSize);
                size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }

            return size;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in this.VisualChildren)
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }

            return finalSize;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            var m = this.Margin;
            double mw = m.Left + m.Right;
            double mh = m.Top + m.Bottom;
            double w = Math.Max(0, availableSize.Width - mw);
            double h = Math.Max(0, availableSize.Height - mh);
            Size content = this.MeasureOverride(new Size(double.IsNaN(this.Width) ? w : this.Width, double.IsNaN(this.Height) ? h : this.Height));
            double dw = double.IsNaN(this.Width) ? content.Width : this.Width;
            double dh = double.IsNaN(this.Height) ? content.Height : this.Height;
            return new Size(Math.Max(0, Math.Min(dw + mw, availableSize.Width)), Math.Max(0, Math.Min(dh + mh, availableSize.Height)));
        }

        internal override Size ArrangeCore(Rect finalRect, out Point offset)
        {
            var m = this.Margin;
            double slotW = Math.Max(0, finalRect.Width - m.Left - m.Right);
            double slotH = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double desW = Math.Max(0, this.DesiredSize.Width - m.Left - m.Right);
            double desH = Math.Max(0, this.DesiredSize.Height - m.Top - m.Bottom);
            double w = !double.IsNaN(this.Width) ? this.Width : this.HorizontalAlignment == HorizontalAlignment.Stretch ? slotW : Math.Min(desW, slotW);
            double h = !double.IsNaN(this.Height) ? this.Height : this.VerticalAlignment == VerticalAlignment.Stretch ? slotH : Math.Min(desH, slotH);
            Size size = this.ArrangeOverride(new Size(w, h));
            // An explicit Width/Height bounds the element; content beyond it is clipped when drawn.
            size = new Size(double.IsNaN(this.Width) ? size.Width : Math.Min(size.Width, this.Width), double.IsNaN(this.Height) ? size.Height : Math.Min(size.Height, this.Height));
            double x = finalRect.X + m.Left + Align(slotW - size.Width, (int)this.HorizontalAlignment);
            double y = finalRect.Y + m.Top + Align(slotH - size.Height, (int)this.VerticalAlignment);
            offset = new Point(x, y);
            return size;
        }

        internal override void RaiseLayoutUpdated()
        {
            if (this.LayoutUpdated != null)
            {
                this.LayoutUpdated(this, EventArgs.Empty);
            }

            base.RaiseLayoutUpdated();
        }

        internal override void OnLiveChanged(bool live)
        {
            if (live && !this.loadedRaised)
            {
                this.loadedRaised = true;
                if (this.Loaded != null)
                {
                    this.Loaded(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
            else if (!live && this.loadedRaised)
            {
                this.loadedRaised = false;
                if (this.Unloaded != null)
                {
                    this.Unloaded(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }

        /// <summary>
        /// Offset of a box in a slot with spare room by alignment (Left/Top = 0, Center = 1, Right/Bottom = 2, Stretch centres).
        /// </summary>
        private static double Align(double spare, int alignment)
        {
            if (spare <= 0 || alignment == 0)
            {
                return 0;
            }

            return alignment == 2 ? spare : spare / 2;
        }

        private static object FindInTree(UIElement e, string name)
        {
            var fe = e as FrameworkElement;
            if (fe != null && fe.Name == name)
            {
                return fe;
            }

            foreach (var child in e.VisualChildren)
            {
                object found = FindInTree(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The names one XAML load gave out (x:Name / Name).
    /// </summary>
    internal class NameScope
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public void Register(string name, object element)
        {
            this.names[name] = element;
        }

        public object Find(string name)
        {
            object found;
            return this.names.TryGetValue(name, out found) ? found : null;
        }
    }
}
