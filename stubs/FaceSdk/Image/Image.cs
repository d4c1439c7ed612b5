// Stand-in for the face SDK's image types (Microsoft.FaceSdk.Image): interleaved pixel buffers and row/pixel pointers.
using System;
using Microsoft.FaceSdk.Common;

namespace Microsoft.FaceSdk.Image
{
    /// <summary>
    /// An image of Width x Height pixels of Channels values each, stored row by row in Buffer.
    /// </summary>
    public class Image<T> where T : struct
    {
        /// <summary>
        /// Creates a zero-filled image.
        /// </summary>
        public Image(int width, int height, int channels)
        {
            this.Width = width;
            this.Height = height;
            this.Channels = channels;
            this.Buffer = new T[width * height * channels];
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Values per pixel (1 for grey, 4 for B, G, R, A).
        /// </summary>
        public int Channels { get; private set; }

        /// <summary>
        /// Values per row.
        /// </summary>
        public int Stride
        {
            get { return this.Width * this.Channels; }
        }

        /// <summary>
        /// The pixel values, row after row.
        /// </summary>
        public T[] Buffer { get; private set; }

        /// <summary>
        /// The whole image as a rectangle.
        /// </summary>
        public Rectangle Region
        {
            get { return new Rectangle(0, this.Width, 0, this.Height); }
        }

        /// <summary>
        /// Width and height.
        /// </summary>
        public Size Size
        {
            get { return new Size(this.Width, this.Height); }
        }

        /// <summary>
        /// A copy of the part of the image inside rect (clipped to the image).
        /// </summary>
        public Image<T> SubImage(Rectangle rect)
        {
            rect = Rectangle.Intersect(this.Region, rect);
            var result = new Image<T>(rect.Width, rect.Height, this.Channels);
            for (int y = 0; y < rect.Height; y++)
            {
                Array.Copy(this.Buffer, (rect.Top + y) * this.Stride + rect.Left * this.Channels,
                    result.Buffer, y * result.Stride, result.Stride);
            }
            return result;
        }

        /// <summary>
        /// Points at the first value of row y.
        /// </summary>
        public Ptr<T> GetRowPtr(int y)
        {
            return new Ptr<T>(this.Buffer, y * this.Stride);
        }

        /// <summary>
        /// Points at the first value of pixel (x, y).
        /// </summary>
        public Ptr<T> GetPixelPtr(int x, int y)
        {
            return new Ptr<T>(this.Buffer, y * this.Stride + x * this.Channels);
        }
    }

    /// <summary>
    /// A position in an image buffer: ptr[i] reads the value i places on, ptr + n moves n values.
    /// </summary>
    public struct Ptr<T>
    {
        private readonly T[] buffer;
        private readonly int offset;

        /// <summary>
        /// Points at buffer[offset].
        /// </summary>
        public Ptr(T[] buffer, int offset)
        {
            this.buffer = buffer;
            this.offset = offset;
        }

        /// <summary>
        /// The value index places after this position.
        /// </summary>
        public T this[int index]
        {
            get { return this.buffer[this.offset + index]; }
        }

        /// <summary>
        /// Moves the position by n values.
        /// </summary>
        public static Ptr<T> operator +(Ptr<T> p, int n)
        {
            return new Ptr<T>(p.buffer, p.offset + n);
        }
    }

    /// <summary>
    /// A colour image, four bytes a pixel in the order B, G, R, A (not premultiplied).
    /// </summary>
    public class ImageARGB : Image<byte>
    {
        /// <summary>
        /// Creates a transparent black image.
        /// </summary>
        public ImageARGB(int width, int height)
            : base(width, height, Color.ArgbChannels)
        {
        }
    }

    /// <summary>
    /// A grey image, one byte a pixel.
    /// </summary>
    public class ImageGray : Image<byte>
    {
        /// <summary>
        /// Copies a grey image, or converts a B, G, R, A one by luminance (0.299 R + 0.587 G + 0.114 B).
        /// </summary>
        public ImageGray(Image<byte> source)
            : base(source.Width, source.Height, Color.GrayChannels)
        {
            var src = source.Buffer;
            if (source.Channels == Color.GrayChannels)
            {
                Array.Copy(src, this.Buffer, this.Buffer.Length);
                return;
            }
            for (int i = 0, j = 0; i < this.Buffer.Length; i++, j += source.Channels)
            {
                this.Buffer[i] = (byte)((114 * src[j] + 587 * src[j + 1] + 299 * src[j + 2] + 500) / 1000);
            }
        }
    }
}
