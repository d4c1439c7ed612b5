/*
 * Hosts a web browser that walks the user through an OAuth sign-in for one chosen social service
 * and passes the results on to that service's provider object. Setting the Service property picks
 * or creates a pooled provider, wires its token and authentication events and the browser's
 * navigation events, raises ServiceChanged and then starts the provider's sign-in. When the
 * provider reports a login URL, the browser navigates to it; every URI the browser is about to
 * navigate to goes to the provider, which decides when sign-in is finished. For services that need
 * a code typed in by hand, panels are shown, and the entered code reaches the provider through
 * ProviderGetAcessToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using SocialNetwork.Services;

namespace SocialNetwork
{
    public partial class SNSControl : UserControl
    {
        /// <summary>
        /// Defaults to Service.Unknown, which OnServiceChanged ignores, so nothing starts until a
        /// real service is assigned.
        /// </summary>
        public static readonly DependencyProperty ServiceProperty =
            DependencyProperty.Register("Service", typeof(Service), typeof(SNSControl), new PropertyMetadata(Service.Unknown, OnServiceChanged));
        /// <summary>
        /// The provider currently driving the browser; it stays null until a known service has been
        /// set.
        /// </summary>
        private SNService provider = null;
        /// <summary>
        /// One provider per service for the life of the control, so switching back to a service
        /// reuses its earlier instance and any token it already holds.
        /// </summary>
        private Dictionary<Service, SNService> srvpool = new Dictionary<Service, SNService>();

        /// <summary>
        /// Must be filled in before Service is set, because CreateService reads the app keys and
        /// secrets from it.
        /// </summary>
        public SNSAppInfo AppInfo;
        public event RoutedPropertyChangedEventHandler<Service> ServiceChanged;

        public Service Service
        {
            get { return (Service)GetValue(ServiceProperty); }
            set { SetValue(ServiceProperty, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property; it forwards to the instance
        /// overload.
        /// </summary>
        private static void OnServiceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as SNSControl).OnServiceChanged((Service)args.OldValue, (Service)args.NewValue);
        }

        protected virtual void OnServiceChanged(Service oldValue, Service newValue)
        {
            // Nothing to do
            if (oldValue == newValue || newValue == Service.Unknown)
            {
                // Reassigning the same service, or clearing it to Unknown, leaves the current
                // provider and browser as they are.
                return;
            }

            SocialNetwork.Services.SNService service;

            //  look it up in the pool
            if (!srvpool.TryGetValue(newValue, out service))
            {
                // The pool is filled lazily, and CreateService throws for Flickr and unknown
                // types, so those throw here before anything is stored.
                service = CreateService(newValue);
                srvpool[newValue] = service;
            }

            // Each handler is removed before it is added, so a pooled provider that is selected
            // again gets each handler once, not once per selection.
            provider = service;
            //  subscribe request token complete event
            provider.RequestTokenCompleted -= RequestTokenCompleted;
            provider.RequestTokenCompleted += RequestTokenCompleted;
            //  subscribe mini token complete event
            provider.MiniTokenCompleted -= GetMiniTokenCompleted;
            provider.MiniTokenCompleted += GetMiniTokenCompleted;
            //  subscribe authentication complete event
            provider.AuthenticationCompleted -= AuthenticationCompleted;
            provider.AuthenticationCompleted += AuthenticationCompleted;

            // Scripts are turned off in the browser for Flickr and Twitter and turned on for the
            // other services.
            if (provider.Type == Service.Flickr || provider.Type == Service.Twitter)
            {
                authorizationBrowser.IsScriptEnabled = false;
            }
            else
            {
                authorizationBrowser.IsScriptEnabled = true;
            }

            // The same remove-then-add pattern keeps the browser from calling a handler twice
            // after repeated service changes.
            authorizationBrowser.Navigating -= OnAuthorizationBrowserNavigating;
            authorizationBrowser.Navigating += OnAuthorizationBrowserNavigating;
            authorizationBrowser.Navigated -= OnAuthorizationBrowserNavigated;
            authorizationBrowser.Navigated += OnAuthorizationBrowserNavigated;
            authorizationBrowser.LoadCompleted -= OnAuthorizationBrowserLoadCompleted;
            authorizationBrowser.LoadCompleted += OnAuthorizationBrowserLoadCompleted;


            // Listeners are told about the switch before sign-in starts, so they see the new
            // provider already in place.
            var handler = this.ServiceChanged;
            if (handler != null)
            {
                handler(this, new RoutedPropertyChangedEventArgs<Service>(oldValue, newValue));
            }

            // Starts the provider's sign-in, which is expected to raise RequestTokenCompleted and
            // so lead to LaunchOAuthFlow.
            provider.StartAuthService();
        }


        public SNSControl()
        {
            InitializeComponent();

            // When the control is unloaded, only the authentication-completed handler is detached
            // from the current provider.
            this.Unloaded += (sender, e) =>
            {
                if (provider != null)
                {
                    provider.AuthenticationCompleted -= AuthenticationCompleted;
                }
            };
        }

        public SocialNetwork.Services.SNService ServiceProvider
        {
            get { return provider; }
        }

        /// <summary>
        /// Builds a provider from the matching AppInfo credentials and stamps its Type, which the
        /// control later checks to decide which manual-entry panel to show.
        /// </summary>
        private SNService CreateService(Service type)
        {
            SNService provider = null;

            switch (type)
            {
                case Service.Facebook:
                    provider = new FacebookService(AppInfo.FacebookAppId, AppInfo.FacebookAppSecrete);
                    provider.Type = Service.Facebook;
                    break;
                case Service.SkyDrive:
                    provider = new SkyDriveService(AppInfo.WindowsLiveAppId, AppInfo.WindowsLiveAppSecrete);
                    provider.Type = Service.SkyDrive;
                    break;
                case Service.Twitter:
                    provider = new TwitterService(AppInfo.TwitterAppKey, AppInfo.TwitterAppSecret, AppInfo.TwitterAppCallBack);
                    provider.Type = Service.Twitter;
                    break;
                case Service.Flickr:
                    // Choosing Flickr fails here, before the provider is stored in the pool.
                    throw new NotImplementedException("Flickr service is not supported!");
                case Service.Weibo:
                    provider = new WeiboService(AppInfo.SinaWeiboAppId, AppInfo.SinaWeiboAppSecret, AppInfo.SinaWeiboAppCallBack);
                    provider.Type = Service.Weibo;
                    break;
                default:
                    throw new NotImplementedException("TODO");
            }

            return provider;
        }

        /// <summary>
        /// Navigation is queued on the control's dispatcher so the browser is used on the UI
        /// thread, whatever thread raised the token event.
        /// </summary>
        private void LaunchOAuthFlow(Uri loginUrl)
        {

            Dispatcher.BeginInvoke(() =>
            {
                authorizationBrowser.Navigate(loginUrl);
            });
        }

        /// <summary>
        /// Each finished page load is sorted into a PageStatus and passed to
        /// AuthenticatedPageLoaded listeners along with its URI.
        /// </summary>
        private void OnAuthorizationBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            PageStatus ps = GetPageStatusFromUri(this.Service, e.Uri);
            if (this.AuthenticatedPageLoaded != null)
            {
                this.AuthenticatedPageLoaded(sender, new PageLoadedEventArgs(e.Uri, ps));
            }
        }

        /// <summary>
        /// Detaches itself, so this handler runs only for the first completed navigation after it
        /// is attached.
        /// </summary>
        private void OnAuthorizationBrowserNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.authorizationBrowser.Navigated -= OnAuthorizationBrowserNavigated;
        }

        /// <summary>
        /// The provider sees every URI before the browser goes there and decides from it whether
        /// sign-in has finished or failed.
        /// </summary>
        private void OnAuthorizationBrowserNavigating(object sender, NavigatingEventArgs e)
        {
            provider.CompleteOAuthFlow(e.Uri);
        }

        /// <summary>
        /// Tears down the sign-in UI once the provider reports a result, whether success or
        /// failure.
        /// </summary>
        private void AuthenticationCompleted(object sender, AuthenticationEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.authorizationBrowser.Navigated -= OnAuthorizationBrowserNavigated;
                this.authorizationBrowser.Navigating -= OnAuthorizationBrowserNavigating;
                // Loading an empty string blanks the browser, so the last sign-in page no longer
                // shows.
                authorizationBrowser.NavigateToString(string.Empty);

                if (provider.Type == Service.Flickr)
                {
                    this.FlickrAuthPanel.Visibility = Visibility.Collapsed;
                }

                if (provider.Type == Service.Twitter)
                {
                    this.TwitterAuthPanel.Visibility = Visibility.Collapsed;
                }

                // Detaching here means a later code entry is not sent to this provider until the
                // user clicks an auth button again, which re-attaches it.
                this.ProviderGetAcessToken -= provider.GetAcessToken;
                provider.AuthenticationCompleted -= AuthenticationCompleted;

            });
        }

        /// <summary>
        /// The login URI carried by the event is used when present; a null or empty one falls back
        /// to the provider's own LoginUrl.
        /// </summary>
        private void RequestTokenCompleted(object sender, RequestTokenEnventArgs e)
        {
            //  WP7's builtin WebBrowser doesn't support async operation very well
            //  So, don't wanna capture token url here. We always use OAuthLoginUrl instead.
            if (e.LoginUri == null || string.IsNullOrEmpty(e.LoginUri.ToString()))
            {
                LaunchOAuthFlow(provider.LoginUrl);
                return;
            }

            LaunchOAuthFlow(e.LoginUri);
        }

        /// <summary>
        /// Raised once a service needs a code typed in by hand: Flickr shows the three-box token
        /// panel and Twitter shows the PIN panel.
        /// </summary>
        private void GetMiniTokenCompleted(object sender, EventArgs e)
        {
            if (provider.Type == Service.Flickr)
            {
                this.FlickrAuthPanel.Visibility = Visibility.Visible;
            }

            if (provider.Type == Service.Twitter)
            {
                this.TwitterAuthPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Classifies a page by its path alone, upper-cased; a null or empty URI counts as
        /// Authenticated.
        /// </summary>
        private PageStatus GetPageStatusFromUri(Service service, Uri uri)
        {
            if (uri == null
                || string.IsNullOrEmpty(uri.OriginalString))
            {
                return PageStatus.Authenticated;
            }

            string url = uri.AbsolutePath.ToString().ToUpper();

            // The success check must come first because "LOGIN_SUCCESS" also contains "LOGIN"; for
            // example "/connect/login_success.html" upper-cases to "/CONNECT/LOGIN_SUCCESS.HTML"
            // and returns Authenticated, not Login.
            if (url.Contains("LOGIN_SUCCESS"))
            {
                return PageStatus.Authenticated;
            }

            if (url.Contains("LOGIN"))
            {
                return PageStatus.Login;
            }

            return PageStatus.Unknown;
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so it cannot be cleared between
        /// the test and the call.
        /// </summary>
        protected virtual void RaiseProviderGetAcessTokenEvent(AcessTokenEventArgs e)
        {
            EventHandler<AcessTokenEventArgs> providerGetTokenEvent = ProviderGetAcessToken;
            if (providerGetTokenEvent != null)
            {
                providerGetTokenEvent(this, e);
            }
        }

        private void FlickrAuth_Click(object sender, RoutedEventArgs e)
        {
            // Joins the three boxes with dashes, so "123", "456" and "789" become "123-456-789".
            string token = string.Format("{0}-{1}-{2}", this.txtTokenA.Text, this.txtTokenB.Text, this.txtTokenC.Text);
            // The provider's handler is attached just before raising, once however often the
            // button is pressed, so the entered token reaches the provider once.
            ProviderGetAcessToken -= provider.GetAcessToken;
            ProviderGetAcessToken += provider.GetAcessToken;
            RaiseProviderGetAcessTokenEvent(new AcessTokenEventArgs(token));
        }

        private void TwitterAuth_Click(object sender, RoutedEventArgs e)
        {
            // The Twitter PIN is passed on exactly as typed, with no trimming or checks.
            string token = this.PinCodeTextBox.Text;
            ProviderGetAcessToken -= provider.GetAcessToken;
            ProviderGetAcessToken += provider.GetAcessToken;
            RaiseProviderGetAcessTokenEvent(new AcessTokenEventArgs(token));
        }



        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it
        /// directly as well as add handlers.
        /// </summary>
        public EventHandler<PageLoadedEventArgs> AuthenticatedPageLoaded;

        /// <summary>
        /// Carries a typed-in token from the auth buttons to the current provider's GetAcessToken;
        /// the buttons attach that handler and AuthenticationCompleted detaches it.
        /// </summary>
        public EventHandler<AcessTokenEventArgs> ProviderGetAcessToken;
    }
}
