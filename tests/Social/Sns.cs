/*
 * Hosts SNSControl on a launched example page and records the last event args from its current
 * service, so tests can act and then poll fields. The constructor registers the app keys with
 * SocialServer and re-subscribes through Listen whenever the control's service changes. SignIn,
 * PostPhoto and Wait pump the phone until a recorded field is set. Code reads a sign-in code by
 * fetching the login page without following redirects.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Phone.Controls;
using SocialNetwork;
using SocialNetwork.Example;
using SocialNetwork.Services;
using WindowsPhone.Host;

namespace Tests.Social
{
    /// <summary>
    /// SNSControl hosted in the phone stand-in as the library's example does it, with what its
    /// service's events last reported.
    /// </summary>
    internal sealed class Sns
    {
        /// <summary>
        /// The constructor registers these ids and secrets with SocialServer, so the server accepts
        /// them.
        /// </summary>
        public static readonly SNSAppInfo Info = new SNSAppInfo
        {
            FacebookAppId = "test-fb", FacebookAppSecrete = "test-fb-secret",
            TwitterAppKey = "test-tw", TwitterAppSecret = "test-tw-secret", TwitterAppCallBack = "http://app.example/sns",
            SinaWeiboAppId = "test-wb", SinaWeiboAppSecret = "test-wb-secret", SinaWeiboAppCallBack = "http://www.app.example",
            WindowsLiveAppId = "test-live", WindowsLiveAppSecrete = "test-live-secret"
        };

        /// <summary>
        /// Shared by all instances and filled once from a generated photo.
        /// </summary>
        private static byte[] jpeg;

        public readonly Phone Phone;
        public readonly SNSControl Control;
        /// <summary>
        /// Each event overwrites its field and nothing clears them here, so callers set a field to
        /// null before waiting on it.
        /// </summary>
        public SNService Provider;
        public RequestTokenEnventArgs Login;
        public AuthenticationEventArgs Auth;
        public UserInfoEventArgs User;
        public AlbumEventArgs Albums;
        public GetPhotoEventArgs Photos;
        public PostPhotoEventArgs Post;

        public Sns(bool wipe = true)
        {
            // The instance is not kept; wipe is passed through to it.
            new TestPhone(wipe);
            jpeg = jpeg ?? File.ReadAllBytes(TestPhone.Photo("sns.jpg", 64, 48));
            SocialServer.Server.Apps[Info.FacebookAppId] = Info.FacebookAppSecrete;
            SocialServer.Server.Apps[Info.TwitterAppKey] = Info.TwitterAppSecret;
            SocialServer.Server.Apps[Info.SinaWeiboAppId] = Info.SinaWeiboAppSecret;
            this.Phone = Phone.Launch(typeof(ExampleApp), "/ExamplePage.xaml");
            this.Phone.QuietTime = TimeSpan.FromMilliseconds(20);
            this.Control = (SNSControl)this.Phone.Find("Sns");
            this.Control.AppInfo = Info;
            // Each service change subscribes the new provider, so Provider and the recorded fields
            // follow the control's pick.
            this.Control.ServiceChanged += (s, e) => this.Listen(this.Control.ServiceProvider);
        }

        public Sns Listen(SNService provider)
        {
            this.Provider = provider;
            provider.RequestTokenCompleted += (s, e) => this.Login = e;
            provider.AuthenticationCompleted += (s, e) => this.Auth = e;
            provider.GetUserInfoCompleted += (s, e) => this.User = e;
            provider.GetAlbumCompleted += (s, e) => this.Albums = e;
            provider.GetPhotoCompleted += (s, e) => this.Photos = e;
            provider.PostPhotoCompleted += (s, e) => this.Post = e;
            return this;
        }

        /// <summary>
        /// Sets the control's service (for Twitter the user types the PIN the page shows) and waits
        /// for sign-in and the user data it fetches.
        /// </summary>
        public Sns SignIn(Service service)
        {
            this.Control.Service = service;
            if (service == Service.Twitter)
            {
                var browser = (WebBrowser)this.Phone.Find("authorizationBrowser");
                // The PIN field can be filled only once the authorization page shows a PIN.
                this.Wait(() => browser.PageText != null && browser.PageText.Contains("PIN"));
                this.Phone.Type("PinCodeTextBox", Regex.Match(browser.PageText, "PIN[^0-9]*([0-9]+)").Groups[1].Value);
                this.Phone.Tap("TwitterAuth");
            }

            // Weibo needs only Auth; the other services also need User. On timeout SignIn still
            // returns, leaving the checks to the caller.
            this.Wait(() => this.Auth != null && (service == Service.Weibo || this.User != null));
            return this;
        }

        /// <summary>
        /// Posts a photo (content: the bytes, null for a JPEG) and waits for the answer.
        /// </summary>
        public PostPhotoEventArgs PostPhoto(byte[] content = null)
        {
            // Cleared so the wait sees this post's answer.
            this.Post = null;
            // Only null falls back to the cached JPEG; an empty array is sent as it is.
            this.Provider.PostPhoto(new PhotoItem { Name = "test", Message = "test post", Content = content ?? jpeg, ImageFormat = ImageFormat.Jpeg });
            this.Wait(() => this.Post != null);
            return this.Post;
        }

        public void Wait(Func<bool> done)
        {
            // At most 500 rounds of Pump plus a 20 ms sleep, about 10 s. done is checked before
            // each round, and a timeout returns silently.
            for (int i = 0; i < 500 && !done(); i++)
            {
                this.Phone.Pump();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The code the sign-in page redirects with, read from its Location as the browser would.
        /// </summary>
        public static string Code(Uri login)
        {
            var request = WebRequest.CreateHttp(login);
            // Redirects are not followed, so the Location header stays readable.
            request.AllowAutoRedirect = false;
            using (var response = request.GetResponse())
            {
                // Takes the first run of lower-case hex digits after "code="; it is empty if there
                // is none, and a missing header makes Regex.Match throw ArgumentNullException.
                return Regex.Match(response.Headers[HttpResponseHeader.Location], "code=([0-9a-f]+)").Groups[1].Value;
            }
        }
    }
}
