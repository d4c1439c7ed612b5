/*
 * TemplateFactory turns a TemplateItem into the template class for its Type: Overlay, Mosaic or
 * Warp.
 */
using System;
using System.Windows;
using FaceMASK.Common;

namespace FaceMASK.Mask
{
    public class TemplateFactory
    {
        public TemplateBase Create(TemplateItem item)
        {
            TemplateBase template = null;
            switch (item.Type)
            {
                case TemplateType.Overlay:
                    template = new OverlayTemplate(item);
                    break;
                case TemplateType.Mosaic:
                    template = new MosaicTemplate(item);
                    break;
                case TemplateType.Warp:
                    template = new WarpableTemplate(item);
                    break;
                default:
                    // Any other type throws, so Create never returns null.
                    throw new InvalidOperationException("Template type is invalid.");
            }

            return template;
        }
    }
}
