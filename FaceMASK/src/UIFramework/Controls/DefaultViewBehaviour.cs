using System;
using System.Collections.Generic;
using System.Windows;

namespace UIFramework.Controls
{
    /// <summary>
    /// The default view of the photo its parent shows: the part holding every face, in fractions
    /// of the photo's size. ResetZoom returns the parent to that view unzoomed.
    /// </summary>
    public class DefaultViewBehaviour : FrameworkElement
    {
        public DefaultViewBehaviour()
        {
            this.Visibility = Visibility.Collapsed;
            this.DefaultView = new Rect(0, 0, 1, 1);
        }

        /// <summary>
        /// Gets the part of the photo holding every face, or the whole photo when there is none.
        /// </summary>
        public Rect DefaultView { get; private set; }

        /// <summary>
        /// Sets the default view to the union of the faces' rectangles.
        /// </summary>
        public void SetDefaultView(IEnumerable<Rect> faces)
        {
            double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
            foreach (Rect face in faces)
            {
                left = Math.Min(left, face.X);
                top = Math.Min(top, face.Y);
                right = Math.Max(right, face.X + face.Width);
                bottom = Math.Max(bottom, face.Y + face.Height);
            }
            this.DefaultView = left > right ? new Rect(0, 0, 1, 1) : new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Takes any zoom off the parent.
        /// </summary>
        public void ResetZoom()
        {
            UIElement target = this.Parent as UIElement;
            if (target != null)
            {
                target.RenderTransform = null;
            }
        }
    }
}
