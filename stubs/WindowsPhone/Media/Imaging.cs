// Stand-in for Silverlight's System.Windows.Media.Imaging: decoded bitmaps (StbImageSharp), WriteableBitmap and JPEG/PNG encoding (StbImageWriteSharp).
using System;
using System.IO;
using System.Windows.Resources;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8,
        BackgroundCreation = 16
    }

    public abstract class BitmapSource : ImageSource
    {
        /// <summary>
        /// Premultiplied ARGB, row by row.
        /// </summary>
        internal int[] pixels = new int[0];

        public int PixelWidth { get; internal set; }

        public int PixelHeight { get; internal set; }

        internal override Size PixelSize
        {
            get { return new Size(this.PixelWidth, this.PixelHeight); }
        }

        /// <summary>
        /// Decodes a whole JPEG or PNG stream (from its start when it can seek).
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            if (streamSource.CanSeek)
            {
                streamSource.Position = 0;
            }

            ImageResult image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            byte[] data = image.Data;
            var result = new int[image.Width * image.Height];
            for (int i = 0; i < result.Length; i++)
            {
                int a = data[i * 4 + 3];
                result[i] = (a << 24) | (data[i * 4] * a / 255 << 16) | (data[i * 4 + 1] * a / 255 << 8) | (data[i * 4 + 2] * a / 255);
            }

            this.pixels = result;
            this.PixelWidth = image.Width;
            this.PixelHeight = image.Height;
        }
    }

    public class BitmapImage : BitmapSource
    {
        private Uri uriSource;

        public BitmapImage()
        {
            this.CreateOptions = BitmapCreateOptions.DelayCreation;
        }

        public BitmapImage(Uri uriSource)
            : this()
        {
            this.UriSource = uriSource;
        }

        public BitmapCreateOptions CreateOptions { get; set; }

        /// <summary>
        /// Setting it loads the image through Application.GetResourceStream; a missing one leaves the bitmap empty.
        /// </summary>
        public Uri UriSource
        {
            get
            {
                return this.uriSource;
            }

            set
            {
                this.uriSource = value;
                StreamResourceInfo info = value == null ? null : Application.GetResourceStream(value);
                if (info != null && info.Stream != null)
                {
                    using (info.Stream)
                    {
                        this.SetSource(info.Stream);
                    }
                }
            }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            this.PixelWidth = pixelWidth;
            this.PixelHeight = pixelHeight;
            this.pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
            : this(source.PixelWidth, source.PixelHeight)
        {
            Array.Copy(source.pixels, this.pixels, this.pixels.Length);
        }

        /// <summary>
        /// A bitmap the element's rendered size, holding the element drawn at its top-left.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)Math.Ceiling(element.RenderSize.Width), (int)Math.Ceiling(element.RenderSize.Height))
        {
            this.Render(element, transform);
        }

        /// <summary>
        /// Premultiplied ARGB, row by row.
        /// </summary>
        public int[] Pixels
        {
            get { return this.pixels; }
        }

        /// <summary>
        /// Draws the element tree over the current pixels: the element at the bitmap's top-left,
        /// mapped by the given transform (not by its own RenderTransform).
        /// </summary>
        public void Render(UIElement element, Transform transform)
        {
            new ElementRenderer(this).Draw(element, transform == null ? Matrix.Identity : transform.Value, 1.0);
        }

        public void Invalidate()
        {
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Encodes the bitmap, scaled to the target size, as JPEG (transparent pixels come out black).
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            byte[] data = ToBytes(bitmap, targetWidth, targetHeight, false);
            new ImageWriter().WriteJpg(data, targetWidth, targetHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream, quality);
        }

        /// <summary>
        /// Encodes the bitmap as PNG (stand-in API for the host's screenshot).
        /// </summary>
        public static void SavePng(this WriteableBitmap bitmap, Stream targetStream)
        {
            byte[] data = ToBytes(bitmap, bitmap.PixelWidth, bitmap.PixelHeight, true);
            new ImageWriter().WritePng(data, bitmap.PixelWidth, bitmap.PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream);
        }

        private static byte[] ToBytes(WriteableBitmap bitmap, int width, int height, bool unpremultiply)
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int sy = y * bitmap.PixelHeight / height;
                for (int x = 0; x < width; x++)
                {
                    int p = bitmap.Pixels[sy * bitmap.PixelWidth + x * bitmap.PixelWidth / width];
                    int a = (p >> 24) & 255;
                    int k = unpremultiply && a != 0 ? a : 255;
                    int i = (y * width + x) * 4;
                    data[i] = (byte)Math.Min(255, ((p >> 16) & 255) * 255 / k);
                    data[i + 1] = (byte)Math.Min(255, ((p >> 8) & 255) * 255 / k);
                    data[i + 2] = (byte)Math.Min(255, (p & 255) * 255 / k);
                    data[i + 3] = unpremultiply ? (byte)a : (byte)255;
                }
            }

            return data;
        }
    }
}
