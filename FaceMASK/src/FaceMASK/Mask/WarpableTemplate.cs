using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;
using Microsoft.FaceSdk.ImageHelper;
using FaceMASK.Algorithm;
using UIFramework.Controls;

namespace FaceMASK.Mask
{
    public class WarpableTemplate : TemplateBase
    {
        public WarpableTemplate(TemplateItem item)
            : base(item)
        {
        }

        #region TemplateBase Members

        public override void Apply(MaskControl control,
            Image<byte> source,
            ImageTransform transform)
        {
            // Any failure before the data source is set leaves the control's content as it was.
            // The error only goes to the console.
            try
            {
                FaceLayout layout = control.Tag as FaceLayout;

                //Load template data
                StreamResourceInfo resourceInfo = Application.GetResourceStream(
                    new Uri(data.TemplateFile, UriKind.Relative));

                Mask.Template template = Mask.TemplateParser.Parse(resourceInfo.Stream);

                //find the nearest rect id for each part
                Dictionary<PartId, int> nearestPoints = new Dictionary<PartId, int>(template.Parts.Length);

                foreach (TemplatePart part in template.Parts)
                {
                    // Each part is anchored to the template shape point nearest its centre. It
                    // then moves with that point on the detected face.
                    nearestPoints[part.Id] = FaceAlign.FindNearestPoint(template.FaceShape, template.ForeheadShape, part.CenterPoint);
                }
                
                //calculate the transform for each part
                Dictionary<PartId, GeometryTransform> transforms = FaceAlign.AlignWithNearestPoint(template.FaceShape, template.ForeheadShape, layout.Wrapper.Face.Shape, layout.Wrapper.Face.Forehead, nearestPoints);

                //We want to transform from part center coordinate system to phone coordinate system
                foreach (TemplatePart part in template.Parts)
                {
                    GeometryTransform geoParam = null;
                    // When no transform was found for a part, this leaves geoParam null, so the
                    // part's Transform is null.
                    transforms.TryGetValue(part.Id, out geoParam);

                    //sometimes, we didnt find valid transform for some layers
                    //for example: subject turn too much, lefteyward/right eyward is almost hidden
                    part.Transform = geoParam;
                }

                //CenterX/Y is relative to FrameworkElement.ActualWidth/ActualHeight

                //update the control
                foreach (TemplatePart part in template.Parts)
                {
                    /* Widget is loacted at its parent's center, by default.
                     * So when the scale/rotation is perform, the widget's center will less than orignal location.
                     * Set some extra X/Y after transform, the widget can perform normally.
                     * Because the location/render transform center are not matched.
                     */
                    FrameworkElement element = part.Element;
                    if (part.Transform == null)
                    {
                        // A part with no transform cannot be placed on the face, so it is hidden.
                        element.Visibility = Visibility.Collapsed;
                        continue;
                    }

                    //scale centerpoint accordiong to subject.
                    double deltaX = (part.Transform.TranslateX + part.CenterPoint.X) * transform.ScaleX - part.CenterPoint.X + transform.OriginX - layout.CenterX;
                    // Like the X offset, this moves the part centre by its translation and scales
                    // it into view space. It then subtracts the layout centre, because the element
                    // starts at its parent's centre. For example, translate 10, centre 50, scale
                    // 2, origin 5 and layout centre 100 give (60*2)-50+5-100 = -25.
                    double deltaY = (part.Transform.TranslateY + part.CenterPoint.Y) * transform.ScaleY - part.CenterPoint.Y + transform.OriginY - layout.CenterY;

                    //prepare the render transform info
                    //Rotate must be performed first, since this transform use orginal matrix.
                    CompositeTransform cTransform = new CompositeTransform()
                    {
                        ScaleX = part.Transform.ScaleX * transform.ScaleX,
                        ScaleY = part.Transform.ScaleY * transform.ScaleY,
                        Rotation = part.Transform.Rotation - layout.Angle,
                        TranslateX = deltaX,
                        TranslateY = deltaY
                    };

                    // RenderTransformOrigin is a fraction of the element's size. With location 20,
                    // centre 70 and width 100, the origin is 0.5, so scale and rotation pivot on
                    // the part centre.
                    double tScaleX = (part.CenterPoint.X - part.Location.X) / part.Size.Width;
                    double tScaleY = (part.CenterPoint.Y - part.Location.Y) / part.Size.Height;

                    element.RenderTransformOrigin = new System.Windows.Point(tScaleX, tScaleY);

                    element.RenderTransform = cTransform;
                }

                // The root is shown only after every part has its transform.
                control.DataSource = template.VisualRoot;

                layout.Wrapper.Template = this.Name;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }
        #endregion
    }
}
