// Stand-in for Silverlight's panels: Panel, Grid, StackPanel, Canvas and their layout.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            this.owner.AddVisualChild(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this.owner.RemoveVisualChild(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, UIElement item)
        {
            this.owner.RemoveVisualChild(this[index]);
            this.owner.AddVisualChild(item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                this.owner.RemoveVisualChild(item);
            }

            base.ClearItems();
        }
    }

    public abstract class Panel : FrameworkElement
    {
        protected Panel()
        {
            this.Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background { get; set; }

        public override IEnumerable<UIElement> VisualChildren
        {
            get { return this.Children; }
        }
    }

    /// <summary>
    /// Silverlight's Canvas also has the Canvas.ZIndex attached property; here only Left and Top
    /// exist, so children keep collection order.
    /// </summary>
    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var child in this.Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in this.Children)
            {
                child.Arrange(new Rect(GetLeft(child), GetTop(child), child.DesiredSize.Width, child.DesiredSize.Height));
            }

            return finalSize;
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool vertical = this.Orientation == Orientation.Vertical;
            var constraint = vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height);
            double along = 0;
            double across = 0;
            foreach (var child in this.Children)
            {
                child.Measure(constraint);
                along += vertical ? child.DesiredSize.Height : child.DesiredSize.Width;
                across = Math.Max(across, vertical ? child.DesiredSize.Width : child.DesiredSize.Height);
            }

            return vertical ? new Size(across, along) : new Size(along, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool vertical = this.Orientation == Orientation.Vertical;
            double pos = 0;
            foreach (var child in this.Children)
            {
                if (vertical)
                {
                    child.Arrange(new Rect(0, pos, finalSize.Width, child.DesiredSize.Height));
                    pos += child.DesiredSize.Height;
                }
                else
                {
                    child.Arrange(new Rect(pos, 0, child.DesiredSize.Width, finalSize.Height));
                    pos += child.DesiredSize.Width;
                }
            }

            return finalSize;
        }
    }

    /// <summary>
    /// Only Height and ActualHeight here; Silverlight's RowDefinition also has MinHeight and
    /// MaxHeight, which clamp the track.
    /// </summary>
    public class RowDefinition
    {
        public RowDefinition()
        {
            this.Height = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Height { get; set; }

        public double ActualHeight { get; internal set; }
    }

    /// <summary>
    /// Only Width and ActualWidth here; Silverlight's ColumnDefinition also has MinWidth and
    /// MaxWidth, which clamp the track.
    /// </summary>
    public class ColumnDefinition
    {
        public ColumnDefinition()
        {
            this.Width = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Width { get; set; }

        public double ActualWidth { get; internal set; }
    }

    public class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public Grid()
        {
            this.RowDefinitions = new RowDefinitionCollection();
            this.ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public RowDefinitionCollection RowDefinitions { get; private set; }

        public ColumnDefinitionCollection ColumnDefinitions { get; private set; }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        /// <summary>
        /// Measures each child in its cell (pixel tracks at their size, others open), then again at the tracks' sizes;
        /// asks for pixel and auto tracks plus the content of star tracks.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var cols = this.Tracks(true);
            var rows = this.Tracks(false);
            foreach (var child in this.Children)
            {
                GridLength c = cols[this.Cell(child, cols.Count, true)];
                GridLength r = rows[this.Cell(child, rows.Count, false)];
                child.Measure(new Size(c.IsAbsolute ? c.Value : availableSize.Width, r.IsAbsolute ? r.Value : availableSize.Height));
            }

            double[] colSizes = this.Solve(cols, availableSize.Width, true);
            double[] rowSizes = this.Solve(rows, availableSize.Height, false);
            foreach (var child in this.Children)
            {
                child.Measure(new Size(colSizes[this.Cell(child, cols.Count, true)], rowSizes[this.Cell(child, rows.Count, false)]));
            }

            return new Size(this.Solve(cols, double.PositiveInfinity, true).Sum(), this.Solve(rows, double.PositiveInfinity, false).Sum());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var cols = this.Tracks(true);
            var rows = this.Tracks(false);
            double[] colSizes = this.Solve(cols, finalSize.Width, true);
            double[] rowSizes = this.Solve(rows, finalSize.Height, false);
            for (int i = 0; i < this.ColumnDefinitions.Count; i++)
            {
                this.ColumnDefinitions[i].ActualWidth = colSizes[i];
            }

            for (int i = 0; i < this.RowDefinitions.Count; i++)
            {
                this.RowDefinitions[i].ActualHeight = rowSizes[i];
            }

            foreach (var child in this.Children)
            {
                int c = this.Cell(child, cols.Count, true);
                int r = this.Cell(child, rows.Count, false);
                child.Arrange(new Rect(colSizes.Take(c).Sum(), rowSizes.Take(r).Sum(), colSizes[c], rowSizes[r]));
            }

            return finalSize;
        }

        /// <summary>
        /// Only Grid.Row and Grid.Column place a child, one cell each; Silverlight's Grid also has
        /// Grid.RowSpan and Grid.ColumnSpan, which are absent here.
        /// </summary>
        private int Cell(UIElement child, int count, bool column)
        {
            return Math.Max(0, Math.Min(count - 1, (int)child.GetValue(column ? ColumnProperty : RowProperty)));
        }

        private List<GridLength> Tracks(bool columns)
        {
            var list = columns ? this.ColumnDefinitions.Select(d => d.Width).ToList() : this.RowDefinitions.Select(d => d.Height).ToList();
            if (list.Count == 0)
            {
                list.Add(new GridLength(1, GridUnitType.Star));
            }

            return list;
        }

        /// <summary>
        /// Track sizes: pixel as given, auto at the largest desired size of its children, stars share what is left by
        /// weight (at their content when unbounded).
        /// </summary>
        private double[] Solve(List<GridLength> tracks, double available, bool columns)
        {
            var content = new double[tracks.Count];
            foreach (var child in this.Children)
            {
                int i = this.Cell(child, tracks.Count, columns);
                content[i] = Math.Max(content[i], columns ? child.DesiredSize.Width : child.DesiredSize.Height);
            }

            var sizes = new double[tracks.Count];
            double stars = tracks.Where(t => t.IsStar).Sum(t => t.Value);
            for (int i = 0; i < tracks.Count; i++)
            {
                sizes[i] = tracks[i].IsAbsolute ? tracks[i].Value : tracks[i].IsAuto || double.IsInfinity(available) ? content[i] : 0;
            }

            double left = Math.Max(0, available - sizes.Sum());
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].IsStar && !double.IsInfinity(available))
                {
                    sizes[i] = left * tracks[i].Value / stars;
                }
            }

            return sizes;
        }
    }
}
