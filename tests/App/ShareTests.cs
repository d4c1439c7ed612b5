using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.App
{
    public class ShareTests
    {
        [Fact]
        public void SharesTheEditedPhotoToTwitterWithThePinAndComesBackToTheSameMaskPage()
        {
            var phone = new TestPhone().Started();
            string photo = TestPhone.Photo("share.jpg", 320, 400, 160, 180, 70, 90);
            phone.Run("choose " + photo, "tap AddButton", "wait 1");
            var maskPage = phone.Phone.Page;
            Assert.Equal("MaskPage", maskPage.GetType().Name);

            string pinPage = phone.Run("tap shareButton", "type MessageTextBox Masked", "tap TwitterButton", "wait 1", "dump");
            string pin = Regex.Match(pinPage, "PIN[^0-9]*([0-9]+)").Groups[1].Value;
            string shown = phone.Run("type PinCodeTextBox " + pin, "tap TwitterAuth", "wait 1", "dump");

            Assert.Contains("Posted to Twitter.", shown);
            var post = SocialServer.Server.Posts.Last();
            Assert.Equal("twitter", post.Service);
            Assert.Equal("Masked", post.Message);
            byte[] jpeg = File.ReadAllBytes(post.File);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            phone.Run("back");
            Assert.Same(maskPage, phone.Phone.Page);
        }
    }
}
