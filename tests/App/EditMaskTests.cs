using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FaceMASK.Mask;
using UIFramework.Controls;
using WindowsPhone.Host;
using Xunit;

namespace Tests.App
{
    public class EditMaskTests
    {
        [Fact]
        public void XShakeDressesEveryMaskAndVibratesAtMostOncePerSecondOnlyOnMaskPage()
        {
            var phone = Open();
            phone.Run("wait 1", "shake", "shake", "shake Y");
            Assert.Single(PhoneOutput.Lines, l => l == "Vibrate: 100 ms");
            Assert.All(phone.Masks(), m => Assert.NotNull(((FaceLayout)m.Tag).Wrapper.Template));
            Assert.All(phone.Masks(), m => Assert.NotNull(m.DataSource));

            phone.Run("back", "wait 1", "shake");
            Assert.Single(PhoneOutput.Lines, l => l.StartsWith("Vibrate"));
        }

        [Fact]
        public void MaskIsSelectedMovedPinchedRemovedAndResetByTouch()
        {
            var phone = Open();
            var masks = phone.Masks();
            Point home = masks[0].Position;
            double width = masks[0].MaskWidth;
            double angle = ((FaceLayout)masks[0].Tag).Angle;
            phone.Run("tap 340 380", "tap 140 365");
            Assert.Equal(1, masks[0].ArrowOpacity);
            Assert.Equal(0, masks[1].ArrowOpacity);

            phone.Run("drag 140 365 30 -20", "pinch 170 345 1.5 30");
            Assert.Equal(new Point(home.X + 30, home.Y - 20), masks[0].Position);
            Assert.Equal(width * 1.5, masks[0].MaskWidth, 6);
            Assert.Equal(angle + 30, ((CompositeTransform)masks[0].RenderTransform).Rotation, 6);

            phone.Run("tap 440 240");
            Assert.Equal(0, masks[0].ArrowOpacity);

            // Removing the selected mask unselects it: a template then dresses the mask left.
            phone.Run("tap 170 345", "tap RemoveButton", "select horiSelector 1");
            Assert.Equal(new[] { masks[1] }, phone.Masks());
            Assert.NotNull(masks[1].DataSource);

            phone.Run("tap resetButton");
            var reset = phone.Masks();
            Assert.Equal(2, reset.Length);
            Assert.All(reset, m => Assert.Null(m.DataSource));
            Assert.Equal(home, reset[1].Position);
            Assert.Equal(width, reset[1].MaskWidth, 6);
            Assert.Equal(angle, ((CompositeTransform)reset[1].RenderTransform).Rotation, 6);
        }

        [Fact]
        public void TurningThePhoneKeepsEachMaskOnItsFaceWithItsDragAndPinch()
        {
            var phone = Open();
            var masks = phone.Masks();
            phone.Run("tap 140 365", "drag 140 365 20 10", "pinch 160 375 1.2 0", "tap 340 380");
            Point place = masks[0].Position;
            double width = masks[0].MaskWidth;
            double view = phone.Phone.Find("imgViewer").ActualWidth;

            phone.Run("rotate LandscapeLeft");
            double k = phone.Phone.Find("imgViewer").ActualWidth / view;
            Assert.NotEqual(1, k, 2);
            Assert.Equal(place.X * k, masks[0].Position.X, 1);
            Assert.Equal(place.Y * k, masks[0].Position.Y, 1);
            Assert.Equal(width * k, masks[0].MaskWidth, 1);
            Assert.Equal(0, masks[1].ArrowOpacity);
            Assert.Equal(Visibility.Visible, phone.Phone.Find("vertSelector").Visibility);
            Assert.Equal(Visibility.Collapsed, phone.Phone.Find("horiSelector").Visibility);

            phone.Run("rotate LandscapeRight", "rotate Portrait");
            Assert.Equal(place.X, masks[0].Position.X, 1);
            Assert.Equal(place.Y, masks[0].Position.Y, 1);
            Assert.Equal(width, masks[0].MaskWidth, 1);
            Assert.Equal(Visibility.Visible, phone.Phone.Find("horiSelector").Visibility);
        }

        private static TestPhone Open()
        {
            var phone = new TestPhone().Started();
            phone.Run("choose " + TestPhone.Photo("two.jpg", 640, 480, 180, 220, 70, 90, 460, 240, 60, 80), "tap AddButton");
            return phone;
        }
    }
}
