/*
 * Loads template definitions from two application resource files and turns each into a template
 * object through TemplateFactory. Templates stays null until Load runs, and each call replaces
 * both collections.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common;
using Microsoft.FaceSdk.Common.Extension;
using Microsoft.FaceSdk.Image;

namespace FaceMASK.Mask
{
    public class TemplateManager
    {             
        private ReadOnlyCollection<TemplateItem> items;
        public ReadOnlyCollection<TemplateBase> Templates 
        {
            get { return templates; }
        }
        private ReadOnlyCollection<TemplateBase> templates;

        public void Load() 
        {
            var strInfo = Application.GetResourceStream(new System.Uri(Constant.OverlayTemplateFile, System.UriKind.Relative));
            var helmets = TemplateConf.Load(strInfo.Stream);
            strInfo.Stream.Close();

            strInfo = Application.GetResourceStream(new System.Uri(Constant.WarpTemplateFile, System.UriKind.Relative));
            var masks = TemplateConf.Load(strInfo.Stream);
            strInfo.Stream.Close();

            // Warp entries come first, then overlay entries, and Templates keeps that order.
            items = new ReadOnlyCollection<TemplateItem>(masks.Concat(helmets).ToArray());
            var factory = new TemplateFactory();
            // ToArray below runs this once, giving one template per item.
            var temps = items.Select(it => factory.Create(it));
            templates = new ReadOnlyCollection<TemplateBase>(temps.ToArray());
        }
    }
}
