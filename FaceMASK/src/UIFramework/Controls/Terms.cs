using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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
        /// Unless the user has accepted them, covers the page with the terms T until a tap on T's
        /// button named AcceptButton, and keeps the acceptance in the isolated storage settings.
        /// </summary>
        public void TryTermsChecking<T>() where T : FrameworkElement, new()
        {
            Grid shown = this.page.Content as Grid;
            if (IsolatedStorageSettings.ApplicationSettings.Contains(AcceptedKey) || (shown != null && AcceptedKey.Equals(shown.Tag)))
            {
                return;
            }
            UIElement content = this.page.Content;
            T terms = new T();
            Grid cover = new Grid { Background = new SolidColorBrush(Colors.Black) };
            cover.Children.Add(terms);
            Grid host = new Grid { Tag = AcceptedKey };
            this.page.Content = null;
            host.Children.Add(content);
            host.Children.Add(cover);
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
