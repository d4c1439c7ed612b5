// Stand-in for Silverlight's page navigation (System.Windows.Navigation): page URIs to pages, back stack, navigation events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Silverlight's enum also has Forward and Refresh, but this stub produces only New and Back.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            this.Content = content;
            this.Uri = uri;
            this.NavigationMode = mode;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            this.QueryString = new Dictionary<string, string>();
            string s = uri == null ? string.Empty : uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0)
            {
                return;
            }

            foreach (string pair in s.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                this.QueryString[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>
    /// Navigates one frame between pages. Navigate and GoBack are queued on the dispatcher, as on the phone.
    /// </summary>
    public sealed class NavigationService
    {
        internal static readonly Uri External = new Uri("app://external/");
        private readonly PhoneApplicationFrame frame;
        private readonly List<KeyValuePair<Uri, PhoneApplicationPage>> backStack = new List<KeyValuePair<Uri, PhoneApplicationPage>>();

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        /// <summary>
        /// Only this event and NavigationFailed exist here. Silverlight's cancellable Navigating
        /// event is never raised, and the back stack can't be read or trimmed as the phone's
        /// BackStack and RemoveBackEntry allow.
        /// </summary>
        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return this.backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            this.frame.Dispatcher.BeginInvoke(() => this.Run(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!this.CanGoBack)
            {
                throw new InvalidOperationException("Cannot go back.");
            }

            this.frame.Dispatcher.BeginInvoke(() => this.Run(null, NavigationMode.Back));
        }

        private void Run(Uri uri, NavigationMode mode)
        {
            var old = this.frame.Content as PhoneApplicationPage;
            PhoneApplicationPage page = null;
            if (mode == NavigationMode.Back)
            {
                if (!this.CanGoBack)
                {
                    return;
                }

                uri = this.backStack[this.backStack.Count - 1].Key;
                page = this.backStack[this.backStack.Count - 1].Value;
            }

            if (page == null)
            {
                try
                {
                    page = (PhoneApplicationPage)Activator.CreateInstance(PageType(uri));
                }
                catch (Exception ex)
                {
                    var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    var failed = new NavigationFailedEventArgs(inner);
                    if (this.NavigationFailed != null)
                    {
                        this.NavigationFailed(this, failed);
                    }

                    if (!failed.Handled)
                    {
                        ExceptionDispatchInfo.Capture(inner).Throw();
                    }

                    return;
                }

                page.NavigationContext = new NavigationContext(uri);
            }

            var args = new NavigationEventArgs(page, uri, mode);
            if (old != null)
            {
                old.RaiseNavigatedFrom(args);
            }

            if (mode == NavigationMode.Back)
            {
                this.backStack.RemoveAt(this.backStack.Count - 1);
            }
            else if (old != null)
            {
                this.backStack.Add(new KeyValuePair<Uri, PhoneApplicationPage>(this.CurrentSource, old));
            }

            this.CurrentSource = uri;
            page.NavigationService = this;
            this.frame.Content = page;
            this.frame.ShowPage(page);
            this.Arrive(args);
        }

        /// <summary>
        /// The app leaves the foreground (a chooser, deactivation, exit): the page hears OnNavigatedFrom to an external URI.
        /// </summary>
        internal void Leave(NavigationMode mode)
        {
            var page = this.frame.Content as PhoneApplicationPage;
            if (page != null)
            {
                page.RaiseNavigatedFrom(new NavigationEventArgs(null, External, mode));
            }
        }

        /// <summary>
        /// The app comes back to the foreground: Navigated and OnNavigatedTo for the current page (NavigationMode.Back).
        /// </summary>
        internal void Return()
        {
            var page = this.frame.Content as PhoneApplicationPage;
            if (page != null)
            {
                this.Arrive(new NavigationEventArgs(page, this.CurrentSource, NavigationMode.Back));
            }
        }

        private void Arrive(NavigationEventArgs args)
        {
            if (this.Navigated != null)
            {
                this.Navigated(this, args);
            }

            ((PhoneApplicationPage)args.Content).RaiseNavigatedTo(args);
        }

        /// <summary>
        /// "/Page.xaml?q" is the app assembly's "/Asm;component/Page.xaml"; the page class is the x:Class of that embedded XAML.
        /// </summary>
        internal static Type PageType(Uri uri)
        {
            string path = uri.OriginalString;
            int q = path.IndexOf('?');
            path = "/" + (q < 0 ? path : path.Substring(0, q)).TrimStart('/');
            int comp = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            string asmName = comp > 0 ? path.Substring(1, comp - 1) : Application.Current.GetType().Assembly.GetName().Name;
            if (comp < 0)
            {
                path = "/" + asmName + ";component" + path;
            }

            Assembly asm = Application.FindAssembly(asmName);
            using (Stream stream = asm == null ? null : asm.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML page at " + uri.OriginalString);
                }

                var reader = XmlReader.Create(stream);
                reader.MoveToContent();
                return asm.GetType(reader.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2006/xaml"), true);
            }
        }
    }
}
