/*
 * DIP provides the image work behind the mosaic mask. MosaicImage clips a source region and a mask
 * region to a common size and walks them in square blocks. For each block, SampleAndFill averages
 * the colours of the source pixels under the mask's opaque pixels. It then paints that average
 * into a new image the size of the mask, at the same mask positions. FindROI finds the bounding
 * box of a mask's opaque pixels by scanning from each edge inwards. All code here reads alpha from
 * byte 3 of each pixel, so 4-channel pixels are assumed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;
using FaceMASK.Mask;
using System.Windows.Resources;
using FaceMASK.Common;

namespace FaceMASK.Image
{
    public static class DIP
    {
        /// <summary>
        /// Mask the source area [imgRegion] with the mask region [maskRegion]
        /// It will only replace the mosaic part.
        /// <remarks>Performance sensitive</remarks>
        /// </summary>
        public static Image<byte> MosaicImage(Image<byte> source, Rectangle imgRegion, Image<byte> mask, Rectangle maskRegion, int blockSize)
        {
            // Both regions are clipped to their images first. Then each is cut to the smaller
            // width and height of the two, so that every source block has a mask block of the same
            // size.
            Rectangle region = Rectangle.Intersect(source.Region, imgRegion);
            Rectangle _maskRegion = Rectangle.Intersect(mask.Region, maskRegion);
            region.Right = System.Math.Min(region.Width, _maskRegion.Width) + region.Left;
            region.Bottom = System.Math.Min(region.Height, _maskRegion.Height) + region.Top;
            _maskRegion.Right = _maskRegion.Left + region.Width;
            _maskRegion.Bottom = _maskRegion.Top + region.Height;

            // The result matches the mask's size, not the source's. Only pixels under opaque mask
            // pixels inside the overlap are written; all others keep the values the new image
            // starts with.
            ImageARGB target = new ImageARGB(mask.Width, mask.Height);
            Rectangle srcRgn = Rectangle.Empty;
            Rectangle dstRgn = Rectangle.Empty;
            // The bound adds blockSize - 1 so that a partial last block is still visited. For
            // example, rows 0 to 20 with a block size of 9 give blocks 0–9, 9–18 and 18–20.
            for (int top = region.Top; top < region.Bottom + blockSize - 1; top += blockSize)
            {
                srcRgn.Top = top;
                srcRgn.Bottom = System.Math.Min(region.Bottom, srcRgn.Top + blockSize);
                // The destination block is the source block shifted by the offset between the two
                // regions' top-left corners. It is clipped to the mask region in the same way the
                // source block is clipped.
                dstRgn.Top = _maskRegion.Top + top - region.Top;
                dstRgn.Bottom = System.Math.Min(_maskRegion.Bottom, dstRgn.Top + blockSize);
                for (int left = region.Left; left < region.Right + blockSize - 1; left += blockSize)
                {
                    srcRgn.Left = left;
                    srcRgn.Right = System.Math.Min(region.Right, srcRgn.Left + blockSize);
                    dstRgn.Left = _maskRegion.Left + left - region.Left;
                    dstRgn.Right = System.Math.Min(_maskRegion.Right, dstRgn.Left + blockSize);
                    // The same rectangle is passed as both the mask block and the target block,
                    // because the target has the mask's coordinates.
                    SampleAndFill(source, srcRgn, mask, dstRgn, target, dstRgn);
                }
            }
            return target;
        }

        /// <summary>
        /// The mask and target offsets are computed with the source's channel count, so all three
        /// images must share one pixel layout.
        /// </summary>
        private static void SampleAndFill(Image<byte> source, Rectangle srcRegion, Image<byte> mask, Rectangle maskRegion, Image<byte> target, Rectangle dstRegion)
        {
            int channelCount = source.Channels;
            int r = 0, g = 0, b = 0, count = 0;
            byte[] srcBuffer = source.Buffer;
            byte[] maskBuffer = mask.Buffer;
            byte[] targetBuffer = target.Buffer;

            // Calculate the average
            for (int dy = srcRegion.Top; dy < srcRegion.Bottom; dy++)
            {
                int offset = dy * source.Stride + srcRegion.Left * channelCount;
                int maskOffset = (maskRegion.Top + dy - srcRegion.Top) * mask.Stride + maskRegion.Left * channelCount;
                for (int dx = srcRegion.Left; dx < srcRegion.Right; dx++)
                {
                    // Only source pixels under a mask pixel with alpha above zero count toward the
                    // average. Bytes 2, 1 and 0 are read as red, green and blue.
                    if (maskBuffer[maskOffset + 3] > 0)
                    {
                        r += srcBuffer[offset + 2];
                        g += srcBuffer[offset + 1];
                        b += srcBuffer[offset];
                        count++;
                    }
                    offset += channelCount;
                    maskOffset += channelCount;
                }
            }
            int finalR = 0, finalG = 0, finalB = 0;
            if (count > 0)
            {
                // Integer division truncates. For example, blue values 10, 20 and 31 sum to 61,
                // and 61 / 3 gives 20.
                finalR = r / count;
                finalG = g / count;
                finalB = b / count;

            }

            // Mask the area
            for (int dy = dstRegion.Top; dy < dstRegion.Bottom; dy++)
            {
                int offset = dy * target.Stride + dstRegion.Left * channelCount;
                int maskOffset = (maskRegion.Top + dy - dstRegion.Top) * mask.Stride + maskRegion.Left * channelCount;
                for (int dx = dstRegion.Left; dx < dstRegion.Right; dx++)
                {
                    // The test reads the same mask pixels as the averaging pass, so nothing is
                    // written when count was zero. Each written pixel gets the average colour with
                    // alpha forced to 255.
                    if (maskBuffer[maskOffset + 3] > 0)
                    {
                        targetBuffer[offset + 2] = (byte)finalR;
                        targetBuffer[offset + 1] = (byte)finalG;
                        targetBuffer[offset] = (byte)finalB;
                        targetBuffer[offset + 3] = 255;
                    }
                    offset += channelCount;
                    maskOffset += channelCount;
                }
            }
        }

        /// <summary>
        /// Find the effective region in the mask image
        /// <remarks>Performace sensitive</remarks>
        /// </summary>
        public static Rectangle FindROI(Image<byte> image)
        {
            // The minimums start at the far edge and the maximums at 0. If no opaque pixel exists,
            // minY stays at the last row and maxY stays 0, which the final check turns into
            // Rectangle.Empty.
            int minX = image.Width - 1;
            int minY = image.Height - 1;
            int maxX = 0;
            int maxY = 0;
            for (int y = 0; y < image.Height; y++)
            {
                Ptr<byte> row = image.GetRowPtr(y);
                for (int x = 0; x < image.Width; x++)
                {
                    if (row[3] > 0)
                    {
                        minY = y;
                        // The goto leaves both loops at the first hit. The next scan then starts
                        // from the bottom and stops at minY.
                        goto searchMaxY;
                    }
                    row += image.Channels;
                }
            }

            searchMaxY:
            for (int y = image.Height - 1; y >= minY; y--)
            {
                Ptr<byte> row = image.GetRowPtr(y);
                for (int x = 0; x < image.Width; x++)
                {
                    if (row[3] > 0)
                    {
                        maxY = y;
                        goto searchMinX;
                    }
                    row += image.Channels;
                }
            }

            searchMinX:
            for (int x = 0; x < image.Width; x++)
            {
                // The column scans only walk rows minY to maxY, stepping the pointer by Stride to
                // move down one row.
                Ptr<byte> col = image.GetPixelPtr(x, minY);
                for (int y = minY; y <= maxY; y++)
                {
                    if (col[3] > 0)
                    {
                        minX = x;
                        goto searchMaxX;
                    }
                    col += image.Stride;
                }
            }

            searchMaxX:
            for (int x = image.Width - 1; x >= minX; x--)
            {
                Ptr<byte> col = image.GetPixelPtr(x, minY);
                for (int y = minY; y <= maxY; y++)
                {
                    if (col[3] > 0)
                    {
                        maxX = x;
                        goto exit;
                    }
                    col += image.Stride;
                }
            }

            exit:
            if (maxX <= minX || maxY <= minY) return Rectangle.Empty;
            // maxX and maxY are the last opaque column and row themselves. They are passed after
            // minX and minY, in x-range-then-y-range order.
            return new Rectangle(minX, maxX, minY, maxY);
        }
    }
}
