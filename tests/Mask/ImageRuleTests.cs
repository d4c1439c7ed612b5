/*
 * Checks DIP pixel rules on small ARGB images: how MosaicImage averages source blocks under the
 * mask's opaque pixels, and how FindROI bounds non-transparent content. Set and Get read and write
 * pixels as 4 bytes in B, G, R, A order at y * Stride + x * 4.
 */
using FaceMASK.Image;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;
using Xunit;

namespace Tests.Mask
{
    public class ImageRuleTests
    {
        private static void Set(Image<byte> image, int x, int y, int r, int g, int b, int a)
        {
            int i = y * image.Stride + x * 4;
            image.Buffer[i] = (byte)b;
            image.Buffer[i + 1] = (byte)g;
            image.Buffer[i + 2] = (byte)r;
            image.Buffer[i + 3] = (byte)a;
        }

        private static int[] Get(Image<byte> image, int x, int y)
        {
            int i = y * image.Stride + x * 4;
            return new int[] { image.Buffer[i + 2], image.Buffer[i + 1], image.Buffer[i], image.Buffer[i + 3] };
        }

        [Fact]
        public void MosaicAveragesBlocksUnderOpaqueMaskIntoMaskRegion()
        {
            // Source pixels carry their own column in R and row in G.
            var source = new ImageARGB(30, 20);
            for (int y = 0; y < 20; y++)
            {
                for (int x = 0; x < 30; x++)
                {
                    Set(source, x, y, x, y, 7, 255);
                }
            }

            // The one bright pixel sits where the clipped source starts, which is under the mask's
            // transparent pixel.
            Set(source, 5, 2, 255, 2, 7, 255);
            var mask = new ImageARGB(22, 12);
            for (int y = 0; y < 12; y++)
            {
                for (int x = 0; x < 22; x++)
                {
                    // Every mask pixel is opaque except (2,2).
                    Set(mask, x, y, 0, 0, 0, x == 2 && y == 2 ? 0 : 255);
                }
            }

            // The source region is clipped to x 5..29 and both are trimmed to 20 x 10.
            var result = DIP.MosaicImage(source, new Rectangle(5, 40, 2, 12), mask, new Rectangle(2, 24, 2, 14), 9);

            Assert.Equal(new[] { 22, 12 }, new[] { result.Width, result.Height });
            // (0,0) lies outside the mask region and (2,2) is the hole; both stay all-zero.
            Assert.Equal(new[] { 0, 0, 0, 0 }, Get(result, 0, 0));
            Assert.Equal(new[] { 0, 0, 0, 0 }, Get(result, 2, 2));
            // First block: columns 5..13, rows 2..10, the bright pixel under the hole left out.
            Assert.Equal(new[] { 9, 6, 7, 255 }, Get(result, 3, 2));
            // Trailing partial blocks: columns 23..24 (23.5 truncates) and row 11.
            Assert.Equal(new[] { 23, 6, 7, 255 }, Get(result, 21, 2));
            // Row 11 forms a block on its own, so G there is 11.
            Assert.Equal(new[] { 23, 11, 7, 255 }, Get(result, 21, 11));
        }

        [Fact]
        public void FindROIBoundsContentLowInTheImageAndIsEmptyWithout()
        {
            var image = new ImageARGB(20, 40);
            // A new image has alpha 0 everywhere and yields Rectangle.Empty.
            Assert.Equal(Rectangle.Empty, DIP.FindROI(image));

            for (int y = 30; y <= 37; y++)
            {
                for (int x = 5; x <= 9; x++)
                {
                    // An alpha of 1 is enough to count as content.
                    Set(image, x, y, 0, 0, 0, 1);
                }
            }

            // The expected rectangle is given as left, right, top, bottom with inclusive ends: x
            // 5..9 and y 30..37.
            Assert.Equal(new Rectangle(5, 9, 30, 37), DIP.FindROI(image));
        }
    }
}
