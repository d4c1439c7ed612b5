/*
 * Computes per-part transforms that carry landmarks of a source face onto a target face, and
 * measures a face's in-plane tilt from its eye contours. AlignWithNearestPoint takes one
 * whole-face scale and rotation from AlignWholeFace, then gives each part its own translation.
 * Reference indices use the combined numbering that FindNearestPoint returns, where forehead
 * points follow the face shape points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common.Extension;

namespace FaceMASK.Mask
{
    public class FaceAlign
    {
        private const int NoseCtrLeft = 39;
        private const int NoseCtrRight = 40;
        private const int ChinBottom = 77;
        private const int ContourLeft = 68;
        private const int ContourRight = 86;
        private const int leftChinAnchorL = 70;
        private const int leftChinAnchorR = 39;
        private const int rightChinAnchorL = 44;
        private const int rightChinAnchorR = 84;
        private const int HatAnchorL = 2;
        private const int HatAnchorR = 2;
        private int[] leftEarIndexes = new int[] {
            ContourLeft, 69,70
        };

        private int[] rightEarIndexes = new int[] {
            ContourRight, 85, 84
        };

        /// <summary>
        /// Returns the index with the smallest (p - query) * (p - query), scanning faceShape and
        /// then forehead with one counter, so forehead point k comes back as faceShape.Count + k.
        /// Ties keep the earlier point, and empty lists give 0.
        /// </summary>
        public static int FindNearestPoint(
            IList<PointF> faceShape, IList<PointF> forehead,
            PointF query)
        {
            float minDist = float.MaxValue;
            int index = 0;
            int i = 0;
            foreach (var p in faceShape)
            {
                var dist = (p - query) * (p - query);
                if (minDist > dist)
                {
                    minDist = dist;
                    index = i;
                }
                ++i;
            }

            foreach (var p in forehead)
            {
                var dist = (p - query) * (p - query);
                if (minDist > dist)
                {
                    minDist = dist;
                    index = i;
                }
                ++i;
            }
            return index;
        }

        public static Dictionary<PartId, GeometryTransform> AlignWithNearestPoint(
            IList<PointF> sourceShape, IList<PointF> sourceForehead, 
            IList<PointF> targetShape, IList<PointF> targetForehead, 
            IDictionary<PartId, int> referencePoints)
        {
            // calculate whole face alignment
            float sx, sy, tx, ty, angle;
            // Only sx and angle are used below; angle arrives in radians and is turned into
            // degrees with its sign flipped.
            AlignWholeFace(sourceShape, targetShape, 
                out sx, out sy, out tx, out ty, out angle);
            angle = (float)(-angle * 180 / Math.PI);
            Dictionary<PartId, GeometryTransform> result = new Dictionary<PartId, GeometryTransform>();
            foreach (var pair in referencePoints)
            {
                var i = pair.Value;
                var t = PointF.Empty;
                // Indices at or above ASMModelConf.VertexCount address the forehead lists, so
                // VertexCount + 2 reads forehead point 2.
                if (i >= ASMModelConf.VertexCount)
                {
                    t = targetForehead[i - ASMModelConf.VertexCount] - sourceForehead[i - ASMModelConf.VertexCount];
                }
                else
                {
                    // Each part moves by its own reference landmark's offset between source and
                    // target, not by the whole-face offset.
                    t = targetShape[i] - sourceShape[i];
                }
                result[pair.Key] = new GeometryTransform
                {
                    ScaleX = sx,
                    ScaleY = sx,
                    TranslateX = t.X,
                    TranslateY = t.Y,
                    Rotation = angle
                };
            }
            return result;
        }

        public static float GetFaceInplaneRotationAngle(IList<PointF> faceShape)
        {
            // Each eye position is the centre of the bounding rectangle around that eye's contour
            // points.
            var leftEyeContour = ASMModelConf.Lookup( ASMFaceComponent.LeftEye );
            var rightEyeContour = ASMModelConf.Lookup(ASMFaceComponent.RightEye);
            var A = Enumerable.Range(leftEyeContour.Index, leftEyeContour.Count)
                .Select(i => faceShape[i])
                .AroundRect().Center;
            var B = Enumerable.Range(rightEyeContour.Index, rightEyeContour.Count)
                .Select(i => faceShape[i])
                .AroundRect().Center;
            var rot_vec = A - B;
            var f = Math.Atan2(rot_vec.Y, rot_vec.X);
            // Halves the angle of the vector from B to A, measured from the negative X axis: level
            // eyes with A left of B give f = π and 0 degrees, while f = -π + 0.2 gives 0.1
            // radians, about 5.73 degrees.
            var angle = ((f < 0) ? ((Math.PI + f) / 2.0) : ((f - Math.PI) / 2.0)) * 180 / Math.PI;
            return (float)angle;
        }

        private static void AlignWholeFace(
            IList<PointF> source, IList<PointF> target,
            out float sx, out float sy, out float tx, out float ty, out float angle)
        {
            // translate
            var sNose = (source[NoseCtrLeft] + source[NoseCtrRight]) / 2;
            var tNose = (target[NoseCtrLeft] + target[NoseCtrRight]) / 2;
            
            // scale
            var sFaceCenter = (source[ContourLeft] + source[ContourRight]) / 2;
            var tFaceCenter = (target[ContourLeft] + target[ContourRight]) / 2;
            var sFaceWidth = source[ContourRight] - source[ContourLeft];
            var tFaceWidth = target[ContourRight] - target[ContourLeft];
            var sFaceHeight = source[ChinBottom] - sFaceCenter;
            var tFaceHeight = target[ChinBottom] - tFaceCenter;
            sx = tFaceWidth.X / sFaceWidth.X;
            sy = tFaceHeight.Y / sFaceHeight.Y;

            tx = tNose.X - sNose.X;
            ty = tNose.Y - sNose.Y;

            // rotation
            var sLeftTheta = -Math.Atan2(sFaceWidth.Y, sFaceWidth.X);
            var tLeftTheta = -Math.Atan2(tFaceWidth.Y, tFaceWidth.X);
            var sFaceLengthTheta = Math.Atan2(sFaceHeight.Y, sFaceHeight.X);
            var tFaceLengthTheta = Math.Atan2(tFaceHeight.Y, tFaceHeight.X);
            // Measured from the vertical, so an upright face gives 0 here just as for the width
            // terms. Turning the face by θ lowers both terms by θ, so their sum changes by twice
            // the tilt, hence the halving below.
            sFaceLengthTheta = 0.5 * Math.PI - sFaceLengthTheta;
            tFaceLengthTheta = 0.5 * Math.PI - tFaceLengthTheta;
            angle = (float)((tLeftTheta + tFaceLengthTheta) - (sLeftTheta + sFaceLengthTheta)) / 2;
        }
    }
}
