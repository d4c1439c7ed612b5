// Stand-in for the face SDK's geometry types (Microsoft.FaceSdk.Common): points, sizes, rectangles and channel counts.
using System;

namespace Microsoft.FaceSdk.Common
{
    /// <summary>
    /// A point with float coordinates. <c>PointF * PointF</c> is the dot product.
    /// </summary>
    public struct PointF
    {
        /// <summary>
        /// The origin.
        /// </summary>
        public static readonly PointF Empty = new PointF(0, 0);

        /// <summary>
        /// Creates a point.
        /// </summary>
        public PointF(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// The horizontal coordinate.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// The vertical coordinate, growing downwards.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Adds two points component by component.
        /// </summary>
        public static PointF operator +(PointF a, PointF b)
        {
            return new PointF(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Subtracts two points component by component.
        /// </summary>
        public static PointF operator -(PointF a, PointF b)
        {
            return new PointF(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Scales a point.
        /// </summary>
        public static PointF operator *(PointF p, float s)
        {
            return new PointF(p.X * s, p.Y * s);
        }

        /// <summary>
        /// Divides both coordinates.
        /// </summary>
        public static PointF operator /(PointF p, float s)
        {
            return new PointF(p.X / s, p.Y / s);
        }

        /// <summary>
        /// The dot product: (p - q) * (p - q) is the squared distance.
        /// </summary>
        public static float operator *(PointF a, PointF b)
        {
            return a.X * b.X + a.Y * b.Y;
        }
    }

    /// <summary>
    /// A size with float sides.
    /// </summary>
    public struct SizeF
    {
        /// <summary>
        /// Creates a size.
        /// </summary>
        public SizeF(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// The width.
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// The height.
        /// </summary>
        public float Height { get; set; }
    }

    /// <summary>
    /// A size in whole pixels.
    /// </summary>
    public struct Size
    {
        /// <summary>
        /// Creates a size.
        /// </summary>
        public Size(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// The width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The height.
        /// </summary>
        public int Height { get; set; }
    }

    /// <summary>
    /// A rectangle in whole pixels; Right and Bottom are exclusive.
    /// </summary>
    public struct Rectangle
    {
        /// <summary>
        /// The rectangle with all edges at 0.
        /// </summary>
        public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Creates a rectangle from its edges; note the order: left, right, top, bottom.
        /// </summary>
        public Rectangle(int left, int right, int top, int bottom)
        {
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        /// <summary>
        /// The left edge.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// The top edge.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// The right edge.
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// The bottom edge.
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Right less Left.
        /// </summary>
        public int Width
        {
            get { return this.Right - this.Left; }
        }

        /// <summary>
        /// Bottom less Top.
        /// </summary>
        public int Height
        {
            get { return this.Bottom - this.Top; }
        }

        /// <summary>
        /// The centre point.
        /// </summary>
        public PointF Center
        {
            get { return new PointF((this.Left + this.Right) / 2f, (this.Top + this.Bottom) / 2f); }
        }

        /// <summary>
        /// Creates a rectangle from its top-left corner and size.
        /// </summary>
        public static Rectangle FromLTWH(int left, int top, int width, int height)
        {
            return new Rectangle(left, left + width, top, top + height);
        }

        /// <summary>
        /// The overlap of two rectangles, or Empty when they do not overlap.
        /// </summary>
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            var r = new Rectangle(Math.Max(a.Left, b.Left), Math.Min(a.Right, b.Right),
                Math.Max(a.Top, b.Top), Math.Min(a.Bottom, b.Bottom));
            return (r.Width <= 0 || r.Height <= 0) ? Empty : r;
        }

        /// <summary>
        /// Scales every edge about the origin, rounding to whole pixels.
        /// </summary>
        public static Rectangle operator *(Rectangle r, float s)
        {
            return new Rectangle((int)Math.Round(r.Left * s), (int)Math.Round(r.Right * s),
                (int)Math.Round(r.Top * s), (int)Math.Round(r.Bottom * s));
        }
    }

    /// <summary>
    /// A rectangle with float edges, as AroundRect gives.
    /// </summary>
    public struct RectangleF
    {
        /// <summary>
        /// Creates a rectangle from its edges: left, right, top, bottom.
        /// </summary>
        public RectangleF(float left, float right, float top, float bottom)
        {
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        /// <summary>
        /// The left edge.
        /// </summary>
        public float Left { get; set; }

        /// <summary>
        /// The top edge.
        /// </summary>
        public float Top { get; set; }

        /// <summary>
        /// The right edge.
        /// </summary>
        public float Right { get; set; }

        /// <summary>
        /// The bottom edge.
        /// </summary>
        public float Bottom { get; set; }

        /// <summary>
        /// The centre point.
        /// </summary>
        public PointF Center
        {
            get { return new PointF((this.Left + this.Right) / 2, (this.Top + this.Bottom) / 2); }
        }
    }

    /// <summary>
    /// Channel counts of the image layouts the SDK accepts.
    /// </summary>
    public static class Color
    {
        /// <summary>
        /// One byte a pixel: grey level.
        /// </summary>
        public const int GrayChannels = 1;

        /// <summary>
        /// Four bytes a pixel, in the order B, G, R, A.
        /// </summary>
        public const int ArgbChannels = 4;
    }
}
