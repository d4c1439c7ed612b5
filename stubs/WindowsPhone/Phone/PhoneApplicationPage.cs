// Stand-in for the Windows Phone 8 page, frame and orientation types (Microsoft.Phone.Controls), plus the toolkit's TransitionFrame.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            this.Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public PhoneApplicationPage()
        {
            this.Orientation = PageOrientation.PortraitUp;
            this.SupportedOrientations = SupportedPageOrientation.Portrait;
            this.NavigationContext = new NavigationContext(null);
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        public PageOrientation Orientation { get; set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            this.OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            this.OnNavigatedFrom(e);
        }

        /// <summary>
        /// The back key: BackKeyPress, then OnBackKeyPress; returns whether the page cancelled it.
        /// </summary>
        internal bool RaiseBackKeyPress()
        {
            var e = new CancelEventArgs();
            if (this.BackKeyPress != null)
            {
                this.BackKeyPress(this, e);
            }

            this.OnBackKeyPress(e);
            return e.Cancel;
        }

        /// <summary>
        /// Turns the page to the phone's orientation when it supports it (else portrait); raises OnOrientationChanged on a change.
        /// </summary>
        internal void Turn(PageOrientation device)
        {
            bool landscape = (device & PageOrientation.Landscape) != 0;
            var want = (this.SupportedOrientations & (landscape ? SupportedPageOrientation.Landscape : SupportedPageOrientation.Portrait)) != 0 ? device : PageOrientation.PortraitUp;
            bool same = (want & PageOrientation.Landscape) == 0 ? (this.Orientation & PageOrientation.Landscape) == 0 : want == this.Orientation;
            if (!same)
            {
                this.Orientation = want;
                this.OnOrientationChanged(new OrientationChangedEventArgs(want));
            }
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            this.service = new NavigationService(this);
            this.DeviceOrientation = PageOrientation.PortraitUp;
            this.Orientation = PageOrientation.PortraitUp;
            this.Width = 480;
            this.Height = 800;
            Last = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated
        {
            add { this.service.Navigated += value; }
            remove { this.service.Navigated -= value; }
        }

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed
        {
            add { this.service.NavigationFailed += value; }
            remove { this.service.NavigationFailed -= value; }
        }

        /// <summary>
        /// The orientation the screen shows (the current page's); the frame is 480x800 in portrait, 800x480 in landscape.
        /// </summary>
        public PageOrientation Orientation { get; private set; }

        /// <summary>
        /// The frame the phone shows: the app's root visual, else the last frame made.
        /// </summary>
        internal static PhoneApplicationFrame Current
        {
            get
            {
                var app = Application.Current;
                return (app == null ? null : app.RootVisual as PhoneApplicationFrame) ?? Last;
            }
        }

        internal static PhoneApplicationFrame Last { get; set; }

        internal NavigationService Service
        {
            get { return this.service; }
        }

        /// <summary>
        /// How the phone is held (the host turns it).
        /// </summary>
        internal PageOrientation DeviceOrientation { get; set; }

        public bool Navigate(Uri source)
        {
            return this.service.Navigate(source);
        }

        internal void ShowPage(PhoneApplicationPage page)
        {
            page.Turn(this.DeviceOrientation);
            this.Orientation = page.Orientation;
            bool landscape = (page.Orientation & PageOrientation.Landscape) != 0;
            this.Width = landscape ? 800 : 480;
            this.Height = landscape ? 480 : 800;
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
