/*
 * Exercises the SocialNetwork library through Sns against the local SocialServer. It covers
 * sign-in per service, Service serialization, photo posting, album and photo listing, and the
 * sign-in code handling of Facebook and Weibo. It also covers Twitter request signing and PIN
 * submission, SkyDrive album lookup, and the control's page-status events. Tests act and then wait
 * on the event args Sns records, clearing a field first when a fresh answer is needed. Sns(false)
 * is used where a token stored by an earlier instance must still be there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Phone.Controls;
using SocialNetwork;
using SocialNetwork.Localization;
using SocialNetwork.Services;
using Xunit;

namespace Tests.Social
{
    public class ServiceTests
    {
        /// <summary>
        /// Flickr is left out here because it is checked separately as unsupported.
        /// </summary>
        private static readonly Service[] Services = { Service.Facebook, Service.SkyDrive, Service.Twitter, Service.Weibo };

        [Fact]
        public void SignsInToEachServiceThroughTheControlAndFlickrStaysUnsupported()
        {
            foreach (Service service in Services)
            {
                var sns = new Sns().SignIn(service);
                Assert.True(sns.Auth.Completed, service + ": " + sns.Auth.Message);
                // SignIn does not wait for user info on Weibo, so no user name is checked for it.
                if (service != Service.Weibo)
                {
                    Assert.Equal("Stand-in User", sns.User.User.Name);
                }
            }

            // Choosing Flickr throws from the Service setter itself.
            Assert.Throws<NotImplementedException>(() => new Sns().Control.Service = Service.Flickr);
        }

        [Fact]
        public void ServiceValuesGoThroughTheDataContractSerializer()
        {
            var serializer = new DataContractSerializer(typeof(Service));
            // Every enum value, Flickr included, must survive a write and read through the
            // serializer.
            foreach (Service service in Enum.GetValues(typeof(Service)))
            {
                var stream = new MemoryStream();
                serializer.WriteObject(stream, service);
                stream.Position = 0;
                Assert.Equal(service, serializer.ReadObject(stream));
            }
        }

        [Fact]
        public void UsesEachServiceAndAServerErrorReachesTheEventAsNotCompleted()
        {
            foreach (Service service in Services)
            {
                var sns = new Sns().SignIn(service);
                Assert.True(sns.PostPhoto().Completed, service + " post");
                if (service == Service.Facebook || service == Service.SkyDrive)
                {
                    // Cleared so the wait below sees the answer to this request and not an earlier
                    // one.
                    sns.Albums = null;
                    sns.Provider.GetAlbums();
                    sns.Wait(() => sns.Albums != null);
                    // Takes the last album that has photos; Last throws if there is none.
                    Album album = sns.Albums.Albums.data.Last(a => a.Count > 0);
                    sns.Provider.GetPhotos(album.Id);
                    sns.Wait(() => sns.Photos != null);
                    Assert.True(sns.Photos.Completed);
                    // The photo count matches the album's count, and each returned address is a
                    // local file.
                    Assert.Equal(album.Count, sns.Photos.Photos.Count());
                    Assert.True(sns.Photos.Photos.All(uri => File.Exists(uri.LocalPath)));

                    // A missing album is reported through the event as not completed, not as an
                    // exception.
                    sns.Photos = null;
                    sns.Provider.GetPhotos("no-such-album");
                    sns.Wait(() => sns.Photos != null);
                    Assert.False(sns.Photos.Completed, service + " photos of a missing album");
                }
                else
                {
                    // Twitter and Weibo report an empty picture as a failed post.
                    Assert.False(sns.PostPhoto(new byte[0]).Completed, service + " post without a picture");
                }
            }
        }

        [Fact]
        public void FacebookLooksUpTheCodeInTheRedirectAndFailsADeniedLogin()
        {
            var sns = new Sns();
            // Built directly and handed to Listen, bypassing the control.
            var facebook = new FacebookService(Sns.Info.FacebookAppId, Sns.Info.FacebookAppSecrete);
            sns.Listen(facebook);
            const string redirect = "http://www.facebook.com/connect/login_success.html";

            // The denial is reported before CompleteOAuthFlow returns, so Auth is checked without
            // waiting.
            facebook.CompleteOAuthFlow(new Uri(redirect + "?error_reason=user_denied&error=access_denied"));
            Assert.False(sns.Auth.Completed);
            Assert.Equal(Strings.facebook_login_failed, sns.Auth.Message);

            sns.Auth = null;
            // An unissued code fails only after a server round trip, hence the wait.
            facebook.CompleteOAuthFlow(new Uri(redirect + "?code=0123abcd"));
            sns.Wait(() => sns.Auth != null);
            Assert.False(sns.Auth.Completed);

            sns.Auth = null;
            // A valid code is fetched from the login page. It is still found when the parameter
            // name is upper case and is surrounded by another parameter and a fragment.
            facebook.CompleteOAuthFlow(new Uri(redirect + "?state=1&CODE=" + Sns.Code(facebook.LoginUrl) + "#_=_"));
            // Waiting on User, because a successful sign-in goes on to fetch user info.
            sns.Wait(() => sns.User != null);
            Assert.True(sns.Auth.Completed);
            Assert.Equal("Stand-in User", sns.User.User.Name);
        }

        [Fact]
        public void WeiboTakesTheCodeFromTheCallbackAndReusesItsTokenUntilItExpires()
        {
            var sns = new Sns();
            var weibo = (WeiboService)sns.Listen(new WeiboService(Sns.Info.SinaWeiboAppId, Sns.Info.SinaWeiboAppSecret, Sns.Info.SinaWeiboAppCallBack)).Provider;
            // With no stored token, starting only raises the request-token event, and Auth stays
            // null until the callback.
            weibo.StartAuthService();
            Assert.Null(sns.Auth);
            weibo.CompleteOAuthFlow(new Uri(Sns.Info.SinaWeiboAppCallBack + "/?state=1&code=" + Sns.Code(sns.Login.LoginUri) + "&lang=en"));
            sns.Wait(() => sns.Auth != null);
            Assert.True(sns.Auth.Completed);

            // Storage is kept, so the new instance reuses the token: Auth completes at once, no
            // login step is raised, and posting works.
            var later = new Sns(false);
            later.Listen(new WeiboService(Sns.Info.SinaWeiboAppId, Sns.Info.SinaWeiboAppSecret, Sns.Info.SinaWeiboAppCallBack)).Provider.StartAuthService();
            Assert.True(later.Auth.Completed);
            Assert.Null(later.Login);
            Assert.True(later.PostPhoto().Completed);

            // The token time is set to one minute ago, stored as a UTC file time string, so the
            // token counts as expired and sign-in goes back to the login step.
            IsolatedStorageSettings.ApplicationSettings["weiboAccessTokenTime"] = DateTime.Now.AddMinutes(-1).ToFileTimeUtc().ToString();
            IsolatedStorageSettings.ApplicationSettings.Save();
            var expired = new Sns(false);
            expired.Listen(new WeiboService(Sns.Info.SinaWeiboAppId, Sns.Info.SinaWeiboAppSecret, Sns.Info.SinaWeiboAppCallBack)).Provider.StartAuthService();
            Assert.Null(expired.Auth);
            Assert.NotNull(expired.Login);
        }

        [Fact]
        public void TwitterSignsAsTheOAuthDocumentsExample()
        {
            var parameters = new Dictionary<string, string>
            {
                { "status", "Hello Ladies + Gentlemen, a signed OAuth request!" },
                { "include_entities", "true" },
                { "oauth_consumer_key", "xvz1evFS4wEEPTGEFPHBog" },
                { "oauth_nonce", "kYjzVBB8Y0ZFabxSWbWovY3uYSQ2pTgmZeNu2VS4cg" },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", "1318622958" },
                { "oauth_token", "379629081-TrCcUDmFiGpMDrEGElAFRpVFFO2IwXVlP3tqZFKd" },
                { "oauth_version", "1.0" }
            };
            // Fixed nonce, timestamp and keys make the HMAC-SHA1 signature deterministic, so it is
            // compared with a fixed Base64 value.
            string signature = TwitterService.Sign("POST", "https://api.twitter.com/1.1/statuses/update.json", parameters,
                "kAcSOqF21Fu85e7zjz7ZN2U4ZRhfV3WpwPAoE3Z7kBw", "LswwdoUaIvS8ltyTt5jkRh4J50vUPVVHtR2YPi5kE");
            Assert.Equal("hCtSmYh+iHYCEqBWrE7C7hYmtUk=", signature);
        }

        [Fact]
        public void TwitterSendsThePinOnceForEachPressOfTheButton()
        {
            var sns = new Sns();
            sns.Control.Service = Service.Twitter;
            var browser = (WebBrowser)sns.Phone.Find("authorizationBrowser");
            sns.Wait(() => browser.PageText != null && browser.PageText.Contains("PIN"));
            int answers = 0;
            // Counts every authentication answer from here on.
            sns.Provider.AuthenticationCompleted += (s, e) => answers++;
            sns.Phone.Type("PinCodeTextBox", "0000");
            // A double tap: both presses come before the first answer.
            MethodInfo click = typeof(System.Windows.Controls.ButtonBase).GetMethod("PerformClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // PerformClick is non-public, so it is called by reflection; the two calls run back to
            // back with no Pump between them.
            click.Invoke(sns.Phone.Find("TwitterAuth"), null);
            click.Invoke(sns.Phone.Find("TwitterAuth"), null);
            sns.Wait(() => answers >= 2);
            // The extra sleep and pump give a third answer time to show up; exactly two means one
            // per press.
            System.Threading.Thread.Sleep(200);
            sns.Phone.Pump();
            Assert.Equal(2, answers);
        }

        [Fact]
        public void SkyDrivePostsIntoThePartyAlbumWhateverItsCase()
        {
            var sns = new Sns();
            // A unique folder per run, named by SKYDRIVE_STORE, is inspected afterwards.
            string store = Path.Combine(TestPhone.Folder, "SkyDrive-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SKYDRIVE_STORE", store);
            // The album already exists in upper case, so the post must reuse it: one folder
            // holding one file.
            Directory.CreateDirectory(Path.Combine(store, "FACE PARTY"));
            sns.SignIn(Service.SkyDrive);
            Assert.True(sns.PostPhoto().Completed);
            Assert.Single(Directory.GetDirectories(store));
            Assert.Single(Directory.GetFiles(Path.Combine(store, "FACE PARTY")));
        }

        [Fact]
        public void ControlTellsThePageStatusFromTheAddress()
        {
            var sns = new Sns();
            var seen = new List<string>();
            // Records the path and status of each load, writing "blank" when the Uri is null.
            sns.Control.AuthenticatedPageLoaded += (s, e) => seen.Add((e.Uri == null ? "blank" : e.Uri.AbsolutePath) + " " + e.Status);
            sns.SignIn(Service.Facebook);
            var browser = (WebBrowser)sns.Phone.Find("authorizationBrowser");
            browser.Navigate(new Uri("https://www.facebook.com/login.php?next=login_success"));
            browser.Navigate(new Uri("https://www.facebook.com/home.php"));
            sns.Phone.Pump();
            // Sign-in itself produces the first two entries; then the login page reports Login and
            // any other page Unknown.
            Assert.Equal(new[] { "/connect/login_success.html Authenticated", "blank Authenticated", "/login.php Login", "/home.php Unknown" }, seen);

            // After a change of service, a page load is still told once.
            sns.Auth = null;
            // Auth was cleared so SignIn waits for the new service's answer.
            sns.SignIn(Service.Weibo);
            seen.Clear();
            browser.Navigate(new Uri("https://www.facebook.com/login.php"));
            sns.Phone.Pump();
            // A single entry shows the handler is not doubled after the service change.
            Assert.Equal(new[] { "/login.php Login" }, seen);
        }
    }
}
