// Stand-in for Silverlight's System.Windows.Media base types that the element tree names; the files in Media/ build on them.
namespace System.Windows.Media
{
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public abstract partial class Brush
    {
    }

    public abstract partial class Transform
    {
    }

    public abstract partial class ImageSource
    {
        /// <summary>
        /// The decoded size in pixels, for Image layout (BitmapSource overrides it with PixelWidth x PixelHeight).
        /// </summary>
        internal virtual Size PixelSize
        {
            get { return new Size(0, 0); }
        }
    }
}
