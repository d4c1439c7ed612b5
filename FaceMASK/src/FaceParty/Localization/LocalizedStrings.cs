using System.ComponentModel;

namespace FaceParty.Localization
{
    /// <summary>
    /// Gives bindings the localized strings and tells them when the culture changes
    /// </summary>
    public class LocalizedStrings : INotifyPropertyChanged
    {
        private static Strings localizedResources = new Strings();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the localized strings of the current UI culture
        /// </summary>
        public Strings LocalizedResources
        {
            get { return localizedResources; }
        }

        /// <summary>
        /// Tells bindings to read the strings again, after the culture changed
        /// </summary>
        public void RefreshResources()
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("LocalizedResources"));
            }
        }
    }
}
