/*
 * Stamps a watermark image from UIFramework's resources onto a bitmap's pixels in place, blending
 * each watermark pixel over the one beneath it, and returns that same bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace UIFramework.Common
{
    /// <summary>
    /// Helpers for the app's pictures.
    /// </summary>
    public static class ImageHelper
    {
        private const string WaterMarkUri = "/UIFramework;component/Assets/WaterMark.png";
        private const int WaterMarkMargin = 8;

        /// <summary>
        /// Puts UIFramework's watermark into the bottom-right corner of the bitmap's pixels and
        /// returns the marked bitmap.
        /// </summary>
        public static WriteableBitmap CreateWaterMark(WriteableBitmap bitmap)
        {
            BitmapImage source = new BitmapImage();
            source.SetSource(Application.GetResourceStream(new Uri(WaterMarkUri, UriKind.Relative)).Stream);
            WriteableBitmap mark = new WriteableBitmap(source);
            // For a 100-pixel-wide bitmap and a 40-pixel-wide mark, left = 100 - 40 - 8 = 52.
            int left = bitmap.PixelWidth - mark.PixelWidth - WaterMarkMargin;
            int top = bitmap.PixelHeight - mark.PixelHeight - WaterMarkMargin;
            // Starting at -top skips mark rows that would fall above a bitmap too small to hold
            // the mark and margin.
            for (int y = Math.Max(0, -top); y < mark.PixelHeight; y++)
            {
                for (int x = Math.Max(0, -left); x < mark.PixelWidth; x++)
                {
                    int target = (top + y) * bitmap.PixelWidth + left + x;
                    bitmap.Pixels[target] = Blend(mark.Pixels[y * mark.PixelWidth + x], bitmap.Pixels[target]);
                }
            }
            // Invalidate makes the changed Pixels redraw.
            bitmap.Invalidate();
            return bitmap;
        }

        /// <summary>
        /// Source over destination, both premultiplied ARGB.
        /// </summary>
        private static int Blend(int source, int destination)
        {
            // With source alpha 128, inverse is 127, so a destination channel of 200 adds 200 *
            // 127 / 255 = 99.
            int inverse = 255 - (int)((uint)source >> 24);
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int channel = ((source >> shift) & 0xFF) + ((destination >> shift) & 0xFF) * inverse / 255;
                // The clamp keeps a sum over 255 from spilling into the next channel.
                result |= Math.Min(255, channel) << shift;
            }
            return result;
        }
    }
}
