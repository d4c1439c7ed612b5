// Stand-in for Silverlight's rasteriser: draws an element tree (background brushes, images per Stretch, render transforms, opacity) into a WriteableBitmap.
using System;
using System.Windows.Controls;

namespace System.Windows.Media.Imaging
{
    internal class ElementRenderer
    {
        private readonly WriteableBitmap target;

        public ElementRenderer(WriteableBitmap target)
        {
            this.target = target;
        }

        /// <summary>
        /// Draws the element (its own coordinates mapped to the bitmap by toTarget), then its children in order.
        /// </summary>
        public void Draw(UIElement element, Matrix toTarget, double opacity)
        {
            opacity *= element.Opacity;
            if (element.Visibility == Visibility.Collapsed || opacity <= 0)
            {
                return;
            }

            Size size = element.RenderSize;
            // Only a SolidColorBrush background of a Panel, Border or Control is painted here.
            // Gradient and image brushes, border strokes, text and shapes draw nothing in this
            // stub, unlike Silverlight's WriteableBitmap.Render, which renders them all.
            var brush = (element is Panel ? ((Panel)element).Background : element is Border ? ((Border)element).Background
                : element is Control ? ((Control)element).Background : null) as SolidColorBrush;
            if (brush != null)
            {
                this.Fill(toTarget, new Rect(0, 0, size.Width, size.Height), null, new Rect(), brush.Color.ToPremultiplied(), opacity);
            }

            var image = element as Image;
            var source = image == null ? null : image.Source as BitmapSource;
            if (source != null && source.PixelWidth > 0 && source.PixelHeight > 0)
            {
                Rect content = ContentRect(image.Stretch, size, source.PixelWidth, source.PixelHeight);
                double left = Math.Max(0, content.X);
                double top = Math.Max(0, content.Y);
                var clip = new Rect(left, top, Math.Min(size.Width, content.Right) - left, Math.Min(size.Height, content.Bottom) - top);
                this.Fill(toTarget, clip, source, content, 0, opacity);
            }

            // Children are drawn with no clipping: an element's Clip geometry is never read here,
            // unlike Silverlight, which cuts each element and its subtree to its Clip.
            foreach (UIElement child in element.VisualChildren)
            {
                this.Draw(child, Matrix.Multiply(Matrix.ElementToParent(child), toTarget), opacity);
            }
        }

        /// <summary>
        /// Where an image of the given pixel size lands in a box, per Stretch, centred.
        /// </summary>
        private static Rect ContentRect(Stretch stretch, Size box, int width, int height)
        {
            double sx = box.Width / width;
            double sy = box.Height / height;
            switch (stretch)
            {
                case Stretch.None:
                    sx = sy = 1;
                    break;
                case Stretch.Uniform:
                    sx = sy = Math.Min(sx, sy);
                    break;
                case Stretch.UniformToFill:
                    sx = sy = Math.Max(sx, sy);
                    break;
            }

            return new Rect((box.Width - width * sx) / 2, (box.Height - height * sy) / 2, width * sx, height * sy);
        }

        /// <summary>
        /// Blends (source-over) every bitmap pixel whose centre maps inside clip: the source image
        /// stretched over content (nearest pixel), or the solid colour when source is null.
        /// </summary>
        private void Fill(Matrix toTarget, Rect clip, BitmapSource source, Rect content, int color, double opacity)
        {
            Matrix? inverse = toTarget.Invert();
            if (inverse == null || clip.Width <= 0 || clip.Height <= 0)
            {
                return;
            }

            Matrix inv = inverse.Value;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var corner in new[] { new Point(clip.Left, clip.Top), new Point(clip.Right, clip.Top), new Point(clip.Left, clip.Bottom), new Point(clip.Right, clip.Bottom) })
            {
                Point p = toTarget.Transform(corner);
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }

            int width = this.target.PixelWidth;
            int x0 = Math.Max(0, (int)Math.Floor(minX)), x1 = Math.Min(width - 1, (int)Math.Ceiling(maxX));
            int y0 = Math.Max(0, (int)Math.Floor(minY)), y1 = Math.Min(this.target.PixelHeight - 1, (int)Math.Ceiling(maxY));
            int alpha = (int)Math.Round(Math.Min(1, opacity) * 256);
            int[] dst = this.target.Pixels;
            int[] src = source == null ? null : source.pixels;
            int sw = source == null ? 0 : source.PixelWidth, sh = source == null ? 0 : source.PixelHeight;
            double kx = source == null ? 0 : sw / content.Width;
            double ky = source == null ? 0 : sh / content.Height;
            for (int y = y0; y <= y1; y++)
            {
                // Local point of the row's first pixel centre; each step right adds (M11, M12).
                double lx = (x0 + 0.5) * inv.M11 + (y + 0.5) * inv.M21 + inv.OffsetX;
                double ly = (x0 + 0.5) * inv.M12 + (y + 0.5) * inv.M22 + inv.OffsetY;
                double lo = 0, hi = x1 - x0 + 1;
                if (!Span(lx, inv.M11, clip.Left, clip.Right, ref lo, ref hi) || !Span(ly, inv.M12, clip.Top, clip.Bottom, ref lo, ref hi))
                {
                    continue;
                }

                int first = x0 + (int)Math.Ceiling(lo), last = x0 + (int)Math.Ceiling(hi) - 1;
                double u = (lx + (first - x0) * inv.M11 - content.X) * kx, du = inv.M11 * kx;
                double v = (ly + (first - x0) * inv.M12 - content.Y) * ky, dv = inv.M12 * ky;
                for (int x = first, i = y * width + first; x <= last; x++, i++, u += du, v += dv)
                {
                    int pixel = color;
                    if (src != null)
                    {
                        int iu = (int)u, iv = (int)v;
                        pixel = src[(iv < 0 ? 0 : iv >= sh ? sh - 1 : iv) * sw + (iu < 0 ? 0 : iu >= sw ? sw - 1 : iu)];
                    }

                    dst[i] = alpha == 256 && (uint)pixel >= 0xFF000000 ? pixel : Blend(pixel, dst[i], alpha);
                }
            }
        }

        /// <summary>
        /// Narrows [lo, hi) to the steps t where start + t * step lies in [min, max); false when none do.
        /// </summary>
        private static bool Span(double start, double step, double min, double max, ref double lo, ref double hi)
        {
            if (Math.Abs(step) < 1e-12)
            {
                return start >= min && start < max && lo < hi;
            }

            double a = (min - start) / step, b = (max - start) / step;
            lo = Math.Max(lo, Math.Min(a, b));
            hi = Math.Min(hi, Math.Max(a, b));
            return Math.Ceiling(lo) < hi;
        }

        /// <summary>
        /// Source-over of premultiplied ARGB pixels, the source first scaled by alpha/256.
        /// </summary>
        private static int Blend(int src, int dst, int alpha)
        {
            uint s = (uint)src;
            if (alpha < 256)
            {
                s = ((((s >> 24) * (uint)alpha) >> 8) << 24) | (((((s >> 16) & 255) * (uint)alpha) >> 8) << 16)
                    | (((((s >> 8) & 255) * (uint)alpha) >> 8) << 8) | (((s & 255) * (uint)alpha) >> 8);
            }

            uint sa = s >> 24;
            if (sa == 255)
            {
                return (int)s;
            }

            uint d = (uint)dst;
            uint k = 255 - sa;
            return (int)((((s >> 24) + (d >> 24) * k / 255) << 24) | ((((s >> 16) & 255) + ((d >> 16) & 255) * k / 255) << 16)
                | ((((s >> 8) & 255) + ((d >> 8) & 255) * k / 255) << 8) | ((s & 255) + (d & 255) * k / 255));
        }
    }
}
