using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using UIFramework.Common;

namespace UIFramework.Controls
{
    using UIFramework.Photo;

    /// <summary>
    /// The recent photos, three a row: a tap on one raises Selected, a hold raises Deleted. With no
    /// photo it shows the app's strings recent_empty_msg1 and recent_empty_msg2.
    /// </summary>
    public class PhotoListPanel : UserControl
    {
        private const int Columns = 3;
        private const double ItemSize = 140;
        private readonly StackPanel rows = new StackPanel();
        private IEnumerable<Photo> itemSource;

        public PhotoListPanel()
        {
            this.Content = this.rows;
        }

        /// <summary>
        /// Raised when the user taps a photo; SelectedPhoto holds it.
        /// </summary>
        public event EventHandler Selected;

        /// <summary>
        /// Raised when the user holds a photo to delete it; DeletePhoto holds it.
        /// </summary>
        public event EventHandler Deleted;

        /// <summary>
        /// Gets the photo last tapped.
        /// </summary>
        public Photo SelectedPhoto { get; private set; }

        /// <summary>
        /// Gets the photo last held.
        /// </summary>
        public Photo DeletePhoto { get; private set; }

        /// <summary>
        /// Gets or sets the photos shown; each set shows them anew.
        /// </summary>
        public IEnumerable<Photo> ItemSource
        {
            get
            {
                return this.itemSource;
            }
            set
            {
                this.itemSource = value;
                this.Refresh();
            }
        }

        private void Refresh()
        {
            this.rows.Children.Clear();
            StackPanel row = null;
            int index = 0;
            foreach (Photo photo in this.itemSource ?? new Photo[0])
            {
                if (index % Columns == 0)
                {
                    row = new StackPanel { Orientation = Orientation.Horizontal };
                    this.rows.Children.Add(row);
                }
                Image image = new Image
                {
                    Name = "RecentPhoto" + index,
                    Width = ItemSize,
                    Height = ItemSize,
                    Margin = new Thickness(4),
                    Stretch = Stretch.UniformToFill,
                    Source = photo.Thumbnail
                };
                Photo item = photo;
                GestureListener listener = GestureService.GetGestureListener(image);
                listener.Tap += (sender, e) =>
                {
                    this.SelectedPhoto = item;
                    Raise(this.Selected);
                };
                listener.Hold += (sender, e) =>
                {
                    this.DeletePhoto = item;
                    Raise(this.Deleted);
                };
                row.Children.Add(image);
                index++;
            }
            if (index == 0)
            {
                this.rows.Children.Add(new TextBlock { Text = AppStrings.Get("recent_empty_msg1") });
                this.rows.Children.Add(new TextBlock { Text = AppStrings.Get("recent_empty_msg2") });
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
