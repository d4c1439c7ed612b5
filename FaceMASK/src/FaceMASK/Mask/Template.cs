using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common;
using System.Windows;
using Microsoft.FaceSdk.Detection;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FaceMASK.Mask
{
    /// <summary>
    /// Static names and lookup tables shared by all templates, built once by the static
    /// constructor.
    /// </summary>
    public class TemplateDef
    {
        public static readonly string ReferenceShape;
        public static readonly string Templates;
        public static readonly string ReferencePoints;
        public static readonly ReadOnlyCollection<string> SupportedParts;
        public static readonly ReadOnlyCollection<ReferenceComponent> SupportedReferenceComponents;

        static TemplateDef()
        {
            ReferenceShape = "reference";
            Templates = "template";
            ReferencePoints = "points";

            // Capacity 13 matches the PartId count; it only presizes the list.
            List<string> parts = new List<string>(13);
            // Incrementing the enum walks every value from LeftCheek to RightEye, so the members
            // must stay contiguous. A member after RightEye would be skipped, and a gap value
            // would add a numeric name.
            for (PartId key = PartId.LeftCheek; key <= PartId.RightEye; key++)
            {
                parts.Add(key.ToString());
            }
            SupportedParts = new ReadOnlyCollection<string>(parts);

            // Polygon marks a closed outline and Polyline an open one; nose, contour and forehead
            // are open.
            SupportedReferenceComponents = new ReadOnlyCollection<ReferenceComponent>(new ReferenceComponent[]
                {
                    new ReferenceComponent() { Name = "LE", PathType = typeof(Polygon), ComponentKey = ASMFaceComponent.LeftEye },
                    new ReferenceComponent() { Name = "RE", PathType = typeof(Polygon), ComponentKey = ASMFaceComponent.RightEye },
                    new ReferenceComponent() { Name = "LB", PathType = typeof(Polygon), ComponentKey = ASMFaceComponent.LeftEyebrow },
                    new ReferenceComponent() { Name = "RB", PathType = typeof(Polygon), ComponentKey = ASMFaceComponent.RightEyebrow },
                    new ReferenceComponent() { Name = "NO", PathType = typeof(Polyline), ComponentKey = ASMFaceComponent.Nose },
                    new ReferenceComponent() { Name = "MO", PathType = typeof(Polygon), ComponentKey = ASMFaceComponent.Mouth },
                    new ReferenceComponent() { Name = "IMO", PathType = typeof(Polygon), ComponentKey = ASMFaceComponent.InnerMouth },
                    new ReferenceComponent() { Name = "CON", PathType = typeof(Polyline), ComponentKey = ASMFaceComponent.Contour },
                    new ReferenceComponent() { Name = "FORE", PathType = typeof(Polyline), ComponentKey = ASMFaceComponent.Forehead }
                });
        }

    }

    public class TemplatePart
    {
        /// <summary>
        /// The name of the part. This is typically present in config
        /// configuration file
        /// </summary>
        public string Name { get; set; }
        public PartId Id { get; set; }

        /// <summary>
        /// The root element of this part. The element itself will not be
        /// drawed
        /// </summary>
        public FrameworkElement Element { get; set; }

        /// <summary>
        /// The location of the element
        /// </summary>
        public PointF Location { get; set; }
        public SizeF Size { get; set; }

        public PointF CenterPoint { get; set; }

        public string Tag { get; set; }
        public ASMFaceComponent Reference { get; set; }

        public GeometryTransform Transform { get; set; }
    }

    public class GeometryTransform
    {
        public float ScaleX;
        public float ScaleY;
        public float Rotation;
        public float TranslateX;
        public float TranslateY;
    }

    public class Template
    {
        /// <summary>
        /// Fixed-length buffers: FaceShape and ForeheadShape return these same arrays, so callers
        /// fill them in place and the lengths never change. ForeheadPts is a const, so using it
        /// above its declaration compiles.
        /// </summary>
        private Microsoft.FaceSdk.Common.PointF[] forehead = new Microsoft.FaceSdk.Common.PointF[ForeheadPts];
        private Microsoft.FaceSdk.Common.PointF[] faceShape = new Microsoft.FaceSdk.Common.PointF[ASMModelConf.VertexCount];

        private const int ForeheadPts = 5;
        public TemplatePart[] Parts { get; set; }

        public Microsoft.FaceSdk.Common.PointF Location { get; set; }

        /// <summary>
        /// Those points from the Alignment process. 
        /// </summary>
        public PointF[] FaceShape { get { return faceShape; } }
        /// <summary>
        /// Defines the forehead area.
        /// </summary>
        public PointF[] ForeheadShape { get { return forehead; } }

        /// <summary>
        /// The root element of this template. This will not be used for drawing 
        /// </summary>
        public FrameworkElement VisualRoot { get; set; }

        /// <summary>
        /// The root element of all the template parts used in this template.
        /// This will be used for drawing.
        /// </summary>
        public FrameworkElement TemplateRoot { get; set; }

        /// <summary>
        /// The root element of Reference points
        /// </summary>
        public FrameworkElement ReferencePointRoot { get; set; }

        /// <summary>
        /// The root element of reference shapes
        /// </summary>
        public FrameworkElement ReferenceShapeRoot { get; set; }
    }
}
