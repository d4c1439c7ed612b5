using System;
using System.IO;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using WindowsPhone.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the app as PhoneHost does, on a phone with empty storage and its own pictures and
    /// server folders, and makes the photos the tests choose.
    /// </summary>
    public sealed class TestPhone
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "facemask-tests-" + Environment.ProcessId);

        private static bool serverStarted;

        public TestPhone(bool wipe = true)
        {
            Directory.CreateDirectory(Folder);
            // The phone's isolated storage lives here, apart from other runs on this machine.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            Environment.SetEnvironmentVariable("PHONE_PICTURES", Path.Combine(Folder, "Pictures"));
            Environment.SetEnvironmentVariable("SKYDRIVE_STORE", Path.Combine(Folder, "SkyDrive"));
            if (!serverStarted)
            {
                SocialServer.Server.UseProxy(SocialServer.Server.Start(Path.Combine(Folder, "SocialServer")));
                serverStarted = true;
            }

            if (wipe)
            {
                IsolatedStorageFile.GetUserStoreForApplication().Remove();
            }

            PhoneOutput.Echo = false;
            PhoneOutput.Clear();
            string appFolder = Path.GetDirectoryName(typeof(FaceMASK.App).Assembly.Location);
            this.Driver = new PhoneHost.Driver(Path.Combine(appFolder, "Properties", "WMAppManifest.xml"), typeof(FaceMASK.App).Assembly);
        }

        public PhoneHost.Driver Driver { get; private set; }

        public Phone Phone
        {
            get { return this.Driver.Phone; }
        }

        /// <summary>
        /// Runs PhoneHost commands, one a line, and returns what the last one showed.
        /// </summary>
        public string Run(params string[] lines)
        {
            string shown = string.Empty;
            foreach (string line in lines)
            {
                shown = this.Driver.Run(line);
            }

            return shown;
        }

        /// <summary>
        /// The masks on the mask page, in the canvas's order.
        /// </summary>
        public UIFramework.Controls.MaskControl[] Masks()
        {
            return ((System.Windows.Controls.Canvas)this.Phone.Find("maskCanvas")).Children.OfType<UIFramework.Controls.MaskControl>().ToArray();
        }

        /// <summary>
        /// Starts the app and accepts the terms.
        /// </summary>
        public TestPhone Started()
        {
            this.Run("start", "tap AcceptButton");
            return this;
        }

        /// <summary>
        /// A JPEG of a plain blue background with a skin-coloured oval for each face (centre x, y,
        /// half width, half height), saved under name in the test folder.
        /// </summary>
        public static string Photo(string name, int width, int height, params int[] faces)
        {
            var bitmap = new WriteableBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int colour = unchecked((int)0xFF3050A0);
                    for (int i = 0; i + 3 < faces.Length; i += 4)
                    {
                        double dx = (x - faces[i]) / (double)faces[i + 2];
                        double dy = (y - faces[i + 1]) / (double)faces[i + 3];
                        if (dx * dx + dy * dy <= 1)
                        {
                            colour = unchecked((int)0xFFE0A080);
                        }
                    }

                    bitmap.Pixels[y * width + x] = colour;
                }
            }

            string path = Path.Combine(Folder, name);
            using (var stream = File.Create(path))
            {
                bitmap.SaveJpeg(stream, width, height, 0, 95);
            }

            return path;
        }
    }
}
