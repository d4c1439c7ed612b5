/*
 * Pixelates the part of the source photo that lies under a mask control, following the mask's
 * shape. The mask's drawn image is rotated by the control's rotation and trimmed to its content.
 * The trimmed mask then selects pixels inside an equally sized box centred on the control's
 * position. The mosaic is rotated back, trimmed again, and shown in the control scaled to its mask
 * size.
 */
using System;

using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.FaceSdk.Image;
using Microsoft.FaceSdk.Common;

using UIFramework.Controls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.FaceSdk.ImageHelper;
using FaceMASK.Image;
using FaceMASK.Algorithm;
using Microsoft.Phone.Shell;

namespace FaceMASK.Mask
{
    public class MosaicTemplate : TemplateBase
    {
        public MosaicTemplate(TemplateItem item)
            : base(item)
        {
        }

        #region TemplateBase Members

        public override void Apply(MaskControl control,
                                   Image<byte> source,
                                   ImageTransform transform)
        {
            // Tag is expected to hold the FaceLayout, which is used at the end to record this
            // template's name.
            FaceLayout layout = control.Tag as FaceLayout;

            control.UpdateLayout();

            WriteableBitmap maskImage = control.GetMaskImage();

            Image<byte> img = ImageConverter.SystemToSdk(maskImage);

            // Converts degrees to radians; for example, 90 becomes about 1.571.
            double angle = (control.RenderTransform as CompositeTransform).Rotation * Math.PI / 180;

            img = CropScale.RotateImage(img, img.Region.Center, (float)angle);

            //re-calculate the mask Region
            Microsoft.FaceSdk.Common.Rectangle roi = DIP.FindROI(img);

            Image<byte> mask = img.SubImage(roi);

            //get mosaic region in source image
            // The source region has the trimmed mask's size and is centred on the control's
            // position. For example, a 100x80 mask at (200,150) gives left 150 and top 110.
            Microsoft.FaceSdk.Common.Rectangle region = Microsoft.FaceSdk.Common.Rectangle.FromLTWH((int)control.Position.X - roi.Width / 2,
                (int)control.Position.Y - roi.Height / 2,
                roi.Width, roi.Height);

            //adapt ruler
            int size = Math.Max(roi.Height / Constant.MaxVerticalBlocks, Constant.MosaicBlockSize);

            // The block size is the larger of the trimmed height divided by
            // Constant.MaxVerticalBlocks and Constant.MosaicBlockSize, so blocks never shrink
            // below that minimum.
            Image<byte> mosaic = DIP.MosaicImage(source, region, mask, mask.Region, size);

            //rotate angle to match render transform
            mosaic = CropScale.RotateImage(mosaic, mosaic.Region.Center, (float)-angle);

            //re-calculate the mosaic Region
            roi = DIP.FindROI(mosaic);

            // The mosaic was rotated by the negative angle so that the control's own rotation
            // lines it up with the photo again, and is now trimmed as the mask was.
            mosaic = mosaic.SubImage(roi);

            // Stretch.Fill sizes the trimmed mosaic to the control's MaskWidth and MaskHeight.
            System.Windows.Controls.Image imageControl = new System.Windows.Controls.Image()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Stretch = Stretch.Fill,
                Width = control.MaskWidth,
                Height = control.MaskHeight,
                Source = ImageConverter.SdkToSystem(mosaic)
            };

            control.DataSource = imageControl;

            layout.Wrapper.Template = this.Name;
        }

        #endregion
    }
}
