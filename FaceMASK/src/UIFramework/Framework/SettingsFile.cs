using System.Globalization;
using System.IO.IsolatedStorage;

namespace UIFramework.Framework
{
    /// <summary>
    /// The user's settings, kept across runs in the application's isolated storage settings.
    /// </summary>
    public static class SettingsFile
    {
        private const string CultureKey = "UIFramework.Culture";

        /// <summary>
        /// Gets or sets the culture the user picked; null means automatic.
        /// </summary>
        public static CultureInfo Culture
        {
            get
            {
                string name;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(CultureKey, out name) && !string.IsNullOrEmpty(name))
                {
                    return new CultureInfo(name);
                }
                return null;
            }
            set
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                settings.Remove(CultureKey);
                if (value != null)
                {
                    settings[CultureKey] = value.Name;
                }
                settings.Save();
            }
        }
    }
}
