using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using FaceParty.Localization;
using Microsoft.Phone.Tasks;
using WindowsPhone.Host;
using Xunit;

namespace Tests.App
{
    public class EditPhotoTests
    {
        /// <summary>
        /// Four numbers per face in photo pixels: centre x, centre y, half-width, half-height.
        /// </summary>
        private static readonly int[] TwoFaces = { 180, 220, 70, 95, 460, 240, 80, 100 };

        [Fact]
        public void AddedPhotoGetsOneMaskPerFaceAndASecondChooserIsRefused()
        {
            var phone = new TestPhone().Started();
            // A chooser already open makes the add tap show the duplicate message instead of a
            // second chooser.
            new PhotoChooserTask().Show();
            phone.Run("tap AddButton");
            Assert.Contains("MessageBox: " + Strings.message_duplicate_add, PhoneOutput.Lines);

            string dump = phone.Run("choose " + TestPhone.Photo("two.jpg", 640, 480, TwoFaces), "tap AddButton", "dump");
            Assert.Contains("FaceMASK.MaskPage", dump);
            Assert.Contains("Succeeded", dump);
            // Captures each mask's left, top, width and height in screen pixels.
            var masks = Regex.Matches(dump, @"MaskControl \((\d+),(\d+) (\d+)x(\d+)\)\n");
            Assert.Equal(2, masks.Count);

            // The photo shows at 456/640 from (12,209); a box is the face widened 1.2 by 1.5, centred on it.
            double scale = 456 / 640.0;
            for (int i = 0; i < 2; i++)
            {
                var g = masks[i].Groups;
                // Example for the first face: 2 * 70 * 1.2 * 0.7125 = 119.7, so the width must lie
                // in 115.7..123.7.
                Assert.InRange(int.Parse(g[3].Value), 2 * TwoFaces[4 * i + 2] * 1.2 * scale - 4, 2 * TwoFaces[4 * i + 2] * 1.2 * scale + 4);
                Assert.InRange(int.Parse(g[4].Value), 2 * TwoFaces[4 * i + 3] * 1.5 * scale - 4, 2 * TwoFaces[4 * i + 3] * 1.5 * scale + 4);
                // Left plus half the width (integer division) is the box centre; for the first
                // face it must be near 12 + 180 * 0.7125 = 140.25.
                Assert.InRange(int.Parse(g[1].Value) + int.Parse(g[3].Value) / 2, 12 + TwoFaces[4 * i] * scale - 3, 12 + TwoFaces[4 * i] * scale + 3);
                Assert.InRange(int.Parse(g[2].Value) + int.Parse(g[4].Value) / 2, 209 + TwoFaces[4 * i + 1] * scale - 3, 209 + TwoFaces[4 * i + 1] * scale + 3);
            }

            // The default view holds both faces, in fractions of the photo.
            var view = ((UIFramework.Controls.DefaultViewBehaviour)phone.Phone.Find("defaultViewBehaviour")).DefaultView;
            // The left edge of the first face is 180 - 70 = 110, the lowest bottom is 240 + 100 =
            // 340 on the second face; both are checked to 2 decimals.
            Assert.Equal(110 / 640.0, view.X, 2);
            Assert.Equal(340 / 480.0, view.Y + view.Height, 2);
        }

        [Fact]
        public void TokenOpensThePictureWithoutTheTerms()
        {
            var phone = new TestPhone();
            // The token names a file inside the folder this variable points to.
            string pictures = Environment.GetEnvironmentVariable("PHONE_PICTURES");
            Directory.CreateDirectory(pictures);
            File.Copy(TestPhone.Photo("hub.jpg", 300, 400, 150, 200, 60, 80), Path.Combine(pictures, "hub.jpg"), true);

            string dump = phone.Run("start ?token=hub.jpg", "dump");
            Assert.Contains("FaceMASK.MaskPage", dump);
            // The 300x400 photo is drawn 1.32 times larger: 300 * 1.32 = 396 and 400 * 1.32 = 528.
            Assert.Contains("#imgViewer (42,116 396x528) Source=bitmap 300x400", dump);
            Assert.Single(Regex.Matches(dump, "MaskControl"));

            // Back from a page opened by token goes to the main page without the terms overlay.
            string back = phone.Run("back", "dump");
            Assert.Contains("FaceMASK.MainPage", back);
            Assert.DoesNotContain("TermsOfUse", back);
        }

        [Fact]
        public void PhotoWithoutFacesIsRefusedAndNotKept()
        {
            var phone = new TestPhone().Started();
            string dump = phone.Run("choose " + TestPhone.Photo("none.jpg", 320, 240), "tap AddButton", "dump");
            Assert.Contains("MessageBox: " + Strings.noneFaceDetectionState, PhoneOutput.Lines);
            Assert.Contains("FaceMASK.MainPage /MainPage.xaml ", dump);
            // A refused photo leaves no entry in the recent list.
            Assert.DoesNotContain("RecentPhoto", dump);
        }

        [Fact]
        public void OverlayWarpAndMosaicEachShowOnTheFaces()
        {
            var phone = new TestPhone().Started();
            phone.Run("choose " + TestPhone.Photo("dress.jpg", 640, 480, TwoFaces), "tap AddButton");

            // Templates: clown, glasses (warp), mosaic (selected first), helmet_blue, helmet_green (overlay).
            phone.Run("select horiSelector 1");
            Assert.True(OnFace(phone, 1, (r, g, b) => b > r + 40) > 0.9, "overlay: the helmet's blue over the face");

            phone.Run("select horiSelector 2");
            Assert.True(OnFace(phone, 1, (r, g, b) => r > 180 && g < 80 && b < 80) > 0.05, "warp: the clown's red nose and mouth lie on each face, not at the box's corner");

            phone.Run("select horiSelector 2");
            // A part of 1.1 widens the oval so it takes in the face's edge as well as the face.
            Assert.True(OnFace(phone, 1.1, (r, g, b) => r > 80 && r < 200) > 0.1, "mosaic: blocks at the face's edge average skin and background");
            // The mosaic replaces the warp, so none of the clown's red stays on the face.
            Assert.Equal(0, OnFace(phone, 1, (r, g, b) => r > 180 && g < 80 && b < 80));
        }

        /// <summary>
        /// The share of each face's screen pixels (its oval, scaled by part) that have the colour.
        /// </summary>
        private static double OnFace(TestPhone phone, double part, Func<int, int, int, bool> colour)
        {
            var screen = new WriteableBitmap(480, 800);
            screen.Render(phone.Phone.Frame, null);
            double scale = 456 / 640.0, all = 0, hits = 0;
            for (int f = 0; f < TwoFaces.Length; f += 4)
            {
                double cx = 12 + TwoFaces[f] * scale, cy = 209 + TwoFaces[f + 1] * scale;
                double rx = TwoFaces[f + 2] * scale * part, ry = TwoFaces[f + 3] * scale * part;
                for (int y = (int)(cy - ry); y <= cy + ry; y++)
                {
                    for (int x = (int)(cx - rx); x <= cx + rx; x++)
                    {
                        double dx = (x - cx) / rx, dy = (y - cy) / ry;
                        // The pixel is read before the oval test, so every face's bounding box
                        // must lie inside the 480x800 screen.
                        int p = screen.Pixels[y * 480 + x];
                        if (dx * dx + dy * dy <= 1)
                        {
                            all++;
                            // Pixels are packed ARGB ints: red in bits 16..23, green 8..15, blue
                            // 0..7.
                            hits += colour((p >> 16) & 255, (p >> 8) & 255, p & 255) ? 1 : 0;
                        }
                    }
                }
            }

            // If no pixel falls in any oval, all is 0 and the share is NaN, which fails every
            // greater-than check.
            return hits / all;
        }
    }
}
