/*
 * Holds the app's current culture and spreads a change through the UI. Setting Current updates the
 * thread cultures, stores the value in SettingsFile and refreshes the LocalizedStrings resource
 * under ResourceKey. It then merges a culture-specific theme dictionary into the application
 * resources. Init restores the stored culture, and ApplyToAssets rewrites asset paths into
 * per-culture folders.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections;

namespace FaceParty.Localization
{
    /// <summary>
    /// Public ResourceID for LocalizedStrings
    /// </summary>
    public static class DynamicCulture
    {
        private const string ASSET = "/Assets/";
        private const string NEW_ASSET_FORMAT = "/Assets/Localization/{0}/";

        /// <summary>
        /// Resource identifier used by LocalizedStrings class
        /// </summary>
        public static string ResourceKey
        {
            get { return resourceKey; }
            set { resourceKey = value; }
        }

        /// <summary>
        /// The current culture
        /// </summary>
        public static CultureInfo Current 
        {
            get
            {
                return curCulture;
            }
            set
            {
                // Null falls back to the UI culture captured at class initialisation, but
                // SettingsFile receives the value as passed, null included.
                if (value == null) { curCulture = defaultCutlure; }
                else { curCulture = value; }

                UIFramework.Framework.SettingsFile.Culture = value;

                Thread.CurrentThread.CurrentCulture = curCulture;
                Thread.CurrentThread.CurrentUICulture = curCulture;

                // This requires a LocalizedStrings entry under ResourceKey in the application
                // resources.
                var localized = (LocalizedStrings)Application.Current.Resources[ResourceKey];

                localized.RefreshResources();

                ApplyTheme(curCulture);
            }
        }

        /// <summary>
        /// Init app culture from isolated storage
        /// </summary>
        public static void Init()
        {
            Current = UIFramework.Framework.SettingsFile.Culture;
        }

        private static void ApplyTheme(System.Globalization.CultureInfo curCulture)
        {
            var themeResources = new ResourceDictionary();
            try
            {
                // For culture fr-FR this loads ThemeResources.fr-fr.xaml; if setting Source
                // throws, the neutral ThemeResources.xaml is used.
                themeResources.Source = new Uri(string.Format("/{0};component/Theme/ThemeResources.{1}.xaml",
                    GetAssemblyName(), curCulture.Name.ToLower()), UriKind.RelativeOrAbsolute);
            }
            catch
            {
                themeResources.Source = new Uri(string.Format("/{0};component/Theme/ThemeResources.xaml", GetAssemblyName()),
                    UriKind.RelativeOrAbsolute);
            }
            
            var existingResources = Application.Current.Resources;
            foreach (DictionaryEntry entry in themeResources)
            {
                // Only keys already in the application resources are merged, and new theme keys
                // are ignored. Reference-type entries are updated in place so objects already in
                // use see the change, while value types are replaced.
                if (existingResources.Contains(entry.Key))
                {
                    if (existingResources[entry.Key].GetType().IsClass)
                    {
                        CopyEntryRef(entry.Value, existingResources[entry.Key]);
                    }
                    else
                    {
                        existingResources.Remove(entry.Key);
                        existingResources.Add(entry.Key, entry.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Only BitmapImage pairs get anything copied, namely UriSource; other matching reference
        /// types are left as they were.
        /// </summary>
        private static void CopyEntryRef(Object source, Object target) {
            //If it is not a class, we can't copy it. No further logic is needed.
            if (source == null || target == null || source.GetType() != target.GetType() || 
                !source.GetType().IsClass || !target.GetType().IsClass)
                return; 

            var sourceImg = source as BitmapImage;
            var targetImg = target as BitmapImage;

            if (sourceImg != null && targetImg != null) {
                targetImg.UriSource = sourceImg.UriSource;
            }
        }

        private static string GetAssemblyName()
        {
            // FullName starts with the simple name, followed by a comma and further fields; the
            // component URI needs only the text before the first comma.
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            if (!String.IsNullOrEmpty(assemblyName))
            {
                int index = assemblyName.IndexOf(',');
                if (index != -1)
                    assemblyName = assemblyName.Substring(0, index);
            }
            return assemblyName;
        }

        public static string ApplyToAssets(string asset)
        {
            if (string.IsNullOrEmpty(asset))
            {
                return asset;
            }
            if (curCulture == null)
            {
                return asset;
            }

            // Culture zh-CN becomes zh_cn, so /Assets/a.png turns into
            // /Assets/Localization/zh_cn/a.png, and every /Assets/ occurrence is replaced. Only
            // the bare code en is left unchanged, so en-US is still rewritten.
            var cultureCode = curCulture.ToString().ToLower().Replace('-', '_');
            if (cultureCode == "en")
            {
                return asset;
            }
            var newAsset = asset.Replace(ASSET, string.Format(NEW_ASSET_FORMAT, cultureCode));
            Uri uri;
            if (Uri.TryCreate(newAsset, UriKind.RelativeOrAbsolute, out uri))
            {
                return newAsset;
            }
            return asset;
        }

        private static string resourceKey = "StringResources";
        private static CultureInfo curCulture;
        /// <summary>
        /// Read once at class initialisation, on whichever thread first uses the class.
        /// </summary>
        private static CultureInfo defaultCutlure = Thread.CurrentThread.CurrentUICulture;
    }
}
