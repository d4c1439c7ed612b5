using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIFramework.Controls
{
    /// <summary>
    /// The face detection state, shown from DetectionBegin on: a phone icon while detecting and one
    /// reminder line (detecting, then failed or "shake the phone"). Touches go through it to the photo.
    /// </summary>
    public class FaceDetectingAnimation : UserControl
    {
        private readonly Grid mobile = new Grid { Width = 24, Height = 40, Margin = new Thickness(0, 0, 12, 0) };
        private readonly TextBlock reminder = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public FaceDetectingAnimation()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(this.mobile);
            panel.Children.Add(this.reminder);
            this.Content = panel;
            this.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Gets or sets the brush of the phone icon.
        /// </summary>
        public Brush MobileBrushResource
        {
            get { return this.mobile.Background; }
            set { this.mobile.Background = value; }
        }

        /// <summary>
        /// Gets or sets the line shown while detecting.
        /// </summary>
        public string DetectingReminder { get; set; }

        /// <summary>
        /// Gets or sets the line shown when no face was found.
        /// </summary>
        public string FailedReminder { get; set; }

        /// <summary>
        /// Gets or sets the line shown when faces were found.
        /// </summary>
        public string ShakePhoneReminder { get; set; }

        /// <summary>
        /// Gets whether detection is running.
        /// </summary>
        public bool IsFaceDetecting { get; private set; }

        /// <summary>
        /// Gets whether the state is still changing; false once detection has succeeded or failed.
        /// </summary>
        public bool IsAnimationRunning { get; private set; }

        /// <summary>
        /// Shows that detection has begun.
        /// </summary>
        public void DetectionBegin()
        {
            this.IsFaceDetecting = true;
            this.IsAnimationRunning = true;
            this.reminder.Text = this.DetectingReminder;
            this.mobile.Visibility = Visibility.Visible;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows that no face was found.
        /// </summary>
        public void DetectionFail()
        {
            this.Settle(this.FailedReminder);
        }

        /// <summary>
        /// Shows that faces were found.
        /// </summary>
        public void DetectionSuccess()
        {
            this.Settle(this.ShakePhoneReminder);
        }

        private void Settle(string text)
        {
            this.IsFaceDetecting = false;
            this.IsAnimationRunning = false;
            this.reminder.Text = text;
            this.mobile.Visibility = Visibility.Collapsed;
        }
    }
}
