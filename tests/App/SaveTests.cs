using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FaceMASK;
using UIFramework.Controls;
using UIFramework.Photo;
using Xunit;

namespace Tests.App
{
    public class SaveTests
    {
        private static PhotoManager Photos
        {
            get { return ((FaceMASK.App)Application.Current).Persistence.PhotoManager; }
        }

        /// <summary>
        /// Starts the app with no pictures saved, on a photo 800x600 with two faces, both dressed
        /// with the second overlay.
        /// </summary>
        private static TestPhone Dressed()
        {
            var phone = new TestPhone().Started();
            // Deletes earlier saves so that Single() below sees only this test's file.
            Array.ForEach(Saved(), File.Delete);
            // Faces at (220,300) with half-size 90x120 and at (580,280) with half-size 80x110.
            phone.Run("choose " + TestPhone.Photo("two.jpg", 800, 600, 220, 300, 90, 120, 580, 280, 80, 110), "tap AddButton", "select horiSelector 2");
            return phone;
        }

        private static string[] Saved()
        {
            string folder = Environment.GetEnvironmentVariable("PHONE_PICTURES");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        /// <summary>
        /// Sum of absolute differences of blue, green and red, ignoring alpha, from 0 to 765.
        /// </summary>
        private static int Distance(int a, int b)
        {
            return Enumerable.Range(0, 3).Sum(i => Math.Abs(((a >> (8 * i)) & 0xFF) - ((b >> (8 * i)) & 0xFF)));
        }

        [Fact]
        public void SaveWritesThePhotoSizedJpegWithTheMasksWhereTheScreenShowsThem()
        {
            var phone = Dressed();
            // The masks are moved and resized before saving, so the saved file is checked against
            // the edited layout the screen shows.
            phone.Run("tap 138 400", "drag 138 400 -30 20", "tap 343 380", "pinch 343 380 1.3 25", "tap 30 230");
            string shown = phone.Run("tap saveButton", "dump");

            Assert.Contains("Here to view the photo", shown);
            string file = Assert.Single(Saved());
            Assert.Matches(@"mosaic_\d{14}\.jpg$", file);
            var image = new BitmapImage();
            image.SetSource(File.OpenRead(file));
            var saved = new WriteableBitmap(image);
            Assert.Equal(800, saved.PixelWidth);
            Assert.Equal(600, saved.PixelHeight);

            var screen = new WriteableBitmap(480, 800);
            screen.Render(phone.Phone.Frame, null);
            FrameworkElement viewer = phone.Phone.Find("imgViewer");
            // Screen pixels per photo pixel; the viewer's screen position comes from summing
            // offsets up the visual tree.
            double left = 0, top = 0, scale = viewer.ActualWidth / 800;
            for (UIElement e = viewer; e != null; e = e.VisualParent)
            {
                left += e.VisualOffset.X;
                top += e.VisualOffset.Y;
            }

            int points = 0, differ = 0;
            // A 20-pixel grid, 27 rows by 39 columns, gives 1053 sample points.
            for (int y = 10; y < 540; y += 20)
            {
                for (int x = 10; x < 790; x += 20)
                {
                    int onScreen = screen.Pixels[(int)(top + y * scale) * 480 + (int)(left + x * scale)];
                    points++;
                    differ += Distance(saved.Pixels[y * 800 + x], onScreen) > 60 ? 1 : 0;
                }
            }

            // Fewer than 1053 / 20 = 52 points may differ by more than 60.
            Assert.True(differ < points / 20, differ + " of " + points + " points differ from the screen");
            // The first face's centre must no longer be the photo's skin colour.
            Assert.True(Distance(saved.Pixels[300 * 800 + 220], unchecked((int)0xFFE0A080)) > 60, "the face is not masked");
            Assert.True(Distance(saved.Pixels[585 * 800 + 760], unchecked((int)0xFF3050A0)) > 60, "no watermark");
        }

        [Fact]
        public void LeavingKeepsTheEditWhichTheListReopensWithoutDetectingOrDeletes()
        {
            var phone = Dressed();
            var page = phone.Phone.Page;
            // Sharing and coming back keeps the same page instance and both masks.
            phone.Run("tap shareButton", "back");
            Assert.Same(page, phone.Phone.Page);
            Assert.Equal(2, phone.Masks().Length);

            Assert.Contains("RecentPhoto0", phone.Run("back", "dump"));
            phone.Run("tap RecentPhoto0");
            Assert.IsType<MaskPage>(phone.Phone.Page);
            // Reopening from the list uses the stored metadata: no detecting animation, and each
            // mask already has its data source.
            Assert.Equal(Visibility.Collapsed, phone.Phone.Find("faceDetectingAnimation").Visibility);
            Assert.All(phone.Masks(), m => Assert.NotNull(m.DataSource));
            Assert.Equal(2, phone.Masks().Length);

            // Holding the recent item deletes it from the list, the photo manager and isolated
            // storage.
            Assert.Contains("There is no item here", phone.Run("back", "hold RecentPhoto0", "dump"));
            Assert.Empty(Photos.Photos);
            Assert.Empty(IsolatedStorageFile.GetUserStoreForApplication().GetDirectoryNames("Photos/*"));
        }

        [Fact]
        public void TheEditedPhotoAndItsMetaDataComeBackAfterDeactivationAndRestart()
        {
            var phone = Dressed();
            var page = phone.Phone.Page;
            // Deactivation keeps the page instance, and the metadata still records the chosen
            // template on both faces.
            phone.Run("deactivate", "activate");
            Assert.Same(page, phone.Phone.Page);
            Assert.Equal(2, MaskPage.GetMetaData(Photos.ActivePhoto).Count(f => f.Template == "helmet_green"));

            // After a close and a new start, the only stored photo is the active one.
            phone.Run("close", "start");
            Assert.Same(Photos.Photos.Single(), Photos.ActivePhoto);
            Assert.Equal(2, MaskPage.GetMetaData(Photos.ActivePhoto).Count(f => f.Template == "helmet_green"));
            phone.Run("tap RecentPhoto0");
            Assert.All(phone.Masks(), m => Assert.NotNull(m.DataSource));
        }

        [Fact]
        public void NullFacesKeepTheOldMetaDataAndUnreadableMetaDataGivesNull()
        {
            Dressed().Run("back");
            Photo photo = Photos.Photos.Single();
            // Null faces leave the stored metadata as it was.
            MaskPage.SaveMetaData(photo, null);
            Assert.Equal(2, MaskPage.GetMetaData(photo).Length);

            // Three arbitrary bytes cannot be read as metadata, which gives null, not an
            // exception.
            photo.MetaStream = new MemoryStream(new byte[] { 1, 2, 3 });
            Assert.Null(MaskPage.GetMetaData(photo));
        }

        [Fact]
        public void SaveIgnoresTapsUntilItsStoryCompletesAndARefusedSaveCanBeTappedAgain()
        {
            var phone = Dressed();
            string pictures = Environment.GetEnvironmentVariable("PHONE_PICTURES");
            // Pointing the pictures folder at a file makes the save fail.
            Environment.SetEnvironmentVariable("PHONE_PICTURES", TestPhone.Photo("file.jpg", 8, 8));
            phone.Run("tap saveButton");
            Assert.Contains("Fail to Save Image", WindowsPhone.Host.PhoneOutput.Lines.Last());

            Environment.SetEnvironmentVariable("PHONE_PICTURES", pictures);
            phone.Run("tap saveButton");
            // Once the saved file is deleted, an immediate tap is ignored while the save's story
            // runs; after a 2-second wait the tap saves again.
            File.Delete(Assert.Single(Saved()));
            phone.Run("tap saveButton");
            Assert.Empty(Saved());
            phone.Run("wait 2", "tap saveButton");
            Assert.Single(Saved());
        }
    }
}
