/*
 * Detects and aligns faces through one shared instance, built on a thread-pool thread when the
 * type is first used. DetectFace downscales large images, finds face rectangles and aligns
 * landmarks in each. It maps them back to input scale and adds five interpolated forehead points.
 * Current stays null until the background creation finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Common.Extension;
using Microsoft.FaceSdk.Detection;
using Microsoft.FaceSdk.Image;

namespace FaceParty.Common
{
    public class FaceFinder
    {
        /// <summary>
        /// Maximum size of picture to detect face.
        /// </summary>
        private const int MaxImageDimension = 1600;

        private const int MinFaceSize = 48;

        private const float DetectorStep = 0.11f;

        public static readonly object SyncRoot = new object();

        public static FaceFinder Current
        { 
            get; 
            private set;
        }

        static FaceFinder()
        {
            // The static constructor returns at once, and Current is set later on the pool thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Create));
        }

        private FaceFinder() 
        {
            Initialize();
        }

        private static void Create(object obj)
        {
            // Ensure thread safe
            if (Current == null)
            {
                lock (SyncRoot) 
                {
                    // A second check inside the lock keeps two callers from both creating an
                    // instance.
                    if (Current == null)
                    {
                        Current = new FaceFinder();
                    }
                }
            }
        }

        /// <summary>
        /// Detect face from image.
        /// </summary>
        public Face[] DetectFace(Image<byte> image, bool fDetectFacesOnTopOfScaleSpace)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image", "Invalid parameter.");
            }

            if (image.Channels != Color.GrayChannels &&
                image.Channels != Color.ArgbChannels) 
            {
                throw new InvalidOperationException("Color image required.");
            }
            
            try         // To catch `NotSupportedException' on Nokia Lumia 635
            {
                var scaledImage = image;
                float scale = 1f;

                // Only images over the limit in either dimension are scaled; otherwise scale stays
                // 1 and so does invScale.
                if (scaledImage.Width > MaxImageDimension || scaledImage.Height > MaxImageDimension)
                {
                    scaledImage = CropScale.ScaleImage(image, MaxImageDimension, out scale);
                }

                var grayImage = new ImageGray(scaledImage);

                // Perform detection
                var rects = _detector.Detect(grayImage, new Size(MinFaceSize, MinFaceSize), grayImage.Size, DetectorStep, 
                                             true, null, scaledImage);

                // Align detected faces
                var faces = new List<Face>(rects.Length);

                float invScale = 1f / scale;
                foreach (var r in rects)
                {
                    var shape = _alignmentor.Align(grayImage, r.Rect);
                    // Faces whose alignment fails are dropped, so the result can be shorter than
                    // the rectangle list.
                    if (shape == null) continue;

                    Func<PointF, PointF> fInverseFit = p => p * invScale;
                    // Landmarks were found on the scaled image, and multiplying by invScale
                    // returns them to input coordinates; for example, scale 0.5 gives invScale 2.
                    shape.UpdateEach(fInverseFit);
                    faces.Add(new Face
                    {
                        Shape = shape,
                        Region = r.Rect * invScale,
                        Forehead = InterpolateForehead(shape)
                    });
                }

                return faces.ToArray();
            }
            catch (Exception)           // Catch `System.NotSupportedException' and `System.ArgumentException'
            {
                return new Face[0];
            }
        }

        /// <summary>
        /// Needs at least 87 shape points. Points 0 and 4 extend landmarks 68 and 86 outward by
        /// half their step from 69 and 85, and point 2 is 36 + 47 - 57. Points 1 and 3 push the 0-2
        /// and 2-4 midpoints away from the 0-4 centre by half that distance; for example, points 0,
        /// 4, 2 at (0,0), (100,0), (50,-60) put point 1 at (12.5,-45).
        /// </summary>
        public static PointF[] InterpolateForehead(IList<PointF> faceShape)
        {
            var forehead = new PointF[5];
            forehead[2] = faceShape[36] + faceShape[47]  - faceShape[57];
            forehead[0] = faceShape[68] - (faceShape[69] - faceShape[68])/2;
            forehead[4] = faceShape[86] - (faceShape[85] - faceShape[86])/2;

            var ctr = (forehead[0] + forehead[4])/2;
            var c1 = (forehead[0] + forehead[2])/2;
            var c2 = (forehead[2] + forehead[4])/2;
            forehead[1] = c1 - (ctr - c1)/2;
            forehead[3] = c2 - (ctr - c2)/2;

            return forehead;
        }

        private void Initialize()
        {
            _detector = new MultiviewFaceDetectorWp();
            _alignmentor = new FaceAlignmentor();
        }

        private MultiviewFaceDetectorWp _detector;
        private FaceAlignmentor _alignmentor;
    }
}
