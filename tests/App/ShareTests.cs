/*
 * Runs the whole share flow on the phone. A photo is chosen and masked, then shared to Twitter,
 * using the PIN read off the authorization page, and next to SkyDrive from the same mask page.
 * Network replies arrive on their own time, so Until polls page dumps for the expected text
 * instead of waiting a fixed time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.App
{
    public class ShareTests
    {
        [Fact]
        public void SharesTheEditedPhotoToTwitterWithThePinAndToSkyDriveFromTheSameMaskPage()
        {
            var phone = new TestPhone().Started();
            string photo = TestPhone.Photo("share.jpg", 320, 400, 160, 180, 70, 90);
            phone.Run("choose " + photo, "tap AddButton", "wait 1");
            // Kept so the test can check that back from sharing returns this same page instance,
            // not a new one.
            var maskPage = phone.Phone.Page;
            Assert.Equal("MaskPage", maskPage.GetType().Name);

            phone.Run("tap shareButton", "type MessageTextBox Masked", "tap TwitterButton");
            // The PIN is the first run of digits after "PIN" in the dump; if none ever shows,
            // Groups[1] is empty.
            string pin = Regex.Match(Until(phone, "PIN"), "PIN[^0-9]*([0-9]+)").Groups[1].Value;
            phone.Run("type PinCodeTextBox " + pin, "tap TwitterAuth");

            Assert.Contains("Posted to Twitter.", Until(phone, "Posted"));
            var post = SocialServer.Server.Posts.Last();
            Assert.Equal("twitter", post.Service);
            Assert.Equal("Masked", post.Message);
            // The posted file must start with FF D8, the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(post.File).Take(2));
            phone.Run("back");
            Assert.Same(maskPage, phone.Phone.Page);

            // A first SkyDrive post waits for the party album that signing in creates.
            Environment.SetEnvironmentVariable("SKYDRIVE_STORE", Path.Combine(TestPhone.Folder, "SkyDrive-" + Guid.NewGuid().ToString("N")));
            // The fresh store folder has no album yet, so this post goes through the
            // album-creating path.
            phone.Run("tap shareButton", "tap SkyDriveButton");
            Assert.Contains("Posted to SkyDrive.", Until(phone, "Posted"));
        }

        /// <summary>
        /// Dumps the page until it shows text (the network answers on its own time), at most 10 s.
        /// </summary>
        private static string Until(TestPhone phone, string text)
        {
            // Starting empty makes the first check fail, so at least one dump is always taken.
            string shown = string.Empty;
            // 50 rounds of 0.2 s give the 10 s cap.
            for (int i = 0; i < 50 && !shown.Contains(text); i++)
            {
                shown = phone.Run("wait 0.2", "dump");
            }

            // On timeout the last dump is returned unchanged, leaving the caller's assertion to
            // fail.
            return shown;
        }
    }
}
