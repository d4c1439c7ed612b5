/*
 * TemplateParser turns a XAML template stream into a Template object. It loads the visual tree,
 * then finds three named roots: the template parts, the reference points and the reference shape.
 * The reference shape's polygons or polylines fill the face-shape and forehead-shape point arrays.
 * Each supported part that is present becomes a TemplatePart with its canvas position, size,
 * tag-derived face component and the centre of its matching reference point. The reference roots
 * are collapsed at the end, so they take no part in rendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;
using FaceMASK.Common;

namespace FaceMASK.Mask
{
    public class TemplateParser
    {
        public static Template Parse(Stream xamlStream)
        {
            Template template = new Template();
            var supportedParts = TemplateDef.SupportedParts;
            var supportedComponents = TemplateDef.SupportedReferenceComponents;
            var xaml = string.Empty;
            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // reused after Parse.
            using (var reader = new StreamReader(xamlStream))
            {
                xaml = reader.ReadToEnd();
            }
            template.VisualRoot = XamlReader.Load(xaml) as FrameworkElement;

            template.TemplateRoot = template.VisualRoot.FindName(TemplateDef.Templates) as FrameworkElement;
            // Part locations below are offset by this canvas position of the templates root.
            template.Location = new PointF((float)Canvas.GetLeft(template.TemplateRoot), (float)Canvas.GetTop(template.TemplateRoot));

            template.ReferencePointRoot = template.VisualRoot.FindName(TemplateDef.ReferencePoints) as FrameworkElement;
            var pointRootLeft = Canvas.GetLeft(template.ReferencePointRoot);
            var pointRootTop = Canvas.GetTop(template.ReferencePointRoot);
            template.ReferenceShapeRoot = template.VisualRoot.FindName(TemplateDef.ReferenceShape) as FrameworkElement;
            foreach (var comp in supportedComponents)
            {
                // Each component's shape is read as a Polygon, or as a Polyline when it is not a
                // Polygon.
                var shape = template.ReferenceShapeRoot.FindName(comp.Name);
                var polygon = shape as System.Windows.Shapes.Polygon;
                var polyline = shape as System.Windows.Shapes.Polyline;
                if (comp.ComponentKey != ASMFaceComponent.FPT0_FOREHEAD)
                {
                    // The lookup gives a start Index and a Count into the shared face-shape array.
                    // With Index 10 and Count 3, the shape's points 0 to 2 fill slots 10 to 12.
                    var range = ASMModelConf.Lookup(comp.ComponentKey);
                    for (int i = 0; i < range.Count; i++)
                    {
                        var point = polygon == null ? polyline.Points[i] : polygon.Points[i];
                        template.FaceShape[i + range.Index] = new PointF((float)point.X, (float)point.Y);
                    }
                }
                else
                {
                    // The forehead has its own array. As many points are read as that array holds.
                    for (int i = 0; i < template.ForeheadShape.Length; i++)
                    {
                        var point = polygon == null ? polyline.Points[i] : polygon.Points[i];
                        template.ForeheadShape[i] = new PointF((float)point.X, (float)point.Y);
                    }
                }
            }

            List<TemplatePart> partList = new List<TemplatePart>();
            foreach (string part in supportedParts)
            {
                PartId partId = EnumHelper.Parse<PartId>(part);
                // Parts are looked up by their upper-case names. A part not present in the XAML is
                // skipped, not reported.
                var element = template.TemplateRoot.FindName(part.ToUpper()) as FrameworkElement;

                if (element != null)
                {
                    var tag = element.Tag as string;
                    var reference = ASMFaceComponent.UNKNOWN;
                    // Without a tag, the part's Reference stays UNKNOWN.
                    if (!string.IsNullOrEmpty(tag))
                    {
                        reference = EnumHelper.Parse<ASMFaceComponent>(tag);
                    }
                    var left = Canvas.GetLeft(element);
                    var top = Canvas.GetTop(element);

                    // Each part's reference point is the element named P_ followed by the
                    // upper-case part name.
                    var refpointName = string.Format("P_{0}", part.ToUpper());
                    var refpoint = template.ReferencePointRoot.FindName(refpointName) as FrameworkElement;

                    var pointX = Canvas.GetLeft(refpoint) + pointRootLeft;
                    var pointY = Canvas.GetTop(refpoint) + pointRootTop;

                    // The centre is the point's canvas position plus its root's position plus half
                    // its size. For example, a left of 40, a root left of 100 and a width of 10
                    // give an X of 145.
                    pointX += refpoint.Width / 2;
                    pointY += refpoint.Height / 2;

                    partList.Add(
                        new TemplatePart()
                        {
                            Id = partId,
                            Name = part,
                            Element = element,
                            Location = new PointF((float)left, (float)top) + template.Location,
                            Size = new SizeF((float)element.Width, (float)element.Height),
                            Tag = tag,
                            Reference = reference,
                            CenterPoint = new PointF((float)pointX, (float)pointY)
                        });
                }
            }
            template.Parts = partList.ToArray();
            template.ReferencePointRoot.Visibility = System.Windows.Visibility.Collapsed;
            template.ReferenceShapeRoot.Visibility = Visibility.Collapsed;
            return template;
        }
    }
}
