/*
 * Lets the user post ShareImage to a chosen social service with the text of MessageTextBox.
 * OnNavigatedTo copies the app keys from the query string into appInfo, and a service button hands
 * appInfo and the service named by its Tag to snsControl. Each time the service changes, the page
 * hooks the new provider's sign-in and post events. A successful sign-in encodes the picture as
 * JPEG and posts it, and the outcome of sign-in and of posting ends up in StatusText. The handlers
 * do their work through the Dispatcher, so the controls are only touched on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using SocialNetwork;
using SocialNetwork.Services;

namespace UIFramework.Pages
{
    /// <summary>
    /// Shares a picture: the user picks Facebook, SkyDrive, Twitter or Weibo, signs in through the
    /// page's SNSControl, and the picture is posted as a JPEG with the message typed. The app keys
    /// come in the query string.
    /// </summary>
    public partial class PortraitSharePage : PhoneApplicationPage
    {
        /// <summary>
        /// Quality passed to SaveJpeg, on its 0 to 100 scale.
        /// </summary>
        private const int JpegQuality = 95;
        /// <summary>
        /// Name given to every posted PhotoItem; TwitterService, for one, sends it as the filename
        /// of the media part.
        /// </summary>
        private const string PhotoName = "photo";
        /// <summary>
        /// Filled by OnNavigatedTo and handed to snsControl on each service button click, so the
        /// keys read at navigation reach whichever service is chosen.
        /// </summary>
        private readonly SNSAppInfo appInfo = new SNSAppInfo();

        public PortraitSharePage()
        {
            InitializeComponent();
            // Subscribed once here, so every later change of snsControl.Service reaches
            // OnServiceChanged.
            this.snsControl.ServiceChanged += this.OnServiceChanged;
        }

        /// <summary>
        /// Gets or sets the picture behind the page.
        /// </summary>
        public ImageSource BackgroundSource
        {
            get { return this.BackgroundImage.Source; }
            set { this.BackgroundImage.Source = value; }
        }

        /// <summary>
        /// Gets or sets the picture to share.
        /// </summary>
        public ImageSource ShareImageSource
        {
            get { return this.ShareImage.Source; }
            set { this.ShareImage.Source = value; }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A key absent from the query string leaves the matching appInfo field null, through
            // Read.
            IDictionary<string, string> query = this.NavigationContext.QueryString;
            this.appInfo.FacebookAppId = Read(query, "FacebookAppId");
            this.appInfo.FacebookAppSecrete = Read(query, "FacebookAppSecret");
            this.appInfo.TwitterAppCallBack = Read(query, "TwitterAppCallBack");
            this.appInfo.TwitterAppSecret = Read(query, "TwitterAppSecret");
            this.appInfo.TwitterAppKey = Read(query, "TwitterAppKey");
            this.appInfo.SinaWeiboAppId = Read(query, "SinaWeiboAppId");
            this.appInfo.SinaWeiboAppSecret = Read(query, "SinaWeiboAppSecret");
            this.appInfo.SinaWeiboAppCallBack = Read(query, "SinaWeiboAppCallBack");
            this.appInfo.WindowsLiveAppId = Read(query, "WindowsLiveAppId");
            this.appInfo.WindowsLiveAppSecrete = Read(query, "WinsowsLiveAppSecret");
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Returns null rather than throwing when the key is missing.
        /// </summary>
        private static string Read(IDictionary<string, string> query, string key)
        {
            string value;
            return query.TryGetValue(key, out value) ? value : null;
        }

        private void OnServiceButtonClick(object sender, RoutedEventArgs e)
        {
            // Clears the previous result before a new sign-in starts.
            this.StatusText.Text = string.Empty;
            // AppInfo is assigned before Service, so the keys are already in place when the
            // Service assignment below raises ServiceChanged.
            this.snsControl.AppInfo = this.appInfo;
            this.snsControl.Visibility = Visibility.Visible;
            // The button's Tag must be a string spelling a Service member, such as Twitter;
            // Enum.Parse throws on any other text and on a null Tag.
            this.snsControl.Service = (Service)Enum.Parse(typeof(Service), (string)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// Raised before the service starts signing in, so a sign-in it completes at once is heard.
        /// </summary>
        private void OnServiceChanged(object sender, RoutedPropertyChangedEventArgs<Service> e)
        {
            // Removing before adding keeps exactly one subscription per handler, so if the same
            // provider is returned again the picture is not posted twice.
            SNService provider = this.snsControl.ServiceProvider;
            provider.AuthenticationCompleted -= this.OnAuthenticationCompleted;
            provider.AuthenticationCompleted += this.OnAuthenticationCompleted;
            provider.PostPhotoCompleted -= this.OnPostPhotoCompleted;
            provider.PostPhotoCompleted += this.OnPostPhotoCompleted;
        }

        private void OnAuthenticationCompleted(object sender, AuthenticationEventArgs e)
        {
            // The sender is the provider whose sign-in finished; it is the one that posts the
            // picture.
            SNService provider = (SNService)sender;
            this.Dispatcher.BeginInvoke(() =>
            {
                // The sign-in control is hidden on success and on failure alike.
                this.snsControl.Visibility = Visibility.Collapsed;
                if (!e.Completed)
                {
                    this.StatusText.Text = e.Message;
                    return;
                }
                // ShareImageSource must be a BitmapSource, or the cast throws; the bitmap is
                // encoded at its own pixel size with orientation 0.
                WriteableBitmap picture = new WriteableBitmap((BitmapSource)this.ShareImageSource);
                using (MemoryStream stream = new MemoryStream())
                {
                    picture.SaveJpeg(stream, picture.PixelWidth, picture.PixelHeight, 0, JpegQuality);
                    this.StatusText.Text = "Posting to " + provider.Type + "...";
                    // ToArray copies the encoded bytes, so the PhotoItem keeps its content after
                    // the using block disposes the stream.
                    provider.PostPhoto(new PhotoItem
                    {
                        Message = this.MessageTextBox.Text,
                        Content = stream.ToArray(),
                        Name = PhotoName,
                        ImageFormat = ImageFormat.Jpeg
                    });
                }
            });
        }

        private void OnPostPhotoCompleted(object sender, PostPhotoEventArgs e)
        {
            SNService provider = (SNService)sender;
            this.Dispatcher.BeginInvoke(() =>
            {
                // Example: a finished Twitter post shows "Posted to Twitter."; a failed one shows
                // the failure text followed by the provider's message.
                this.StatusText.Text = e.Completed ? "Posted to " + provider.Type + "." : "Posting to " + provider.Type + " failed. " + e.Message;
            });
        }
    }
}
