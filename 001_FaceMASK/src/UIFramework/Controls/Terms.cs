using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace UIFramework.Controls
{
    /// <summary>
    /// The terms of use over a page until the user accepts them, once for all runs.
    /// </summary>
    public class Terms
    {
        private const string AcceptedKey = "UIFramework.TermsAccepted";
        private readonly PhoneApplicationPage page;

        public Terms(PhoneApplicationPage page)
        {
            this.page = page;
        }

        /// <summary>
        /// Unless the user has accepted them, shows the terms T over the page until a tap on T's
        /// button named AcceptButton, and keeps the acceptance in the isolated storage settings.
        /// </summary>
        public void TryTermsChecking<T>() where T : FrameworkElement, new()
        {
            Grid shown = this.page.Content as Grid;
            if (IsolatedStorageSettings.ApplicationSettings.Contains(AcceptedKey) || (shown != null && shown.Children.OfType<T>().Any()))
            {
                return;
            }
            UIElement content = this.page.Content;
            T terms = new T();
            Grid host = new Grid();
            this.page.Content = null;
            host.Children.Add(content);
            host.Children.Add(terms);
            this.page.Content = host;
            ((Button)terms.FindName("AcceptButton")).Click += (sender, e) =>
            {
                IsolatedStorageSettings.ApplicationSettings[AcceptedKey] = true;
                IsolatedStorageSettings.ApplicationSettings.Save();
                host.Children.Clear();
                this.page.Content = content;
            };
        }
    }
}
