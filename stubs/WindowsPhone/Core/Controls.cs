// Stand-in for Silverlight's basic controls: Border, Control, ContentControl, UserControl, buttons, text and Image.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public enum TextWrapping
    {
        Wrap,
        NoWrap
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Lays out one optional child inside a padding (the shared part of Border, ContentControl and UserControl).
    /// </summary>
    public abstract class SingleChildElement : FrameworkElement
    {
        private UIElement child;

        public override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (this.child != null)
                {
                    yield return this.child;
                }
            }
        }

        internal abstract Thickness Inset { get; }

        internal UIElement VisualChild
        {
            get
            {
                return this.child;
            }

            set
            {
                this.RemoveVisualChild(this.child);
                this.child = value;
                this.AddVisualChild(value);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var t = this.Inset;
            if (this.child == null)
            {
                return new Size(t.Left + t.Right, t.Top + t.Bottom);
            }

            this.child.Measure(new Size(Math.Max(0, availableSize.Width - t.Left - t.Right), Math.Max(0, availableSize.Height - t.Top - t.Bottom)));
            return new Size(this.child.DesiredSize.Width + t.Left + t.Right, this.child.DesiredSize.Height + t.Top + t.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var t = this.Inset;
            if (this.child != null)
            {
                this.child.Arrange(new Rect(t.Left, t.Top, Math.Max(0, finalSize.Width - t.Left - t.Right), Math.Max(0, finalSize.Height - t.Top - t.Bottom)));
            }

            return finalSize;
        }
    }

    public class Border : SingleChildElement
    {
        public UIElement Child
        {
            get { return this.VisualChild; }
            set { this.VisualChild = value; }
        }

        public Brush Background { get; set; }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public Thickness Padding { get; set; }

        internal override Thickness Inset
        {
            get { return Add(this.BorderThickness, this.Padding); }
        }

        internal static Thickness Add(Thickness a, Thickness b)
        {
            return new Thickness(a.Left + b.Left, a.Top + b.Top, a.Right + b.Right, a.Bottom + b.Bottom);
        }
    }

    public class Control : SingleChildElement
    {
        private bool isEnabled = true;

        public Control()
        {
            this.FontSize = 20;
        }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public Brush Background { get; set; }

        public Brush Foreground { get; set; }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public Thickness Padding { get; set; }

        public double FontSize { get; set; }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    if (this.IsEnabledChanged != null)
                    {
                        this.IsEnabledChanged(this, new DependencyPropertyChangedEventArgs(null, !value, value));
                    }
                }
            }
        }

        internal override Thickness Inset
        {
            get { return Border.Add(this.BorderThickness, this.Padding); }
        }

        public bool Focus()
        {
            return this.IsEnabled;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        /// <summary>
        /// An element is shown as it is; anything else as the text of a TextBlock.
        /// </summary>
        public object Content
        {
            get
            {
                return this.content;
            }

            set
            {
                object old = this.content;
                this.content = value;
                this.VisualChild = value as UIElement ?? (value == null ? null : new TextBlock { Text = value.ToString() });
                this.OnContentChanged(old, value);
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return this.VisualChild; }
            set { this.VisualChild = value; }
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// What a tap on the button does (the host's hit testing calls it).
        /// </summary>
        protected virtual void OnClick()
        {
            if (this.Click != null)
            {
                this.Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal void PerformClick()
        {
            if (this.IsEnabled)
            {
                this.OnClick();
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            this.FontSize = 20;
            this.Text = string.Empty;
        }

        public string Text { get; set; }

        public double FontSize { get; set; }

        public Brush Foreground { get; set; }

        public TextWrapping TextWrapping { get; set; }

        /// <summary>
        /// Rough text size: 0.4 em per character, one em per line.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            string[] lines = (this.Text ?? string.Empty).Split('\n');
            double width = 0;
            foreach (var line in lines)
            {
                width = Math.Max(width, line.Length * this.FontSize * 0.4);
            }

            return new Size(width, lines.Length * this.FontSize);
        }
    }

    public class TextBox : Control
    {
        private string text = string.Empty;

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                value = value ?? string.Empty;
                if (this.text != value)
                {
                    this.text = value;
                    if (this.TextChanged != null)
                    {
                        this.TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
                    }
                }
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var t = this.Inset;
            return new Size(Math.Max(1, this.text.Length) * this.FontSize * 0.4 + t.Left + t.Right, this.FontSize * 1.5 + t.Top + t.Bottom);
        }
    }

    public class Image : FrameworkElement
    {
        public Image()
        {
            this.Stretch = Stretch.Uniform;
        }

        public ImageSource Source { get; set; }

        public Stretch Stretch { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            return this.Fit(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return this.Fit(finalSize);
        }

        /// <summary>
        /// The source's pixel size scaled into the room per Stretch (an unbounded side does not limit).
        /// </summary>
        private Size Fit(Size room)
        {
            Size natural = this.Source == null ? new Size(0, 0) : this.Source.PixelSize;
            if (natural.Width <= 0 || natural.Height <= 0 || this.Stretch == Stretch.None)
            {
                return natural;
            }

            bool wOpen = double.IsInfinity(room.Width);
            bool hOpen = double.IsInfinity(room.Height);
            if (wOpen && hOpen)
            {
                return natural;
            }

            double sx = wOpen ? double.NaN : room.Width / natural.Width;
            double sy = hOpen ? double.NaN : room.Height / natural.Height;
            if (this.Stretch == Stretch.Fill && !wOpen && !hOpen)
            {
                return room;
            }

            double s = wOpen ? sy : hOpen ? sx : this.Stretch == Stretch.UniformToFill ? Math.Max(sx, sy) : Math.Min(sx, sy);
            return new Size(natural.Width * s, natural.Height * s);
        }
    }
}

namespace System.Windows
{
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);
}
