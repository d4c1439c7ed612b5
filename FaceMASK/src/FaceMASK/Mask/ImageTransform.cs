/*
 * Maps coordinates between an image and the view that shows it under a Stretch mode. Setting
 * SourceSize, ViewSize or Strech to a new value reruns Measure, which recomputes ScaleX, ScaleY,
 * OriginX and OriginY. The conversion methods only read those values: view = image * scale +
 * origin, and the ViewToImage methods invert it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace FaceMASK.Mask
{
    /// <summary>
    /// Helper class to map points from image coordinate to screen coordinate or vice versa
    /// </summary>
    public class ImageTransform
    {
        /// <summary>
        /// This needs a nonzero ScaleX, so a Measure with a nonzero source width must have run
        /// first.
        /// </summary>
        public double XViewToImage(double x)
        {
            return (x - OriginX) / ScaleX;
        }

        public double YViewToImage(double y) 
        {
            return (y - OriginY) / ScaleY;
        }

        public double XImageToView(double x) 
        {
            return x * ScaleX + OriginX;
        }

        public double YImageToView(double y)
        {
            return y * ScaleY + OriginY;
        }

        public double ScaleX 
        { 
            get; 
            protected set; 
        }

        public double ScaleY 
        { 
            get; 
            protected set; 
        }

        public double OriginX 
        { 
            get; 
            protected set; 
        }

        public double OriginY 
        { 
            get; 
            protected set; 
        }

        public Size SourceSize 
        {
            get 
            { 
                return sourceSize; 
            }
            set 
            {
                // An equal value skips remeasuring; the other two setters behave the same way.
                if (sourceSize != value)
                {
                    sourceSize = value;
                    Measure();
                }
            }
        }

        public Size ViewSize 
        {
            get
            {
                return viewSize;
            }
            set
            {
                if (viewSize != value)
                {
                    viewSize = value;
                    Measure();
                }
            }
        }

        public Stretch Strech 
        {
            get 
            {
                return stretch;
            }
            set 
            {
                if (stretch != value)
                {
                    stretch = value;
                    Measure();
                }
            }
        }

        private Size sourceSize;
        private Size viewSize;
        private Stretch stretch;

        private void Measure() 
        {
            // While SourceSize is Size.Empty, the previous scale and origin stay in force.
            if (sourceSize == Size.Empty) { return; } // return to avoid divide by zero
            
            switch (Strech) 
            {
                // Pixels map one to one with the image centred, so an image larger than the view
                // gets negative origins.
                case Stretch.None:
                    ScaleX = ScaleY = 1;
                    OriginX = (ViewSize.Width - SourceSize.Width) / 2;
                    OriginY = (ViewSize.Height - SourceSize.Height) / 2;
                    break;
                case Stretch.Fill:
                    // Each axis scales on its own to fill the view, so the aspect ratio can
                    // change.
                    ScaleX = ViewSize.Width / SourceSize.Width;
                    ScaleY = ViewSize.Height / SourceSize.Height;
                    OriginX = 0;
                    OriginY = 0;
                    break;
                case Stretch.Uniform:
                    // The smaller ratio fits the whole image inside the view and centres it: view
                    // 480x800 and source 1000x1000 give scale 0.48, size 480x480, OriginX 0 and
                    // OriginY 160.
                    ScaleX = ViewSize.Width / SourceSize.Width;
                    ScaleY = ViewSize.Height / SourceSize.Height;
                    var scale = Math.Min(ScaleX, ScaleY);
                    var width = scale * SourceSize.Width;
                    var height = scale * SourceSize.Height;
                    OriginX = (ViewSize.Width - width) / 2;
                    OriginY = (ViewSize.Height - height) / 2;
                    ScaleX = scale;
                    ScaleY = scale;
                    break;
                // For example, view 480x800 and source 1000x1000 give scale 0.8, width 800 and
                // OriginX -160. Overflow is centred on both axes.
                case Stretch.UniformToFill:
                    // The larger ratio covers the whole view and crops the other axis.
                    ScaleX = ViewSize.Width / SourceSize.Width;
                    ScaleY = ViewSize.Height / SourceSize.Height;
                    var scale2 = Math.Max(ScaleX, ScaleY);
                    var width2 = scale2 * SourceSize.Width;
                    var height2 = scale2 * SourceSize.Height;
                    OriginX = (ViewSize.Width - width2) / 2;
                    OriginY = (ViewSize.Height - height2) / 2;
                    ScaleX = scale2;
                    ScaleY = scale2;
                    break;
            }
        }
    }
}
