// Stand-in for the phone's shell around one app: launches it and hands it the user's touches, keys, sensors and lifetime events.
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ShakeGestures;

namespace WindowsPhone.Host
{
    /// <summary>
    /// One launched app. Each input runs on the calling thread (the UI thread) and then pumps the dispatcher until the app is idle.
    /// Touches: a named element is touched at its centre, on the topmost element of its subtree found there (else itself);
    /// a screen point on the topmost element there. An element is found there when it and its ancestors are Visible and
    /// IsHitTestVisible and it draws there (no visual children, or a Background). Nothing is touched when nothing is found.
    /// A tap raises the gesture listeners' Tap on the element (as OriginalSource), then on its ancestors until one sets
    /// Handled, then Click on the nearest enabled button (ButtonBase) among the element and its ancestors. Hold, drag and
    /// pinch go the same way to the listeners only: Hold; one DragDelta; PinchStarted, one PinchDelta, PinchCompleted.
    /// </summary>
    public sealed class Phone
    {
        private Phone()
        {
            this.QuietTime = TimeSpan.FromMilliseconds(150);
        }

        public Application App { get; private set; }

        public PhoneApplicationFrame Frame { get; private set; }

        public PhoneApplicationPage Page
        {
            get { return this.Frame.Content as PhoneApplicationPage; }
        }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// How long Pump waits for work from other threads (web replies, workers) before it counts the app idle.
        /// </summary>
        public TimeSpan QuietTime { get; set; }

        /// <summary>
        /// Starts the app as the phone does: creates appType (its App.xaml and frame), raises Launching, navigates the frame to
        /// firstPageUri (e.g. "/MainPage.xaml" or "/MainPage.xaml?token=x.jpg") and pumps.
        /// </summary>
        public static Phone Launch(Type appType, string firstPageUri)
        {
            PhoneApplicationService.Current = null;
            PhoneApplicationFrame.Last = null;
            ShakeGesturesHelper.Instance = new ShakeGesturesHelper();
            PhotoChooserTask.Pending = false;
            IsolatedStorageSettings.Reload();
            var phone = new Phone();
            try
            {
                phone.App = (Application)Activator.CreateInstance(appType);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            phone.Frame = PhoneApplicationFrame.Last;
            if (phone.Frame == null)
            {
                throw new InvalidOperationException(appType + " made no PhoneApplicationFrame.");
            }

            if (PhoneApplicationService.Current != null)
            {
                PhoneApplicationService.Current.RaiseLaunching();
            }

            phone.Frame.Navigate(new Uri(firstPageUri, UriKind.Relative));
            phone.Pump();
            return phone;
        }

        /// <summary>
        /// The next PhotoChooserTask answers with this file (one queued file per Show; none queued: Cancel).
        /// </summary>
        public static void QueuePhoto(string path)
        {
            PhotoChooserTask.Queued.Enqueue(Path.GetFullPath(path));
        }

        /// <summary>
        /// Runs queued work until the app is idle; an exception the app's UnhandledException does not handle is thrown here.
        /// </summary>
        public void Pump()
        {
            while (true)
            {
                try
                {
                    Deployment.Current.Dispatcher.RunUntilIdle(this.QuietTime);
                    return;
                }
                catch (Exception ex)
                {
                    if (this.App == null || !this.App.RaiseUnhandledException(ex))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The first element named so in the current page's visual tree (user controls' insides included).
        /// </summary>
        public FrameworkElement Find(string name)
        {
            var found = Descendants(this.Page).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
            if (found == null)
            {
                throw new ArgumentException("No element named " + name + " on " + this.Page.GetType().Name);
            }

            return found;
        }

        public bool Tap(string name)
        {
            return this.Touch(name, TapAt);
        }

        public bool Tap(double x, double y)
        {
            return this.Touch(new Point(x, y), TapAt);
        }

        public bool Hold(string name)
        {
            return this.Touch(name, HoldAt);
        }

        public bool Hold(double x, double y)
        {
            return this.Touch(new Point(x, y), HoldAt);
        }

        public bool Drag(string name, double dx, double dy)
        {
            return this.Touch(name, hit => GestureService.Route(hit, new DragDeltaGestureEventArgs(dx, dy), l => l.DragDeltaHandler));
        }

        public bool Drag(double x, double y, double dx, double dy)
        {
            return this.Touch(new Point(x, y), hit => GestureService.Route(hit, new DragDeltaGestureEventArgs(dx, dy), l => l.DragDeltaHandler));
        }

        /// <summary>
        /// Two fingers around the point: their distance changes by ratio and their line turns by angle degrees.
        /// </summary>
        public bool Pinch(double x, double y, double ratio, double angle)
        {
            return this.Touch(new Point(x, y), hit =>
            {
                GestureService.Route(hit, new PinchStartedGestureEventArgs(), l => l.PinchStartedHandler);
                GestureService.Route(hit, new PinchGestureEventArgs(ratio, angle), l => l.PinchDeltaHandler);
                GestureService.Route(hit, new PinchGestureEventArgs(ratio, angle), l => l.PinchCompletedHandler);
            });
        }

        public void Type(string name, string text)
        {
            ((TextBox)this.Find(name)).Text = text;
            this.Pump();
        }

        /// <summary>
        /// Flicks a LoopingSelector by steps items (negative: back).
        /// </summary>
        public void Select(string name, int steps)
        {
            ((LoopingSelector)this.Find(name)).Step(steps);
            this.Pump();
        }

        public void Shake(ShakeType type)
        {
            ShakeGesturesHelper.Instance.Shake(type);
            this.Pump();
        }

        /// <summary>
        /// Turns the phone; a page that supports the orientation turns with it (OnOrientationChanged, screen 800x480 in landscape).
        /// </summary>
        public void Rotate(PageOrientation orientation)
        {
            this.Frame.DeviceOrientation = orientation;
            this.Frame.ShowPage(this.Page);
            this.Pump();
        }

        /// <summary>
        /// The back key: BackKeyPress; unless cancelled, back to the previous page, or on the first page the app closes.
        /// </summary>
        public void Back()
        {
            if (!this.Page.RaiseBackKeyPress())
            {
                if (!this.Frame.Service.CanGoBack)
                {
                    this.Close();
                    return;
                }

                this.Frame.Service.GoBack();
            }

            this.Pump();
        }

        public void Deactivate()
        {
            this.Frame.Service.Leave(NavigationMode.New);
            if (PhoneApplicationService.Current != null)
            {
                PhoneApplicationService.Current.RaiseDeactivated();
            }

            this.Pump();
        }

        public void Activate()
        {
            if (PhoneApplicationService.Current != null)
            {
                PhoneApplicationService.Current.RaiseActivated();
            }

            this.Frame.Service.Return();
            this.Pump();
        }

        public void Close()
        {
            this.Frame.Service.Leave(NavigationMode.Back);
            if (PhoneApplicationService.Current != null)
            {
                PhoneApplicationService.Current.RaiseClosing();
            }

            this.IsClosed = true;
            this.Pump();
        }

        /// <summary>
        /// The current page's tree, one element a line: type, #name, screen position and size, state and texts.
        /// </summary>
        public string Dump()
        {
            var page = this.Page;
            var sb = new StringBuilder();
            sb.AppendLine(page.GetType().FullName + " " + this.Frame.Service.CurrentSource + " " + page.Orientation + " " + this.Frame.Width + "x" + this.Frame.Height);
            DumpTree(sb, page, 1);
            return sb.ToString();
        }

        private static void DumpTree(StringBuilder sb, UIElement e, int depth)
        {
            var fe = e as FrameworkElement;
            Point at = ToScreen(e).Transform(new Point(0, 0));
            sb.Append(new string(' ', depth * 2)).Append(e.GetType().Name);
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
            {
                sb.Append(" #").Append(fe.Name);
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, " ({0:0},{1:0} {2:0}x{3:0})", at.X, at.Y, e.RenderSize.Width, e.RenderSize.Height);
            if (e.Visibility != Visibility.Visible)
            {
                sb.AppendLine(" collapsed");
                return;
            }

            sb.Append(e.Opacity == 0 ? " transparent" : string.Empty).Append(e.IsHitTestVisible ? string.Empty : " no-hit");
            var ct = e.RenderTransform as CompositeTransform;
            if (ct != null && (ct.Rotation != 0 || ct.ScaleX != 1 || ct.ScaleY != 1))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, " rotation={0:0.#} scale={1:0.##}x{2:0.##}", ct.Rotation, ct.ScaleX, ct.ScaleY);
            }

            foreach (string name in new[] { "Text", "Content", "Source" })
            {
                object value = Prop(e, name);
                if (value is string && (string)value != string.Empty)
                {
                    sb.Append(" " + name + "=\"" + value + "\"");
                }
                else if (value is ImageSource)
                {
                    var uri = Prop(value, "UriSource") as Uri;
                    sb.Append(" Source=" + (uri != null ? uri.OriginalString : "bitmap " + Prop(value, "PixelWidth") + "x" + Prop(value, "PixelHeight")));
                }
            }

            var browser = e as WebBrowser;
            if (browser != null)
            {
                sb.Append(" page=" + browser.Source + " text=\"" + browser.PageText + "\"");
            }

            var selector = e as LoopingSelector;
            if (selector != null && selector.DataSource != null && selector.DataSource.SelectedItem != null)
            {
                object item = selector.DataSource.SelectedItem;
                sb.Append(" selected=" + (Prop(item, "Name") ?? item));
            }

            sb.AppendLine();
            foreach (var child in e.VisualChildren)
            {
                DumpTree(sb, child, depth + 1);
            }
        }

        private static object Prop(object o, string name)
        {
            var p = o.GetType().GetProperties().FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
            return p == null ? null : p.GetValue(o);
        }

        private static System.Collections.Generic.IEnumerable<UIElement> Descendants(UIElement e)
        {
            yield return e;
            foreach (var child in e.VisualChildren)
            {
                foreach (var d in Descendants(child))
                {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// Maps the element's coordinates to the screen's (the root's): each element to its parent, up to the root.
        /// </summary>
        private static Matrix ToScreen(UIElement element)
        {
            var m = Matrix.Identity;
            for (UIElement e = element; e != null; e = e.VisualParent)
            {
                m = Matrix.Multiply(m, Matrix.ElementToParent(e));
            }

            return m;
        }

        private static void HoldAt(UIElement hit)
        {
            GestureService.Route(hit, new GestureEventArgs(), l => l.HoldHandler);
        }

        private static void TapAt(UIElement hit)
        {
            UIElement button = hit;
            while (button != null && !(button is ButtonBase))
            {
                button = button.VisualParent;
            }

            GestureService.Route(hit, new GestureEventArgs(), l => l.TapHandler);
            if (button != null)
            {
                ((ButtonBase)button).PerformClick();
            }
        }

        private bool Touch(string name, Action<UIElement> gesture)
        {
            var target = this.Find(name);
            for (UIElement e = target; e != null; e = e.VisualParent)
            {
                if (e.Visibility != Visibility.Visible || !e.IsHitTestVisible)
                {
                    return false;
                }
            }

            var parentToScreen = target.VisualParent == null ? Matrix.Identity : ToScreen(target.VisualParent);
            Point centre = ToScreen(target).Transform(new Point(target.RenderSize.Width / 2, target.RenderSize.Height / 2));
            gesture(HitTest(target, parentToScreen, centre) ?? target);
            this.Pump();
            return true;
        }

        private bool Touch(Point p, Action<UIElement> gesture)
        {
            var hit = HitTest(this.Frame, Matrix.Identity, p);
            if (hit != null)
            {
                gesture(hit);
            }

            this.Pump();
            return hit != null;
        }

        private static UIElement HitTest(UIElement e, Matrix parentToScreen, Point p)
        {
            if (e.Visibility != Visibility.Visible || !e.IsHitTestVisible)
            {
                return null;
            }

            Matrix toScreen = Matrix.Multiply(Matrix.ElementToParent(e), parentToScreen);
            foreach (var child in e.VisualChildren.Reverse())
            {
                var hit = HitTest(child, toScreen, p);
                if (hit != null)
                {
                    return hit;
                }
            }

            Matrix? toLocal = toScreen.Invert();
            Point local = toLocal.HasValue ? toLocal.Value.Transform(p) : new Point(-1, -1);
            bool inside = local.X >= 0 && local.Y >= 0 && local.X < e.RenderSize.Width && local.Y < e.RenderSize.Height;
            return inside && (!e.VisualChildren.Any() || Prop(e, "Background") != null) ? e : null;
        }
    }
}
