/*
 * OverlayTemplate dresses a mask control with a fixed picture. It builds an Image element from the
 * template's file, centred and uniformly stretched to the control's mask size, and sets it as the
 * control's DataSource. It then records its template name on the face wrapper held in the
 * control's Tag. The control's Tag must be a FaceLayout.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.FaceSdk.Image;
using UIFramework.Controls;
using System.Windows;
using System.Windows.Resources;

namespace FaceMASK.Mask
{
    public class OverlayTemplate : TemplateBase
    {
        public OverlayTemplate(TemplateItem item)
            : base(item)
        { }

        public override void Apply(MaskControl control, Image<byte> source, ImageTransform transform)
        {
            FaceLayout layout = control.Tag as FaceLayout;

            var mask = new System.Windows.Controls.Image();
            mask.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            mask.VerticalAlignment = VerticalAlignment.Center;
            mask.Stretch = Stretch.Uniform;
            mask.Width = control.MaskWidth;
            mask.Height = control.MaskHeight;
            mask.Source = new BitmapImage(new Uri(data.TemplateFile, UriKind.Relative));
            control.DataSource = mask;
            // This records which template now covers the face. It relies on control.Tag having
            // held a FaceLayout.
            layout.Wrapper.Template = base.Name;
        }
    }
}
