// Stand-in for the face SDK's face detector (Microsoft.FaceSdk.Detection): boxes skin-coloured blobs instead of running a trained detector.
using System;
using System.Collections.Generic;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Core;
using Microsoft.FaceSdk.Image;

namespace Microsoft.FaceSdk.Detection
{
    /// <summary>
    /// Finds faces in a photo. The stand-in boxes each connected blob of skin-coloured pixels.
    /// </summary>
    public class MultiviewFaceDetectorWp
    {
        /// <summary>
        /// Boxes each 4-connected blob of skin-coloured pixels of colorImage (B, G, R, A) whose box
        /// is at least minSize and at most maxSize, in scan order. A blob taller than 1.4 times its
        /// width (a face over a neck) keeps the top 1.4 widths. Only pixels inside searchRegion count
        /// when it is given. A grey colorImage has no skin to find and gives no faces. step and
        /// allViews tune a scanning detector; the blob stand-in has no window to step and uses neither.
        /// </summary>
        public DetectionResult[] Detect(ImageGray image, Size minSize, Size maxSize, float step, bool allViews,
            Rectangle? searchRegion, Image<byte> colorImage)
        {
            var results = new List<DetectionResult>();
            if (colorImage == null || colorImage.Channels != Color.ArgbChannels)
            {
                return results.ToArray();
            }
            int width = colorImage.Width, height = colorImage.Height;
            var region = Rectangle.Intersect(colorImage.Region, searchRegion ?? colorImage.Region);
            // 0: not skin, 1: skin not yet labelled, 2: labelled.
            var marks = new byte[width * height];
            for (int y = region.Top; y < region.Bottom; y++)
            {
                for (int x = region.Left; x < region.Right; x++)
                {
                    marks[y * width + x] = IsSkin(colorImage.Buffer, (y * width + x) * 4) ? (byte)1 : (byte)0;
                }
            }
            var stack = new Stack<int>();
            for (int start = 0; start < marks.Length; start++)
            {
                if (marks[start] != 1)
                {
                    continue;
                }
                int left = width, right = 0, top = height, bottom = 0;
                marks[start] = 2;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), x = i % width, y = i / width;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x + 1);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y + 1);
                    Visit(marks, stack, x > 0 ? i - 1 : -1);
                    Visit(marks, stack, x < width - 1 ? i + 1 : -1);
                    Visit(marks, stack, y > 0 ? i - width : -1);
                    Visit(marks, stack, y < height - 1 ? i + width : -1);
                }
                bottom = Math.Min(bottom, top + (int)(1.4f * (right - left)));
                var box = new Rectangle(left, right, top, bottom);
                if (box.Width >= minSize.Width && box.Height >= minSize.Height &&
                    box.Width <= maxSize.Width && box.Height <= maxSize.Height)
                {
                    results.Add(new DetectionResult(box));
                }
            }
            return results.ToArray();
        }

        private static void Visit(byte[] marks, Stack<int> stack, int i)
        {
            if (i >= 0 && marks[i] == 1)
            {
                marks[i] = 2;
                stack.Push(i);
            }
        }

        /// <summary>
        /// The RGB skin rule for daylight photos: R above 95, G above 40, B above 20, spread of the
        /// three above 15, R above G by more than 15 and above B; transparent pixels are not skin.
        /// </summary>
        private static bool IsSkin(byte[] bgra, int i)
        {
            int b = bgra[i], g = bgra[i + 1], r = bgra[i + 2];
            return bgra[i + 3] > 0 && r > 95 && g > 40 && b > 20 && r - g > 15 && r > b &&
                Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b)) > 15;
        }
    }
}

namespace Microsoft.FaceSdk.Core
{
    /// <summary>
    /// One face found by the detector.
    /// </summary>
    public class DetectionResult
    {
        /// <summary>
        /// Creates a result for the face in rect.
        /// </summary>
        public DetectionResult(Rectangle rect)
        {
            this.Rect = rect;
        }

        /// <summary>
        /// The face's box in the detector's image.
        /// </summary>
        public Rectangle Rect { get; private set; }
    }
}
