/*
 * Runs the SocialNetwork library end to end in a console. It starts SocialServer and registers the
 * example keys, then for each of the four services launches a fresh phone host with ExamplePage
 * and drives its SNSControl. Use hooks each provider's events and signs in, typing the PIN from
 * the browser page for Twitter. It then posts the photo, lists the albums and the photos of the
 * last album, printing every answer through Print. Print and Wait share the static answers count
 * and lastAnswer time, which is how Wait knows the replies have stopped. At the end it prints the
 * posts SocialServer holds and the SkyDrive folder of LiveConnectClient.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using SocialNetwork.Services;
using WindowsPhone.Host;

namespace SocialNetwork.Example
{
    /// <summary>
    /// The example's app: a frame that shows ExamplePage, which holds one SNSControl.
    /// </summary>
    public class ExampleApp : Application
    {
        public ExampleApp()
        {
            this.RootVisual = new PhoneApplicationFrame();
        }
    }

    public partial class ExamplePage : PhoneApplicationPage
    {
        public ExamplePage()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Signs in to Facebook, SkyDrive, Twitter and Weibo through SNSControl (against SocialServer
    /// and the Live SDK stand-in), then posts a photo and lists user, albums and an album's photos,
    /// printing what comes back. Usage: dotnet run --project SocialNetwork/example [-- photo.jpg]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Host of the service being run; replaced for each service and used by Use and Wait.
        /// </summary>
        private static Phone phone;
        /// <summary>
        /// Count of answers printed so far; Wait compares it with its value at the start of a wait.
        /// </summary>
        private static int answers;
        /// <summary>
        /// Time of the latest printed answer; a wait with no condition ends 300 ms after it.
        /// </summary>
        private static DateTime lastAnswer;

        public static void Main(string[] args)
        {
            // Started before any phone host is launched, so it is running when the first sign-in
            // goes out.
            SocialServer.Server.UseProxy(SocialServer.Server.Start());
            var info = new SNSAppInfo
            {
                FacebookAppId = "example-facebook-id", FacebookAppSecrete = "example-facebook-secret",
                TwitterAppKey = "example-twitter-key", TwitterAppSecret = "example-twitter-secret", TwitterAppCallBack = "http://app.example/sns",
                SinaWeiboAppId = "example-weibo-id", SinaWeiboAppSecret = "example-weibo-secret", SinaWeiboAppCallBack = "http://www.app.example",
                WindowsLiveAppId = "example-live-id", WindowsLiveAppSecrete = "example-live-secret"
            };
            // Registers each app id with its secret in SocialServer.Apps; only the Facebook,
            // Twitter and Weibo keys are entered there, not the Live ones.
            SocialServer.Server.Apps[info.FacebookAppId] = info.FacebookAppSecrete;
            SocialServer.Server.Apps[info.TwitterAppKey] = info.TwitterAppSecret;
            SocialServer.Server.Apps[info.SinaWeiboAppId] = info.SinaWeiboAppSecret;

            // An argument names a JPEG file to post; without one, MakePhoto paints a small
            // picture.
            byte[] photo = args.Length > 0 ? File.ReadAllBytes(args[0]) : MakePhoto();
            foreach (Service service in new[] { Service.Facebook, Service.SkyDrive, Service.Twitter, Service.Weibo })
            {
                // One control per service, as a share page would have it.
                phone = Phone.Launch(typeof(ExampleApp), "/ExamplePage.xaml");
                phone.QuietTime = TimeSpan.FromMilliseconds(20);
                var control = (SNSControl)phone.Find("Sns");
                control.AppInfo = info;
                // Each service runs to the end, waits included, before the next host is launched.
                Use(control, service, photo);
            }
            SocialServer.Server.Posts.ForEach(p => Console.WriteLine("SocialServer keeps: " + p.Service + " " + p.File));
            Console.WriteLine("SkyDrive folder: " + Microsoft.Live.LiveConnectClient.StoreFolder);
        }

        private static void Use(SNSControl control, Service service, byte[] photo)
        {
            // Null until the AuthenticationCompleted handler runs, then its Completed value; null
            // means no answer yet.
            bool? signedIn = null;
            string albumId = null;
            // Attached before Service is set below, since setting it raises ServiceChanged and the
            // provider's events must be hooked before any sign-in answer arrives.
            control.ServiceChanged += (sender, e) =>
            {
                SNService p = control.ServiceProvider;
                p.AuthenticationCompleted += (s, a) => { signedIn = a.Completed; Print(service, "signed in: " + a.Completed + " " + a.Message); };
                p.GetUserInfoCompleted += (s, a) => Print(service, "user: " + a.Completed + " " + (a.User == null ? a.Message : a.User.Name + " " + a.User.Link));
                p.PostPhotoCompleted += (s, a) => Print(service, "post: " + a.Completed + " " + a.Message);
                p.GetAlbumCompleted += (s, a) =>
                {
                    // Keeps the id of the last album listed, or the earlier value when the call
                    // failed or listed none. Example: albums with ids a and b give albumId b.
                    albumId = a.Completed && a.Albums.data.Count > 0 ? a.Albums.data.Last().Id : albumId;
                    // Albums null means the call failed, so its message is printed instead.
                    Print(service, "albums: " + a.Completed + " " + (a.Albums == null ? a.Message : string.Join(", ", a.Albums.data.Select(al => al.Name + " (" + al.Id + ", " + al.Count + ")"))));
                };
                p.GetPhotoCompleted += (s, a) => Print(service, "photos of " + a.AlbumId + ": " + a.Completed + " " + (a.Photos == null ? a.Message : string.Join(", ", a.Photos)));
            };
            Console.WriteLine("== " + service);
            control.Service = service;
            if (service == Service.Twitter)
            {
                var browser = (WebBrowser)phone.Find("authorizationBrowser");
                // Twitter signs in through a PIN, so this waits until the authorize page in the
                // control's browser shows it.
                Wait(() => browser.PageText != null && browser.PageText.Contains("PIN"));
                Console.WriteLine("browser: " + browser.PageText);
                // Takes the first run of digits after PIN; for page text "Your PIN: 1234" the
                // group is 1234. With no match the value is empty and empty text is typed.
                phone.Type("PinCodeTextBox", Regex.Match(browser.PageText, "PIN[^0-9]*([0-9]+)").Groups[1].Value);
                phone.Tap("TwitterAuth");
            }
            // Ends as soon as the handler sets signedIn, or after 10 s with signedIn still null.
            Wait(() => signedIn != null);
            // A failed or unanswered sign-in skips posting and listing for this service.
            if (signedIn != true)
            {
                return;
            }
            // Lets answers still under way, such as the user info TwitterService requests after
            // sign-in, come in before the post.
            Wait(null);
            control.ServiceProvider.PostPhoto(new PhotoItem { Name = "example", Message = "Posted by the SocialNetwork example", Content = photo, ImageFormat = ImageFormat.Jpeg });
            Wait(null);
            control.ServiceProvider.GetAlbums();
            Wait(null);
            // GetPhotos is called only once an album id was seen; a service whose GetAlbums raises
            // nothing leaves albumId null.
            if (albumId != null)
            {
                control.ServiceProvider.GetPhotos(albumId);
                Wait(null);
            }
        }

        private static void Print(Service service, string text)
        {
            Console.WriteLine("  " + service + " " + text);
            // Each printed line counts as one answer for Wait.
            lastAnswer = DateTime.UtcNow;
            Interlocked.Increment(ref answers);
        }

        /// <summary>
        /// Pumps the phone until done, or (done null) until answers have come and stopped for a moment
        /// or none came for 1.5 s (a call the service does not support); at most 10 s.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            // Example with done null: answers is 3 at the start and one answer comes at 100 ms, so
            // answers > start and the loop stops once 300 ms pass after it, near 400 ms; with no
            // answer it stops after 1500 ms. Every wait ends by 10 s.
            int start = answers;
            DateTime begin = DateTime.UtcNow;
            while (DateTime.UtcNow - begin < TimeSpan.FromSeconds(10) && !(done != null ? done()
                : answers > start ? DateTime.UtcNow - lastAnswer > TimeSpan.FromMilliseconds(300) : DateTime.UtcNow - begin > TimeSpan.FromMilliseconds(1500)))
            {
                // Pumps the phone host between checks and sleeps 20 ms, so the condition is
                // checked at most about fifty times a second.
                phone.Pump();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A 96x64 JPEG painted in the phone's WriteableBitmap.
        /// </summary>
        private static byte[] MakePhoto()
        {
            var bitmap = new WriteableBitmap(96, 64);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                // Opaque ARGB: red grows with the column, green with the row, and blue is 0x80.
                // Example: i = 100 is column 4, row 1, giving red 8 and green 3; the largest
                // values, 190 and 189, still fit in a byte.
                bitmap.Pixels[i] = unchecked((int)0xFF000000) | ((i % 96) * 2 << 16) | ((i / 96) * 3 << 8) | 0x80;
            }
            var stream = new MemoryStream();
            // Quality 90 and orientation 0, at the bitmap's full 96x64 size.
            bitmap.SaveJpeg(stream, 96, 64, 0, 90);
            return stream.ToArray();
        }
    }
}
