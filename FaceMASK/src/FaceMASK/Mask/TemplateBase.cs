using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Image;
using System.Xml.Serialization;
using UIFramework.Controls;
using FaceMASK.Common;

namespace FaceMASK.Mask
{
    /// <summary>
    /// A template from the template list, applied to a mask
    /// </summary>
    public abstract class TemplateBase
    {
        protected TemplateItem data;

        public TemplateBase(TemplateItem item)
        {
            this.data = item;
        }

        /// <summary>
        /// Gets the template name, which FaceWrapper.Template records
        /// </summary>
        public string Name
        {
            get { return this.data.Name; }
        }

        /// <summary>
        /// Dresses the mask control with this template
        /// </summary>
        public abstract void Apply(MaskControl control, Image<byte> source, ImageTransform transform);
    }

    /// <summary>
    /// Wraps a face with the state of its mask
    /// </summary>
    public class FaceWrapper
    {
        /// <summary>
        /// Gets or sets what face is attached with this wrapper
        /// </summary>
        public FaceParty.Common.Face Face { get; set; }

        /// <summary>
        /// Gets or sets mask visibility
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets what template is applied in this wrapper. It might be null.
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Clear the template application and set mask visible
        /// </summary>
        public void Clear()
        {
            // After Clear the face shows a mask again but has no template chosen. Readers of
            // Template must handle null.
            this.IsVisible = true;
            this.Template = null;
        }
    }

    /// <summary>
    /// Face location layout
    /// </summary>
    public class FaceLayout
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Angle { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Links this layout back to the face state, which OverlayTemplate.Apply updates with the
        /// chosen template name.
        /// </summary>
        public FaceWrapper Wrapper { get; set; }
    }
}
