using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using UIFramework.Common;

namespace UIFramework.Controls
{
    /// <summary>
    /// The language choice: automatic (the app's string setting_auto) and each language the app
    /// ships strings for, one button each; a tap raises LanguageChanged.
    /// </summary>
    public class LanguageSetting : UserControl
    {
        public LanguageSetting()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(this.CreateButton("LanguageAuto", AppStrings.Get("setting_auto"), null));
            Assembly app = Application.Current.GetType().Assembly;
            NeutralResourcesLanguageAttribute neutral = app.GetCustomAttribute<NeutralResourcesLanguageAttribute>();
            CultureInfo neutralCulture = new CultureInfo(neutral != null ? neutral.CultureName : "en");
            panel.Children.Add(this.CreateButton("Language_" + neutralCulture.Name.Replace('-', '_'), neutralCulture.NativeName, neutralCulture));
            string satellite = app.GetName().Name + ".resources.dll";
            string[] folders = Directory.GetDirectories(Path.GetDirectoryName(app.Location));
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                if (File.Exists(Path.Combine(folder, satellite)) && name != neutralCulture.Name)
                {
                    CultureInfo culture = new CultureInfo(name);
                    panel.Children.Add(this.CreateButton("Language_" + name.Replace('-', '_'), culture.NativeName, culture));
                }
            }
            this.Content = panel;
        }

        /// <summary>
        /// Raised when the user picks a language; LanguageInfo is null for automatic.
        /// </summary>
        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;

        private Button CreateButton(string name, string text, CultureInfo culture)
        {
            Button button = new Button { Name = name, Content = text };
            button.Click += (sender, e) =>
            {
                EventHandler<LanguageChangedEventArgs> handler = this.LanguageChanged;
                if (handler != null)
                {
                    handler(this, new LanguageChangedEventArgs(culture));
                }
            };
            return button;
        }
    }

    /// <summary>
    /// The language the user picked.
    /// </summary>
    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(CultureInfo languageInfo)
        {
            this.LanguageInfo = languageInfo;
        }

        /// <summary>
        /// Gets the culture picked, or null for automatic.
        /// </summary>
        public CultureInfo LanguageInfo { get; private set; }
    }
}
