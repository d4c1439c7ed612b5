// Stand-in for the Windows Phone toolkit's gesture listener (GestureService, GestureListener and its event args) and GetVisualAncestors.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public static class GestureService
    {
        private static readonly ConditionalWeakTable<DependencyObject, GestureListener> Listeners = new ConditionalWeakTable<DependencyObject, GestureListener>();

        /// <summary>
        /// The element's listener, made on first use.
        /// </summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            return Listeners.GetValue(obj, o => new GestureListener());
        }

        /// <summary>
        /// Sets the listener (the XAML property element GestureService.GestureListener).
        /// </summary>
        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            Listeners.AddOrUpdate(obj, value);
        }

        /// <summary>
        /// Raises a gesture on the listeners of the element and then of its ancestors (the sender is the listener's element),
        /// until one marks it handled.
        /// </summary>
        internal static void Route<T>(UIElement source, T args, Func<GestureListener, EventHandler<T>> handler)
            where T : GestureEventArgs
        {
            args.OriginalSource = source;
            for (UIElement e = source; e != null && !args.Handled; e = e.VisualParent)
            {
                GestureListener listener;
                if (Listeners.TryGetValue(e, out listener) && handler(listener) != null)
                {
                    handler(listener)(e, args);
                }
            }
        }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> Hold;

        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;

        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;

        public event EventHandler<PinchGestureEventArgs> PinchDelta;

        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        internal EventHandler<GestureEventArgs> TapHandler => this.Tap;

        internal EventHandler<GestureEventArgs> HoldHandler => this.Hold;

        internal EventHandler<DragDeltaGestureEventArgs> DragDeltaHandler => this.DragDelta;

        internal EventHandler<PinchStartedGestureEventArgs> PinchStartedHandler => this.PinchStarted;

        internal EventHandler<PinchGestureEventArgs> PinchDeltaHandler => this.PinchDelta;

        internal EventHandler<PinchGestureEventArgs> PinchCompletedHandler => this.PinchCompleted;
    }

    public class GestureEventArgs : EventArgs
    {
        internal GestureEventArgs()
        {
        }

        /// <summary>
        /// The element the finger touched.
        /// </summary>
        public object OriginalSource { get; internal set; }

        public bool Handled { get; set; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        internal DragDeltaGestureEventArgs(double dx, double dy)
        {
            this.HorizontalChange = dx;
            this.VerticalChange = dy;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs
    {
        internal PinchStartedGestureEventArgs()
        {
        }
    }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        internal PinchGestureEventArgs(double ratio, double angle)
        {
            this.DistanceRatio = ratio;
            this.TotalAngleDelta = angle;
        }

        public double DistanceRatio { get; private set; }

        public double TotalAngleDelta { get; private set; }
    }

    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The element's visual parent, its parent, and so on up to the root.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            for (UIElement e = node.VisualParent; e != null; e = e.VisualParent)
            {
                if (e is FrameworkElement)
                {
                    yield return (FrameworkElement)e;
                }
            }
        }
    }
}
