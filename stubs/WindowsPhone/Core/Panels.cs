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

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        /// <summary>
        /// Children by ZIndex, then in order.
        /// </summary>
        public override IEnumerable<UIElement> VisualChildren
        {
            get { return this.Children.OrderBy(c => GetZIndex(c)); }
        }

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

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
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

    public class RowDefinition
    {
        public RowDefinition()
        {
            this.Height = new GridLength(1, GridUnitType.Star);
            this.MaxHeight = double.PositiveInfinity;
        }

        public GridLength Height { get; set; }

        public double MinHeight { get; set; }

        public double MaxHeight { get; set; }

        public double ActualHeight { get; internal set; }
    }

    public class ColumnDefinition
    {
        public ColumnDefinition()
        {
            this.Width = new GridLength(1, GridUnitType.Star);
            this.MaxWidth = double.PositiveInfinity;
        }

        public GridLength Width { get; set; }

        public double MinWidth { get; set; }

        public double MaxWidth { get; set; }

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
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private double[] autoCols = new double[0];
        private double[] autoRows = new double[0];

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

        public static int GetRowSpan(FrameworkElement element)
        {
            return (int)element.GetValue(RowSpanProperty);
        }

        public static void SetRowSpan(FrameworkElement element, int value)
        {
            element.SetValue(RowSpanProperty, value);
        }

        public static int GetColumnSpan(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnSpanProperty);
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.SetValue(ColumnSpanProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var cols = this.Columns();
            var rows = this.Rows();

            // First pass: each child in its cells, with pixel tracks at their size and the others open.
            foreach (var child in this.Children)
            {
                child.Measure(new Size(
                    Extent(cols, Clamp((int)child.GetValue(ColumnProperty), cols.Count), GetSpan(child, ColumnSpanProperty), availableSize.Width),
                    Extent(rows, Clamp((int)child.GetValue(RowProperty), rows.Count), GetSpan(child, RowSpanProperty), availableSize.Height)));
            }

            this.autoCols = this.ContentSizes(cols, true);
            this.autoRows = this.ContentSizes(rows, false);
            double[] colSizes = Solve(cols, this.autoCols, availableSize.Width);
            double[] rowSizes = Solve(rows, this.autoRows, availableSize.Height);

            // Second pass: each child at its final cell size, so star cells constrain their content.
            foreach (var child in this.Children)
            {
                int c = Clamp((int)child.GetValue(ColumnProperty), cols.Count);
                int r = Clamp((int)child.GetValue(RowProperty), rows.Count);
                child.Measure(new Size(Sum(colSizes, c, GetSpan(child, ColumnSpanProperty)), Sum(rowSizes, r, GetSpan(child, RowSpanProperty))));
            }

            // Star tracks ask only for their content.
            return new Size(Sum(Solve(cols, this.autoCols, double.PositiveInfinity), 0, cols.Count), Sum(Solve(rows, this.autoRows, double.PositiveInfinity), 0, rows.Count));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var cols = this.Columns();
            var rows = this.Rows();
            double[] colSizes = Solve(cols, this.autoCols.Length == cols.Count ? this.autoCols : new double[cols.Count], finalSize.Width);
            double[] rowSizes = Solve(rows, this.autoRows.Length == rows.Count ? this.autoRows : new double[rows.Count], finalSize.Height);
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
                int c = Clamp((int)child.GetValue(ColumnProperty), cols.Count);
                int r = Clamp((int)child.GetValue(RowProperty), rows.Count);
                child.Arrange(new Rect(
                    Sum(colSizes, 0, c),
                    Sum(rowSizes, 0, r),
                    Sum(colSizes, c, GetSpan(child, ColumnSpanProperty)),
                    Sum(rowSizes, r, GetSpan(child, RowSpanProperty))));
            }

            return finalSize;
        }

        private static int GetSpan(UIElement child, DependencyProperty spanProperty)
        {
            return Math.Max(1, (int)child.GetValue(spanProperty));
        }

        private static int Clamp(int index, int count)
        {
            return Math.Max(0, Math.Min(count - 1, index));
        }

        private static double Sum(double[] sizes, int start, int count)
        {
            double sum = 0;
            for (int i = start; i < Math.Min(sizes.Length, start + count); i++)
            {
                sum += sizes[i];
            }

            return sum;
        }

        /// <summary>
        /// The room a child gets in the first measure pass: pixel tracks count their size, any other track leaves it open.
        /// </summary>
        private static double Extent(List<GridLength> tracks, int start, int span, double available)
        {
            double sum = 0;
            for (int i = start; i < Math.Min(tracks.Count, start + span); i++)
            {
                if (!tracks[i].IsAbsolute)
                {
                    return available;
                }

                sum += tracks[i].Value;
            }

            return sum;
        }

        /// <summary>
        /// Track sizes: pixel as given, auto at content, stars share what is left by weight (at content when unbounded).
        /// </summary>
        private static double[] Solve(List<GridLength> tracks, double[] content, double available)
        {
            var sizes = new double[tracks.Count];
            double used = 0;
            double stars = 0;
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].IsStar)
                {
                    stars += tracks[i].Value;
                    continue;
                }

                sizes[i] = tracks[i].IsAbsolute ? tracks[i].Value : content[i];
                used += sizes[i];
            }

            double left = Math.Max(0, available - used);
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].IsStar)
                {
                    sizes[i] = double.IsInfinity(available) ? content[i] : (stars > 0 ? left * tracks[i].Value / stars : 0);
                }
            }

            return sizes;
        }

        private List<GridLength> Columns()
        {
            var list = this.ColumnDefinitions.Select(d => d.Width).ToList();
            if (list.Count == 0)
            {
                list.Add(new GridLength(1, GridUnitType.Star));
            }

            return list;
        }

        private List<GridLength> Rows()
        {
            var list = this.RowDefinitions.Select(d => d.Height).ToList();
            if (list.Count == 0)
            {
                list.Add(new GridLength(1, GridUnitType.Star));
            }

            return list;
        }

        /// <summary>
        /// The largest desired size of the children that sit in one track only.
        /// </summary>
        private double[] ContentSizes(List<GridLength> tracks, bool columns)
        {
            var sizes = new double[tracks.Count];
            foreach (var child in this.Children)
            {
                if (GetSpan(child, columns ? ColumnSpanProperty : RowSpanProperty) != 1)
                {
                    continue;
                }

                int i = Clamp((int)child.GetValue(columns ? ColumnProperty : RowProperty), tracks.Count);
                sizes[i] = Math.Max(sizes[i], columns ? child.DesiredSize.Width : child.DesiredSize.Height);
            }

            return sizes;
        }
    }
}
