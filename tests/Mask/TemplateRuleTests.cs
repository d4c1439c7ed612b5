/*
 * Checks template loading and face detection against the app's shipped assets. TemplateConf reads
 * the template list, TemplateFactory picks a class per TemplateType, and TemplateParser reads a
 * warp template's parts and reference shapes. FaceFinder is run on synthetic photos with
 * skin-coloured boxes. FaceFinder.Current is polled because it becomes non-null only after some
 * delay.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using FaceMASK.Mask;
using FaceParty.Common;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;
using Xunit;

namespace Tests.Mask
{
    public class TemplateRuleTests
    {
        private static Stream Asset(string path)
        {
            // Asset paths are taken relative to the app assembly's folder, so the assets must sit
            // beside it at run time.
            return File.OpenRead(Path.Combine(Path.GetDirectoryName(typeof(FaceMASK.App).Assembly.Location), path));
        }

        [Fact]
        public void TemplateListLoadsItemsAndRefusesBadXml()
        {
            var items = TemplateConf.Load(Asset("Assets/Mask/template.xml"));
            Assert.Equal(new[] { "clown", "glasses", "mosaic" }, items.Select(i => i.Name));
            Assert.Equal(new[] { TemplateType.Warp, TemplateType.Warp, TemplateType.Mosaic }, items.Select(i => i.Type));

            // Truncated XML yields null rather than an exception, while a null stream throws.
            Assert.Null(TemplateConf.Load(new MemoryStream(Encoding.UTF8.GetBytes("<ArrayOfTemplateItem><TemplateItem>"))));
            Assert.Throws<ArgumentNullException>(() => TemplateConf.Load(null));
        }

        [Fact]
        public void FactoryMakesEachTypeAndRefusesAnUnknownOne()
        {
            var factory = new TemplateFactory();
            Assert.IsType<OverlayTemplate>(factory.Create(new TemplateItem { Type = TemplateType.Overlay }));
            Assert.IsType<MosaicTemplate>(factory.Create(new TemplateItem { Type = TemplateType.Mosaic }));
            Assert.IsType<WarpableTemplate>(factory.Create(new TemplateItem { Type = TemplateType.Warp }));
            // An unknown type throws instead of returning null.
            Assert.Throws<InvalidOperationException>(() => factory.Create(new TemplateItem { Type = TemplateType.Unknown }));
        }

        [Fact]
        public void WarpTemplateGivesPartsReferenceShapesAndCentrePoints()
        {
            var template = TemplateParser.Parse(Asset("Assets/Mask/glasses.xaml"));

            // The parts come back with the hat first, so index 0 below is the hat.
            Assert.Equal(new[] { PartId.Hat, PartId.MiddleEye, PartId.LeftEye, PartId.RightEye }, template.Parts.Select(p => p.Id));
            var hat = template.Parts[0];
            Assert.Equal(ASMFaceComponent.Forehead, hat.Reference);
            // A part without a reference reports UNKNOWN.
            Assert.Equal(ASMFaceComponent.UNKNOWN, template.Parts[1].Reference);
            // The centre point is the middle of the part box: x is -110 + 220/2 = 0 and y is -161
            // + 80/2 = -121.
            Assert.Equal(new[] { -110f, -161f, 220f, 80f, 0f, -121f }, new[] { hat.Location.X, hat.Location.Y, hat.Size.Width, hat.Size.Height, hat.CenterPoint.X, hat.CenterPoint.Y });

            Assert.Equal(new PointF(-52, -29), template.FaceShape[20]);
            Assert.Equal(new PointF(0, -34), template.FaceShape[36]);
            Assert.Equal(new PointF(0, -91), template.ForeheadShape[2]);
            Assert.Equal(new[] { Visibility.Collapsed, Visibility.Collapsed }, new[] { template.ReferencePointRoot.Visibility, template.ReferenceShapeRoot.Visibility });
        }

        // A blue photo with skin-coloured boxes.
        private static ImageARGB Photo(int width, int height, params Rectangle[] faces)
        {
            var image = new ImageARGB(width, height);
            // Bytes go in B, G, R, A order: skin is B128 G160 R224, background is B160 G80 R48,
            // and all pixels are opaque.
            for (int i = 0; i < image.Buffer.Length; i += 4)
            {
                // i / 4 is the pixel number, so x is its remainder by width and y its quotient.
                int x = i / 4 % width, y = i / 4 / width;
                // Right and Bottom are exclusive here.
                bool skin = faces.Any(f => x >= f.Left && x < f.Right && y >= f.Top && y < f.Bottom);
                image.Buffer[i] = (byte)(skin ? 128 : 160);
                image.Buffer[i + 1] = (byte)(skin ? 160 : 80);
                image.Buffer[i + 2] = (byte)(skin ? 224 : 48);
                image.Buffer[i + 3] = 255;
            }

            return image;
        }

        private static FaceFinder Finder()
        {
            // Waits up to 10 s; if Current is still null, the first call on it fails.
            SpinWait.SpinUntil(() => FaceFinder.Current != null, 10000);
            return FaceFinder.Current;
        }

        [Fact]
        public void DetectFaceFindsEachFaceWithShapeAndForehead()
        {
            // Each box is given as left, right, top, bottom, so both are 80 x 100.
            var boxes = new[] { new Rectangle(40, 120, 50, 150), new Rectangle(250, 330, 100, 200) };
            var faces = Finder().DetectFace(Photo(400, 300, boxes), true);

            // Regions must match the drawn boxes exactly and in this order.
            Assert.Equal(boxes, faces.Select(f => f.Region));
            // Forehead point 2 must lie above shape point 36, with y growing downwards.
            Assert.All(faces, f => Assert.True(f.Forehead[2].Y < f.Shape[36].Y));
        }

        [Fact]
        public void DetectFaceMapsResultsOfALargePhotoBackToItsPixels()
        {
            // The face spans x 2000..2200 and y 100..300 of a 3200 x 400 photo; results must come
            // back in these pixel coordinates, within a couple of pixels.
            var face = Finder().DetectFace(Photo(3200, 400, new Rectangle(2000, 2200, 100, 300)), true).Single();

            Assert.InRange(face.Region.Left, 1998, 2002);
            Assert.InRange(face.Region.Bottom, 298, 302);
            Assert.InRange(face.Shape[77].Y, 280, 302);
        }

        [Fact]
        public void DetectFaceRefusesNullAndNonColourImages()
        {
            Assert.Throws<ArgumentNullException>(() => Finder().DetectFace(null, true));
            // Images built with a last argument of 3 or 2 throw.
            Assert.Throws<InvalidOperationException>(() => Finder().DetectFace(new Image<byte>(64, 64, 3), true));
            Assert.Throws<InvalidOperationException>(() => Finder().DetectFace(new Image<byte>(64, 64, 2), true));
            // An image built with a last argument of 1 gives an empty result instead of throwing.
            Assert.Empty(Finder().DetectFace(new Image<byte>(64, 64, 1), true));
        }
    }
}
