using System.Reflection;
using System.Resources;
using System.Windows;

namespace UIFramework.Common
{
    /// <summary>
    /// The running app's own strings, from its table "&lt;app assembly&gt;.Localization.Strings" in
    /// the current UI culture, for the controls that show them.
    /// </summary>
    internal static class AppStrings
    {
        internal static string Get(string key)
        {
            Assembly app = Application.Current.GetType().Assembly;
            try
            {
                return new ResourceManager(app.GetName().Name + ".Localization.Strings", app).GetString(key);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
