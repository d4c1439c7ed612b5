/*
 * SettingPage makes each language change from languageSetting the current DynamicCulture.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
namespace FaceMASK
{
    public partial class SettingPage : PhoneApplicationPage
    {
        public SettingPage()
        {
            InitializeComponent();
            this.languageSetting.LanguageChanged += (sender, e) =>
                {
                    FaceParty.Localization.DynamicCulture.Current = e.LanguageInfo;
                };
        }
    }
}
