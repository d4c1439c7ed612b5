// Stand-in for Silverlight's basic controls: Border, Control, ContentControl, UserControl, buttons, text and Image.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum TextWrapping
    {
        Wrap,
        NoWrap
    }

    /// <summary>
    /// Holds one optional visual child laid out in its whole box (the shared part of Border, Control and UserControl).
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
    }

    public class Border : SingleChildElement
    {
        public UIElement Child
        {
            get { return this.VisualChild; }
            set { this.VisualChild = value; }
        }

        public Brush Background { get; set; }
    }

    public class Control : SingleChildElement
    {
        public Brush Background { get; set; }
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
                this.content = value;
                this.VisualChild = value as UIElement ?? (value == null ? null : new TextBlock { Text = value.ToString() });
            }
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
        /// What a tap on the button does (the host's hit testing calls PerformClick).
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
            this.OnClick();
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            this.Text = string.Empty;
        }

        public string Text { get; set; }

        public TextWrapping TextWrapping { get; set; }

        /// <summary>
        /// Rough text size at the phone's normal font: 8 pixels a character, 20 a line.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            string[] lines = (this.Text ?? string.Empty).Split('\n');
            double width = 0;
            foreach (var line in lines)
            {
                width = Math.Max(width, line.Length * 8);
            }

            return new Size(width, lines.Length * 20);
        }
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            this.Text = string.Empty;
        }

        public string Text { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Max(1, this.Text.Length) * 8, 30);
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
            bool wOpen = double.IsInfinity(room.Width);
            bool hOpen = double.IsInfinity(room.Height);
            if (natural.Width <= 0 || natural.Height <= 0 || this.Stretch == Stretch.None || (wOpen && hOpen))
            {
                return natural;
            }

            if (this.Stretch == Stretch.Fill && !wOpen && !hOpen)
            {
                return room;
            }

            double sx = room.Width / natural.Width;
            double sy = room.Height / natural.Height;
            double s = wOpen ? sy : hOpen ? sx : this.Stretch == Stretch.UniformToFill ? Math.Max(sx, sy) : Math.Min(sx, sy);
            return new Size(natural.Width * s, natural.Height * s);
        }
    }
}
