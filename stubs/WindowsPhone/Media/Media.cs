// Stand-in for Silverlight's System.Windows.Media: colours, brushes, transforms and the matrix they map points with.
using System;
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// The colour as one premultiplied ARGB pixel, as WriteableBitmap.Pixels holds it.
        /// </summary>
        internal int ToPremultiplied()
        {
            return (this.A << 24) | (this.R * this.A / 255 << 16) | (this.G * this.A / 255 << 8) | (this.B * this.A / 255);
        }
    }

    public static class Colors
    {
        public static Color Transparent
        {
            get { return Color.FromArgb(0, 255, 255, 255); }
        }

        public static Color Black
        {
            get { return Color.FromArgb(255, 0, 0, 0); }
        }

        public static Color White
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }
    }

    public class PointCollection : Collection<Point>
    {
    }

    /// <summary>
    /// An affine map of points (row vector times matrix): x' = x*M11 + y*M21 + OffsetX, y' = x*M12 + y*M22 + OffsetY.
    /// </summary>
    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
            : this()
        {
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
        }

        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public static Matrix Identity
        {
            get { return new Matrix(1, 0, 0, 1, 0, 0); }
        }

        public Point Transform(Point point)
        {
            return new Point(
                point.X * this.M11 + point.Y * this.M21 + this.OffsetX,
                point.X * this.M12 + point.Y * this.M22 + this.OffsetY);
        }

        /// <summary>
        /// The map that applies first, then second.
        /// </summary>
        public static Matrix Multiply(Matrix first, Matrix second)
        {
            return new Matrix(
                first.M11 * second.M11 + first.M12 * second.M21,
                first.M11 * second.M12 + first.M12 * second.M22,
                first.M21 * second.M11 + first.M22 * second.M21,
                first.M21 * second.M12 + first.M22 * second.M22,
                first.OffsetX * second.M11 + first.OffsetY * second.M21 + second.OffsetX,
                first.OffsetX * second.M12 + first.OffsetY * second.M22 + second.OffsetY);
        }

        /// <summary>
        /// The inverse map; null when the matrix flattens the plane (a zero scale).
        /// </summary>
        public Matrix? Invert()
        {
            double det = this.M11 * this.M22 - this.M12 * this.M21;
            if (Math.Abs(det) < 1e-12)
            {
                return null;
            }

            return new Matrix(
                this.M22 / det,
                -this.M12 / det,
                -this.M21 / det,
                this.M11 / det,
                (this.M21 * this.OffsetY - this.M22 * this.OffsetX) / det,
                (this.M12 * this.OffsetX - this.M11 * this.OffsetY) / det);
        }

        public static Matrix Translation(double x, double y)
        {
            return new Matrix(1, 0, 0, 1, x, y);
        }

        /// <summary>
        /// Maps the element's own coordinates into its visual parent's: RenderTransform about
        /// (RenderTransformOrigin × RenderSize), then the arranged offset.
        /// </summary>
        public static Matrix ElementToParent(UIElement element)
        {
            return Multiply(RenderTransformOf(element), Translation(element.VisualOffset.X, element.VisualOffset.Y));
        }

        /// <summary>
        /// The element's RenderTransform about its RenderTransformOrigin (identity when it has none).
        /// </summary>
        private static Matrix RenderTransformOf(UIElement element)
        {
            if (element.RenderTransform == null)
            {
                return Identity;
            }

            double cx = element.RenderTransformOrigin.X * element.RenderSize.Width;
            double cy = element.RenderTransformOrigin.Y * element.RenderSize.Height;
            return Multiply(Multiply(Translation(-cx, -cy), element.RenderTransform.Value), Translation(cx, cy));
        }
    }

    public abstract partial class Transform
    {
        /// <summary>
        /// The transform as a matrix about the element's top-left (stand-in API for rendering and hit testing).
        /// </summary>
        public abstract Matrix Value { get; }
    }

    public class CompositeTransform : Transform
    {
        public CompositeTransform()
        {
            this.ScaleX = 1;
            this.ScaleY = 1;
        }

        public double ScaleX { get; set; }

        public double ScaleY { get; set; }

        /// <summary>
        /// Clockwise, in degrees.
        /// </summary>
        public double Rotation { get; set; }

        public double TranslateX { get; set; }

        public double TranslateY { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        /// <summary>
        /// Scale, then rotate, both about (CenterX, CenterY), then translate.
        /// </summary>
        public override Matrix Value
        {
            get
            {
                double rad = this.Rotation * Math.PI / 180;
                double cos = Math.Cos(rad);
                double sin = Math.Sin(rad);
                var scaleRotate = new Matrix(this.ScaleX * cos, this.ScaleX * sin, -this.ScaleY * sin, this.ScaleY * cos, 0, 0);
                return Matrix.Multiply(
                    Matrix.Multiply(Matrix.Translation(-this.CenterX, -this.CenterY), scaleRotate),
                    Matrix.Translation(this.CenterX + this.TranslateX, this.CenterY + this.TranslateY));
            }
        }
    }
}
