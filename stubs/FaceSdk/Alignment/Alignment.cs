// Stand-in for the face SDK's face alignment (Microsoft.FaceSdk.Alignment): a fixed 87-point mean shape fitted into the face box.
using System;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;

namespace Microsoft.FaceSdk.Alignment
{
    /// <summary>
    /// The parts of the face shape. Left and right are as seen in the image.
    /// </summary>
    public enum ASMFaceComponent
    {
        UNKNOWN = 0,
        LeftEyebrow,
        RightEyebrow,
        LeftEye,
        RightEye,
        Nose,
        Mouth,
        InnerMouth,
        Contour,
        Forehead,
        FPT0_FOREHEAD = Forehead
    }

    /// <summary>
    /// Where a component's points lie in the shape: Count points from Index on.
    /// </summary>
    public struct ASMComponentRange
    {
        /// <summary>
        /// Creates a range.
        /// </summary>
        public ASMComponentRange(int index, int count)
        {
            this.Index = index;
            this.Count = count;
        }

        /// <summary>
        /// The first point.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The number of points.
        /// </summary>
        public int Count { get; private set; }
    }

    /// <summary>
    /// The layout of the shape model: brows 0..19, eyes 20..35, nose 36..47, mouth 48..59,
    /// inner mouth 60..67, contour 68..86 (temple to temple, chin at 77). The five forehead
    /// points are not part of the shape; they are numbered after it (87..91).
    /// </summary>
    public static class ASMModelConf
    {
        /// <summary>
        /// The number of points in an aligned shape.
        /// </summary>
        public const int VertexCount = 87;

        /// <summary>
        /// The range of a component's points.
        /// </summary>
        public static ASMComponentRange Lookup(ASMFaceComponent component)
        {
            switch (component)
            {
                case ASMFaceComponent.LeftEyebrow: return new ASMComponentRange(0, 10);
                case ASMFaceComponent.RightEyebrow: return new ASMComponentRange(10, 10);
                case ASMFaceComponent.LeftEye: return new ASMComponentRange(20, 8);
                case ASMFaceComponent.RightEye: return new ASMComponentRange(28, 8);
                case ASMFaceComponent.Nose: return new ASMComponentRange(36, 12);
                case ASMFaceComponent.Mouth: return new ASMComponentRange(48, 12);
                case ASMFaceComponent.InnerMouth: return new ASMComponentRange(60, 8);
                case ASMFaceComponent.Contour: return new ASMComponentRange(68, 19);
                case ASMFaceComponent.Forehead: return new ASMComponentRange(VertexCount, 5);
                default: throw new ArgumentOutOfRangeException("component");
            }
        }
    }

    /// <summary>
    /// Places the face's landmark points. The stand-in fits the model's mean shape into the box.
    /// </summary>
    public class FaceAlignmentor
    {
        /// <summary>
        /// Points 0..67 as x, y fractions of the face box (the whole skin oval, hairline to chin).
        /// Right-side parts mirror the left ones: eyebrows and eyes run from their outer end,
        /// along the upper edge to the inner end and back along the lower edge. The nose goes
        /// from its root (36) down the left side, across the nostrils (39, 40: nose centre), up
        /// the right side and down the ridge to the tip (47). The mouths start at the left corner
        /// along the upper lip; 57 is the bottom of the lower lip, so 36 + 47 - 57 is on the forehead.
        /// </summary>
        private static readonly float[] MeanShape =
        {
            // Left eyebrow 0..9
            0.20f, 0.31f, 0.24f, 0.28f, 0.29f, 0.265f, 0.35f, 0.265f, 0.40f, 0.275f,
            0.43f, 0.29f, 0.40f, 0.295f, 0.35f, 0.29f, 0.29f, 0.29f, 0.24f, 0.30f,
            // Right eyebrow 10..19
            0.80f, 0.31f, 0.76f, 0.28f, 0.71f, 0.265f, 0.65f, 0.265f, 0.60f, 0.275f,
            0.57f, 0.29f, 0.60f, 0.295f, 0.65f, 0.29f, 0.71f, 0.29f, 0.76f, 0.30f,
            // Left eye 20..27
            0.24f, 0.38f, 0.27f, 0.355f, 0.33f, 0.345f, 0.39f, 0.355f,
            0.42f, 0.38f, 0.39f, 0.405f, 0.33f, 0.415f, 0.27f, 0.405f,
            // Right eye 28..35
            0.76f, 0.38f, 0.73f, 0.355f, 0.67f, 0.345f, 0.61f, 0.355f,
            0.58f, 0.38f, 0.61f, 0.405f, 0.67f, 0.415f, 0.73f, 0.405f,
            // Nose 36..47
            0.50f, 0.36f, 0.46f, 0.47f, 0.41f, 0.58f, 0.45f, 0.63f, 0.55f, 0.63f, 0.59f, 0.58f,
            0.54f, 0.47f, 0.50f, 0.42f, 0.50f, 0.47f, 0.50f, 0.52f, 0.50f, 0.56f, 0.50f, 0.59f,
            // Mouth 48..59
            0.38f, 0.75f, 0.42f, 0.72f, 0.46f, 0.70f, 0.50f, 0.71f, 0.54f, 0.70f, 0.58f, 0.72f,
            0.62f, 0.75f, 0.58f, 0.795f, 0.54f, 0.82f, 0.50f, 0.83f, 0.46f, 0.82f, 0.42f, 0.795f,
            // Inner mouth 60..67
            0.41f, 0.75f, 0.45f, 0.74f, 0.50f, 0.745f, 0.55f, 0.74f,
            0.59f, 0.75f, 0.55f, 0.765f, 0.50f, 0.77f, 0.45f, 0.765f
        };

        /// <summary>
        /// The shape (VertexCount points) of the face in rect, or null when rect is empty.
        /// </summary>
        public PointF[] Align(ImageGray image, Rectangle rect)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }
            var shape = new PointF[ASMModelConf.VertexCount];
            for (int i = 0; i < MeanShape.Length / 2; i++)
            {
                shape[i] = this.Place(rect, MeanShape[2 * i], MeanShape[2 * i + 1]);
            }
            // The contour follows the lower oval of the box in equal steps of angle, from the
            // left temple at eye height (68) round the chin (77) to the right temple (86).
            var contour = ASMModelConf.Lookup(ASMFaceComponent.Contour);
            double temple = Math.Acos(-0.12 / 0.49);
            for (int k = 0; k < contour.Count; k++)
            {
                double a = temple * (k - contour.Count / 2) / (contour.Count / 2);
                shape[contour.Index + k] = this.Place(rect, (float)(0.5 + 0.48 * Math.Sin(a)), (float)(0.5 + 0.49 * Math.Cos(a)));
            }
            return shape;
        }

        private PointF Place(Rectangle rect, float x, float y)
        {
            return new PointF(rect.Left + x * rect.Width, rect.Top + y * rect.Height);
        }
    }
}
