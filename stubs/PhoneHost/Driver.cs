// Stand-in for the phone's shell: reads the app's manifest, starts the app and passes it one user command a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using ShakeGestures;
using WindowsPhone.Host;

namespace PhoneHost
{
    /// <summary>
    /// The commands PhoneHost takes; the tests drive the app through this class too.
    /// </summary>
    public class Driver
    {
        private readonly Type appType;
        private readonly string firstPage;

        /// <summary>
        /// manifest: the app's Properties/WMAppManifest.xml; its DefaultTask names the first page, and the
        /// app is the Application subclass of the assembly beside it.
        /// </summary>
        public Driver(string manifest, System.Reflection.Assembly appAssembly)
        {
            var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
            this.firstPage = "/" + (string)task.Attribute("NavigationPage");
            this.appType = appAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(System.Windows.Application)));
        }

        public Phone Phone { get; private set; }

        /// <summary>
        /// Starts the app at its first page, with query (e.g. "?token=a.jpg") appended when given.
        /// </summary>
        public void Start(string query = null)
        {
            this.Phone = Phone.Launch(this.appType, this.firstPage + (query ?? string.Empty));
        }

        /// <summary>
        /// Runs one command and returns what it shows (may be empty). Unknown commands throw.
        /// </summary>
        public string Run(string line)
        {
            var args = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || args[0].StartsWith("#"))
            {
                return string.Empty;
            }

            bool done = true;
            switch (args[0].ToLowerInvariant())
            {
                case "start":
                    this.Start(args.Length > 1 ? args[1] : null);
                    break;
                case "tap":
                    done = args.Length == 2 ? this.Phone.Tap(args[1]) : this.Phone.Tap(Num(args[1]), Num(args[2]));
                    break;
                case "hold":
                    done = args.Length == 2 ? this.Phone.Hold(args[1]) : this.Phone.Hold(Num(args[1]), Num(args[2]));
                    break;
                case "drag":
                    done = args.Length == 4 ? this.Phone.Drag(args[1], Num(args[2]), Num(args[3])) : this.Phone.Drag(Num(args[1]), Num(args[2]), Num(args[3]), Num(args[4]));
                    break;
                case "pinch":
                    done = this.Phone.Pinch(Num(args[1]), Num(args[2]), Num(args[3]), Num(args[4]));
                    break;
                case "type":
                    this.Phone.Type(args[1], string.Join(" ", args.Skip(2)));
                    break;
                case "choose":
                    Phone.QueuePhoto(string.Join(" ", args.Skip(1)));
                    break;
                case "select":
                    this.Phone.Select(args[1], args.Length > 2 ? (int)Num(args[2]) : 1);
                    break;
                case "shake":
                    this.Phone.Shake(args.Length > 1 ? (ShakeType)Enum.Parse(typeof(ShakeType), args[1], true) : ShakeType.X);
                    break;
                case "rotate":
                    this.Phone.Rotate((PageOrientation)Enum.Parse(typeof(PageOrientation), args[1], true));
                    break;
                case "back":
                    this.Phone.Back();
                    break;
                case "wait":
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(args.Length > 1 ? Num(args[1]) : 1));
                    this.Phone.Pump();
                    break;
                case "deactivate":
                    this.Phone.Deactivate();
                    break;
                case "activate":
                    this.Phone.Activate();
                    break;
                case "close":
                    this.Phone.Close();
                    break;
                case "dump":
                    return this.Phone.Dump();
                case "screenshot":
                    this.Screenshot(string.Join(" ", args.Skip(1)));
                    break;
                default:
                    throw new ArgumentException("Unknown command: " + args[0]);
            }

            return done ? string.Empty : "nothing to touch there";
        }

        /// <summary>
        /// Writes what the screen shows as a PNG.
        /// </summary>
        public void Screenshot(string file)
        {
            var frame = this.Phone.Frame;
            var screen = new WriteableBitmap((int)frame.ActualWidth, (int)frame.ActualHeight);
            screen.Render(frame, null);
            using (var stream = File.Create(file))
            {
                screen.SavePng(stream);
            }
        }

        private static double Num(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
