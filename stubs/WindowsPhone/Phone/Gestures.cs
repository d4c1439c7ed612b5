// Stand-in for the Windows Phone toolkit's gesture listener (GestureService, GestureListener and its event args) and GetVisualAncestors.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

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
        /// Raises a gesture on the listeners of the element and then of its ancestors, until one marks it handled.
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

        /// <summary>
        /// Maps the element's coordinates to the screen's (the root's): each element to its parent, up to the root.
        /// </summary>
        internal static Matrix ToScreen(UIElement element)
        {
            var m = Matrix.Identity;
            for (UIElement e = element; e != null; e = e.VisualParent)
            {
                m = Matrix.Multiply(m, Matrix.ElementToParent(e));
            }

            return m;
        }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> Hold;

        public event EventHandler<DragStartedGestureEventArgs> DragStarted;

        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;

        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;

        public event EventHandler<PinchGestureEventArgs> PinchDelta;

        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        internal EventHandler<GestureEventArgs> TapHandler => this.Tap;

        internal EventHandler<GestureEventArgs> HoldHandler => this.Hold;

        internal EventHandler<DragStartedGestureEventArgs> DragStartedHandler => this.DragStarted;

        internal EventHandler<DragDeltaGestureEventArgs> DragDeltaHandler => this.DragDelta;

        internal EventHandler<DragCompletedGestureEventArgs> DragCompletedHandler => this.DragCompleted;

        internal EventHandler<PinchStartedGestureEventArgs> PinchStartedHandler => this.PinchStarted;

        internal EventHandler<PinchGestureEventArgs> PinchDeltaHandler => this.PinchDelta;

        internal EventHandler<PinchGestureEventArgs> PinchCompletedHandler => this.PinchCompleted;
    }

    public class GestureEventArgs : EventArgs
    {
        internal GestureEventArgs(Point screen)
        {
            this.Screen = screen;
        }

        public object OriginalSource { get; internal set; }

        public bool Handled { get; set; }

        internal Point Screen { get; private set; }

        /// <summary>
        /// Where the finger is, in the element's coordinates (the screen's when null).
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            Matrix? toElement = relativeTo == null ? Matrix.Identity : GestureService.ToScreen(relativeTo).Invert();
            return toElement.HasValue ? toElement.Value.Transform(this.Screen) : this.Screen;
        }
    }

    public class DragStartedGestureEventArgs : GestureEventArgs
    {
        internal DragStartedGestureEventArgs(Point screen)
            : base(screen)
        {
        }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        internal DragDeltaGestureEventArgs(Point screen, double dx, double dy)
            : base(screen)
        {
            this.HorizontalChange = dx;
            this.VerticalChange = dy;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }
    }

    public class DragCompletedGestureEventArgs : DragDeltaGestureEventArgs
    {
        internal DragCompletedGestureEventArgs(Point screen, double dx, double dy)
            : base(screen, dx, dy)
        {
        }
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs
    {
        internal PinchStartedGestureEventArgs(Point screen)
            : base(screen)
        {
        }
    }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        internal PinchGestureEventArgs(Point screen, double ratio, double angle)
            : base(screen)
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
