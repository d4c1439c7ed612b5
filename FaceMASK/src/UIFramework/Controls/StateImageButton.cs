using System.Windows.Controls;
using System.Windows.Media;

namespace UIFramework.Controls
{
    /// <summary>
    /// A button drawn as an image: NormalImage, and PressedImage while it is pressed.
    /// </summary>
    public class StateImageButton : Button
    {
        private readonly Image image = new Image { Stretch = Stretch.Uniform };
        private ImageSource normalImage;
        private ImageSource pressedImage;

        public StateImageButton()
        {
            this.Content = this.image;
        }

        /// <summary>
        /// Gets or sets the image shown when the button is not pressed.
        /// </summary>
        public ImageSource NormalImage
        {
            get
            {
                return this.normalImage;
            }
            set
            {
                this.normalImage = value;
                this.image.Source = value;
            }
        }

        /// <summary>
        /// Gets or sets the image shown while the button is pressed.
        /// </summary>
        public ImageSource PressedImage
        {
            get
            {
                return this.pressedImage;
            }
            set
            {
                this.pressedImage = value;
            }
        }
    }
}
