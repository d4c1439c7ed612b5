/*
 * Pins down the geometry rules of FaceAlign and ImageTransform with hand-built points. It covers
 * nearest-point numbering across face shape and forehead, and per-part scale, translation and
 * rotation between a source and a moved shape. It also covers the in-plane angle from two eye
 * point groups, and how each Stretch mode places an image in a 480x800 view and maps it back.
 */
using System;
using FaceMASK.Mask;
using Microsoft.FaceSdk.Common;
using Xunit;
using Stretch = System.Windows.Media.Stretch;
using Size = System.Windows.Size;

namespace Tests.Mask
{
    public class GeometryRuleTests
    {
        // A shape with nose centre (39, 40), temples (68, 86) and chin (77) placed, moved by map.
        private static PointF[] Shape(Func<PointF, PointF> map)
        {
            var shape = new PointF[87];
            for (int i = 0; i < shape.Length; i++)
            {
                // 87 points on a 9-column grid, 10 units apart and offset by -40; for example
                // index 10 lands at (-30,-30).
                shape[i] = new PointF(i % 9 * 10 - 40, i / 9 * 10 - 40);
            }

            shape[39] = new PointF(-5, 20);
            shape[40] = new PointF(5, 20);
            shape[68] = new PointF(-50, 0);
            shape[86] = new PointF(50, 0);
            shape[77] = new PointF(0, 60);
            // map is applied to every point, so a target shape is an exact transform of the
            // source.
            return Array.ConvertAll(shape, p => map(p));
        }

        [Fact]
        public void NearestPointNumbersForeheadAfterShapeAndKeepsFirstOfATie()
        {
            var shape = new[] { new PointF(0, 0), new PointF(10, 0), new PointF(10, 0) };
            var forehead = new[] { new PointF(0, -50), new PointF(20, -50) };
            // (9,1) is equally far from indices 1 and 2, both at (10,0), and the first of them
            // wins.
            Assert.Equal(1, FaceAlign.FindNearestPoint(shape, forehead, new PointF(9, 1)));
            // Forehead points are numbered after the three shape points, so forehead point 1, at
            // (20,-50), comes back as 4.
            Assert.Equal(4, FaceAlign.FindNearestPoint(shape, forehead, new PointF(18, -45)));
        }

        [Fact]
        public void PartsMoveWithOwnPointScaledByFaceWidthAndTurned()
        {
            var source = Shape(p => p);
            var sourceForehead = new[] { new PointF(-40, -60), new PointF(0, -70) };
            // grow doubles and shifts every point. The temples 68 and 86 are 100 apart in the
            // source and 200 after grow, matching the expected scale of 2 with no rotation.
            Func<PointF, PointF> grow = p => p * 2 + new PointF(10, 20);
            // 88 lies past the 87 shape points, so with the numbering above the hat refers to
            // forehead point 1.
            var refs = new System.Collections.Generic.Dictionary<PartId, int> { { PartId.Nose, 40 }, { PartId.Hat, 88 } };

            var moved = FaceAlign.AlignWithNearestPoint(source, sourceForehead, Shape(grow), Array.ConvertAll(sourceForehead, p => grow(p)), refs);
            var nose = moved[PartId.Nose];
            Assert.Equal(new[] { 2f, 2f, 0f }, new[] { nose.ScaleX, nose.ScaleY, Math.Abs(nose.Rotation) });
            // Nose point 40 moves from (5,20) to (20,60), a translation of (15,40).
            Assert.Equal(new[] { 15f, 40f }, new[] { nose.TranslateX, nose.TranslateY });
            // Forehead point 1 moves from (0,-70) to (10,-120), a translation of (10,-50).
            Assert.Equal(new[] { 10f, -50f }, new[] { moved[PartId.Hat].TranslateX, moved[PartId.Hat].TranslateY });

            // Turned 30 degrees clockwise on screen (y down).
            float c = (float)Math.Cos(Math.PI / 6), s = (float)Math.Sin(Math.PI / 6);
            // Only the shape is turned; the forehead is passed unchanged, yet the nose still
            // reports 30 degrees.
            var turned = FaceAlign.AlignWithNearestPoint(source, sourceForehead, Shape(p => new PointF(c * p.X - s * p.Y, s * p.X + c * p.Y)), sourceForehead, refs);
            Assert.Equal(30, turned[PartId.Nose].Rotation, 3);
        }

        [Fact]
        public void InplaneAngleFollowsTheEyeLineEitherWay()
        {
            Func<float, float> angle = rightEyeY =>
            {
                var shape = new PointF[87];
                for (int i = 0; i < 8; i++)
                {
                    // Points 20..27 form one group at (-20,0) and points 28..35 another at (20,y);
                    // every other point stays at (0,0).
                    shape[20 + i] = new PointF(-20, 0);
                    shape[28 + i] = new PointF(20, rightEyeY);
                }

                return FaceAlign.GetFaceInplaneRotationAngle(shape);
            };
            Assert.Equal(0, angle(0), 3);
            // With y at 40 the line between the groups rises 40 over 40 units, and the expected
            // angle is 22.5; at -40 it is -22.5, so the sign follows the tilt.
            Assert.Equal(22.5, angle(40), 3);
            Assert.Equal(-22.5, angle(-40), 3);
        }

        [Theory]
        [InlineData(Stretch.None, 400, 600, 1, 1, 40, 100)]
        [InlineData(Stretch.Fill, 960, 400, 0.5, 2, 0, 0)]
        [InlineData(Stretch.Uniform, 960, 1280, 0.5, 0.5, 0, 80)]
        [InlineData(Stretch.UniformToFill, 1000, 1000, 0.8, 0.8, -160, 0)]
        [InlineData(Stretch.UniformToFill, 400, 1000, 1.2, 1.2, 0, -200)]
        public void StretchModesPlaceTheImageInTheViewAndMapBack(Stretch stretch, double width, double height, double scaleX, double scaleY, double originX, double originY)
        {
            // Worked cases for the 480x800 view: None centres 400x600 at (40,100). Fill gives
            // 480/960 and 800/400. Uniform takes min(0.5, 0.625) and centres the 640-high image 80
            // down. UniformToFill takes max(0.48, 0.8), so 800 wide sits at -160, or max(1.2,
            // 0.8), so 1200 high sits at -200.
            var transform = new ImageTransform { ViewSize = new Size(480, 800), Strech = stretch, SourceSize = new Size(width, height) };
            Assert.Equal(new[] { scaleX, scaleY, originX, originY }, new[] { transform.ScaleX, transform.ScaleY, transform.OriginX, transform.OriginY });
            // A round trip through view and back must return the same coordinate to 6 decimals on
            // each axis.
            Assert.Equal(100, transform.XViewToImage(transform.XImageToView(100)), 6);
            Assert.Equal(100, transform.YViewToImage(transform.YImageToView(100)), 6);
        }
    }
}
