// Stand-in for Silverlight's System.Windows.Shapes: outlines that hold their points (the renderer draws no shapes).
using System;
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
    }

    public sealed class Polygon : Shape
    {
        public Polygon()
        {
            this.Points = new PointCollection();
        }

        public PointCollection Points { get; set; }
    }

    public sealed class Polyline : Shape
    {
        public Polyline()
        {
            this.Points = new PointCollection();
        }

        public PointCollection Points { get; set; }
    }
}
