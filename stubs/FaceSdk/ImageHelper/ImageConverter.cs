// Stand-in for the face SDK's bitmap conversion (Microsoft.FaceSdk.ImageHelper): WriteableBitmap pixels to and from B, G, R, A images.
using System;
using System.Windows.Media.Imaging;
using Microsoft.FaceSdk.Image;

namespace Microsoft.FaceSdk.ImageHelper
{
    /// <summary>
    /// Converts between the phone's bitmaps and SDK images.
    /// </summary>
    public static class ImageConverter
    {
        /// <summary>
        /// Copies the bitmap's premultiplied ARGB pixels into an image of B, G, R, A bytes, not premultiplied.
        /// </summary>
        public static ImageARGB SystemToSdk(WriteableBitmap bitmap)
        {
            var image = new ImageARGB(bitmap.PixelWidth, bitmap.PixelHeight);
            var pixels = bitmap.Pixels;
            var buffer = image.Buffer;
            for (int i = 0; i < pixels.Length; i++)
            {
                int p = pixels[i], a = (p >> 24) & 0xFF;
                if (a == 0)
                {
                    continue;
                }
                buffer[4 * i] = (byte)Math.Min(255, ((p & 0xFF) * 255 + a / 2) / a);
                buffer[4 * i + 1] = (byte)Math.Min(255, (((p >> 8) & 0xFF) * 255 + a / 2) / a);
                buffer[4 * i + 2] = (byte)Math.Min(255, (((p >> 16) & 0xFF) * 255 + a / 2) / a);
                buffer[4 * i + 3] = (byte)a;
            }
            return image;
        }

        /// <summary>
        /// A new bitmap of a B, G, R, A image, its pixels premultiplied.
        /// </summary>
        public static WriteableBitmap SdkToSystem(Image<byte> image)
        {
            var bitmap = new WriteableBitmap(image.Width, image.Height);
            var pixels = bitmap.Pixels;
            var buffer = image.Buffer;
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = buffer[4 * i + 3];
                pixels[i] = (a << 24) | ((buffer[4 * i + 2] * a + 127) / 255 << 16) |
                    ((buffer[4 * i + 1] * a + 127) / 255 << 8) | ((buffer[4 * i] * a + 127) / 255);
            }
            return bitmap;
        }
    }
}
