// Stand-in for Silverlight's geometry and layout value types (Point, Size, Rect, Thickness, GridLength, enums).
using System;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Point && (Point)o == this;
        }

        public override int GetHashCode()
        {
            return this.X.GetHashCode() ^ this.Y.GetHashCode();
        }

    }

    public struct Size
    {
        private double width;
        private double height;

        public Size(double width, double height)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Width and Height cannot be negative.");
            }

            this.width = width;
            this.height = height;
        }

        public static Size Empty
        {
            get { return new Size { width = double.NegativeInfinity, height = double.NegativeInfinity }; }
        }

        /// <summary>
        /// Both setters store negative values as given, unlike Silverlight's Size, which throws
        /// ArgumentException when Width or Height is set below 0.
        /// </summary>
        public double Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public double Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        public static bool operator ==(Size a, Size b)
        {
            return a.width == b.width && a.height == b.height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Size && (Size)o == this;
        }

        public override int GetHashCode()
        {
            return this.width.GetHashCode() ^ this.height.GetHashCode();
        }

    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given, unlike Silverlight's Rect constructor,
        /// which throws ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height)
            : this()
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Left
        {
            get { return this.X; }
        }

        public double Top
        {
            get { return this.Y; }
        }

        public double Right
        {
            get { return this.X + this.Width; }
        }

        public double Bottom
        {
            get { return this.Y + this.Height; }
        }

    }

    public struct Thickness
    {
        public Thickness(double uniform)
            : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
            : this()
        {
            this.Value = value;
            this.GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }

        public GridUnitType GridUnitType { get; private set; }

        public bool IsAuto
        {
            get { return this.GridUnitType == GridUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return this.GridUnitType == GridUnitType.Star; }
        }

        public bool IsAbsolute
        {
            get { return this.GridUnitType == GridUnitType.Pixel; }
        }
    }
}
