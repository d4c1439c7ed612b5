using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIFramework.Controls
{
    /// <summary>
    /// Where a MessageControl's message slides in from.
    /// </summary>
    public enum MovingOrientation
    {
        Left,
        Up
    }

    /// <summary>
    /// A short message over the page: Show() shows Text for a while, then hides it and raises
    /// StoryCompleted.
    /// </summary>
    public class MessageControl : UserControl
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(1.5);
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) };
        private Timer story;

        public MessageControl()
        {
            Grid panel = new Grid { Background = new SolidColorBrush(Color.FromArgb(204, 0, 0, 0)) };
            panel.Children.Add(this.text);
            this.Content = panel;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Raised when a shown message has gone.
        /// </summary>
        public event EventHandler StoryCompleted;

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Text
        {
            get { return this.text.Text; }
            set { this.text.Text = value; }
        }

        /// <summary>
        /// Gets or sets where the message slides in from.
        /// </summary>
        public MovingOrientation msgMovingOrientation { get; set; }

        /// <summary>
        /// Shows the message; it goes after a while.
        /// </summary>
        public void Show()
        {
            this.Visibility = Visibility.Visible;
            this.story = new Timer(state => this.Dispatcher.BeginInvoke(() =>
            {
                this.Visibility = Visibility.Collapsed;
                EventHandler handler = this.StoryCompleted;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }), null, ShowTime, Timeout.InfiniteTimeSpan);
        }
    }
}
