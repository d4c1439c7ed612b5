// Stand-in for Silverlight's UIElement: the visual tree, visibility, transforms and the two-pass layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace System.Windows
{
    public partial class UIElement : DependencyObject
    {
        private static readonly UIElement[] NoChildren = new UIElement[0];
        private static bool inLayoutUpdated;
        private static int layoutChanges;
        private Size? lastRoom;
        private Rect? lastSlot;
        private bool arranged;

        public UIElement()
        {
            this.IsHitTestVisible = true;
            this.Opacity = 1.0;
        }

        /// <summary>
        /// The element's visual children in drawing order (stand-in API for the renderer and hit testing).
        /// </summary>
        public virtual IEnumerable<UIElement> VisualChildren
        {
            get { return NoChildren; }
        }

        /// <summary>
        /// The element that holds this one in the visual tree, or null.
        /// </summary>
        public UIElement VisualParent { get; private set; }

        /// <summary>
        /// Arranged top-left relative to VisualParent, before RenderTransform.
        /// </summary>
        public Point VisualOffset { get; private set; }

        public Visibility Visibility { get; set; }

        public double Opacity { get; set; }

        public bool IsHitTestVisible { get; set; }

        public Transform RenderTransform { get; set; }

        public Point RenderTransformOrigin { get; set; }

        public Size DesiredSize { get; private set; }

        public Size RenderSize { get; private set; }

        internal bool IsLive { get; private set; }

        public void Measure(Size availableSize)
        {
            this.lastRoom = availableSize;
            this.DesiredSize = this.Visibility == Visibility.Collapsed ? new Size(0, 0) : this.MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            this.lastSlot = finalRect;
            Point offset = new Point(finalRect.X, finalRect.Y);
            Size size = this.Visibility == Visibility.Collapsed ? new Size(0, 0) : this.ArrangeCore(finalRect, out offset);
            if (size != this.RenderSize || offset != this.VisualOffset || !this.arranged)
            {
                layoutChanges++;
            }

            this.arranged = true;
            this.RenderSize = size;
            this.VisualOffset = offset;
        }

        /// <summary>
        /// Lays the whole tree out from its root (at the root's own Width/Height, else the room it had last time, else
        /// its content's size); when any element moved or resized, raises LayoutUpdated on every element (not re-entrantly).
        /// </summary>
        public void UpdateLayout()
        {
            UIElement root = this;
            while (root.VisualParent != null)
            {
                root = root.VisualParent;
            }

            var fe = root as FrameworkElement;
            Size room = root.lastRoom ?? new Size(double.PositiveInfinity, double.PositiveInfinity);
            double w = fe != null && !double.IsNaN(fe.Width) ? fe.Width : room.Width;
            double h = fe != null && !double.IsNaN(fe.Height) ? fe.Height : room.Height;
            int before = layoutChanges;
            root.Measure(new Size(w, h));
            Rect slot = fe != null && !double.IsNaN(fe.Width) && !double.IsNaN(fe.Height) ? new Rect(0, 0, w, h)
                : root.lastSlot ?? new Rect(0, 0, double.IsInfinity(w) ? root.DesiredSize.Width : w, double.IsInfinity(h) ? root.DesiredSize.Height : h);
            root.Arrange(slot);
            if (inLayoutUpdated || layoutChanges == before)
            {
                return;
            }

            inLayoutUpdated = true;
            try
            {
                root.RaiseLayoutUpdated();
            }
            finally
            {
                inLayoutUpdated = false;
            }
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size(0, 0);
        }

        internal virtual Size ArrangeCore(Rect finalRect, out Point offset)
        {
            offset = new Point(finalRect.X, finalRect.Y);
            return new Size(finalRect.Width, finalRect.Height);
        }

        internal virtual void RaiseLayoutUpdated()
        {
            foreach (var child in this.VisualChildren.ToList())
            {
                child.RaiseLayoutUpdated();
            }
        }

        /// <summary>
        /// Hooks a child under this element; raises Loaded on it when this element is in the live tree.
        /// </summary>
        internal void AddVisualChild(UIElement child)
        {
            if (child == null)
            {
                return;
            }

            if (child.VisualParent != null && child.VisualParent != this)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }

            child.VisualParent = this;
            if (this.IsLive)
            {
                child.SetLive(true);
            }
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || child.VisualParent != this)
            {
                return;
            }

            child.VisualParent = null;
            child.SetLive(false);
        }

        /// <summary>
        /// Marks a subtree as joined to (or left) the visual root; Loaded/Unloaded are queued on the dispatcher as on the phone.
        /// </summary>
        internal void SetLive(bool live)
        {
            if (this.IsLive == live)
            {
                return;
            }

            this.IsLive = live;
            foreach (var child in this.VisualChildren.ToList())
            {
                child.SetLive(live);
            }

            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.IsLive == live)
                {
                    this.OnLiveChanged(live);
                }
            });
        }

        internal virtual void OnLiveChanged(bool live)
        {
        }
    }
}
