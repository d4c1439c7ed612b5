using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace UIFramework.Controls
{
    /// <summary>
    /// A mask box on a canvas, centred on Position and MaskWidth by MaskHeight, showing DataSource
    /// scaled to its size. A tap selects it (its corner arrows show) or unselects it, a drag moves it,
    /// and its button removes it. While it shows nothing the box is shaded and its button shows.
    /// </summary>
    public class MaskControl : UserControl
    {
        private const double ArrowSize = 12;
        private const double ButtonSize = 32;
        private static readonly Brush EmptyBrush = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));
        private static readonly Brush ClearBrush = new SolidColorBrush(Colors.Transparent);
        private static readonly Brush ChromeBrush = new SolidColorBrush(Colors.White);
        private readonly Grid root = new Grid();
        private readonly Grid content = new Grid();
        private readonly Grid arrows = new Grid();
        private readonly Grid button = new Grid { Name = "RemoveButton", Width = ButtonSize, Height = ButtonSize, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        private double maskWidth;
        private double maskHeight;
        private double sourceWidth;
        private double sourceHeight;
        private Point position;
        private FrameworkElement dataSource;
        private double arrowOpacity;
        private Visibility buttonVisibility = Visibility.Visible;

        public MaskControl()
        {
            foreach (HorizontalAlignment x in new[] { HorizontalAlignment.Left, HorizontalAlignment.Right })
            {
                foreach (VerticalAlignment y in new[] { VerticalAlignment.Top, VerticalAlignment.Bottom })
                {
                    this.arrows.Children.Add(new Grid { Width = ArrowSize, Height = ArrowSize, HorizontalAlignment = x, VerticalAlignment = y, Background = ChromeBrush });
                }
            }
            this.button.Background = ChromeBrush;
            this.root.Children.Add(this.content);
            this.root.Children.Add(this.arrows);
            this.root.Children.Add(this.button);
            this.Content = this.root;
            this.RenderTransform = new CompositeTransform();
            GestureListener listener = GestureService.GetGestureListener(this);
            listener.Tap += this.OnTap;
            listener.DragDelta += this.OnDragDelta;
            this.UpdateChrome();
        }

        /// <summary>
        /// Raised when the user taps the remove button.
        /// </summary>
        public event RoutedEventHandler ButtonClicked;

        /// <summary>
        /// Raised when a tap selects or unselects the mask.
        /// </summary>
        public event RoutedEventHandler SelectChanged;

        /// <summary>
        /// Gets or sets the width of the box.
        /// </summary>
        public double MaskWidth
        {
            get
            {
                return this.maskWidth;
            }
            set
            {
                this.maskWidth = value;
                this.Width = value;
                this.UpdatePlacement();
            }
        }

        /// <summary>
        /// Gets or sets the height of the box.
        /// </summary>
        public double MaskHeight
        {
            get
            {
                return this.maskHeight;
            }
            set
            {
                this.maskHeight = value;
                this.Height = value;
                this.UpdatePlacement();
            }
        }

        /// <summary>
        /// Gets or sets the centre of the box in its canvas's coordinates.
        /// </summary>
        public Point Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
                this.UpdatePlacement();
            }
        }

        /// <summary>
        /// Gets or sets what the box shows, or null. Its size at the time it is set is scaled as the
        /// box is resized later.
        /// </summary>
        public FrameworkElement DataSource
        {
            get
            {
                return this.dataSource;
            }
            set
            {
                this.content.Children.Clear();
                this.dataSource = value;
                if (value != null)
                {
                    this.content.Children.Add(value);
                    this.sourceWidth = this.maskWidth;
                    this.sourceHeight = this.maskHeight;
                }
                this.UpdatePlacement();
                this.UpdateChrome();
            }
        }

        /// <summary>
        /// Gets or sets the opacity of the selection arrows: 0 when the mask is not selected.
        /// </summary>
        public double ArrowOpacity
        {
            get
            {
                return this.arrowOpacity;
            }
            set
            {
                this.arrowOpacity = value;
                this.UpdateChrome();
            }
        }

        /// <summary>
        /// Gets or sets whether the remove button may show; it shows on an empty box, and on a filled
        /// one while it is selected.
        /// </summary>
        public Visibility ButtonVisibility
        {
            get
            {
                return this.buttonVisibility;
            }
            set
            {
                this.buttonVisibility = value;
                this.UpdateChrome();
            }
        }

        /// <summary>
        /// Gets the area the box covers as a bitmap of its size, opaque over the whole box.
        /// </summary>
        public WriteableBitmap GetMaskImage()
        {
            WriteableBitmap bitmap = new WriteableBitmap(Math.Max(1, (int)Math.Round(this.maskWidth)), Math.Max(1, (int)Math.Round(this.maskHeight)));
            Array.Fill(bitmap.Pixels, unchecked((int)0xFF000000));
            return bitmap;
        }

        private void UpdatePlacement()
        {
            Canvas.SetLeft(this, this.position.X - this.maskWidth / 2);
            Canvas.SetTop(this, this.position.Y - this.maskHeight / 2);
            if (this.dataSource != null && this.sourceWidth > 0 && this.sourceHeight > 0)
            {
                this.content.RenderTransformOrigin = new Point(0.5, 0.5);
                this.content.RenderTransform = new CompositeTransform { ScaleX = this.maskWidth / this.sourceWidth, ScaleY = this.maskHeight / this.sourceHeight };
            }
        }

        private void UpdateChrome()
        {
            this.root.Background = this.dataSource == null ? EmptyBrush : ClearBrush;
            this.arrows.Opacity = this.arrowOpacity;
            this.arrows.Visibility = this.arrowOpacity > 0 ? Visibility.Visible : Visibility.Collapsed;
            bool showButton = this.buttonVisibility == Visibility.Visible && (this.dataSource == null || this.arrowOpacity > 0);
            this.button.Visibility = showButton ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTap(object sender, GestureEventArgs e)
        {
            if (e.OriginalSource == this.button)
            {
                if (this.arrowOpacity > 0)
                {
                    // The tap also unselects it, so the page does not keep the removed mask selected.
                    this.ArrowOpacity = 0;
                    Raise(this.SelectChanged);
                }
                Raise(this.ButtonClicked);
                return;
            }
            this.ArrowOpacity = this.arrowOpacity > 0 ? 0 : 1;
            Raise(this.SelectChanged);
        }

        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            this.Position = new Point(this.position.X + e.HorizontalChange, this.position.Y + e.VerticalChange);
        }

        private void Raise(RoutedEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }
    }
}
