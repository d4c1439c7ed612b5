using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using UIFramework.Controls;
namespace FaceMASK
{
    public partial class About : PhoneApplicationPage
    {
        /// <summary>
        /// Blocks repeated taps from opening more than one review task. Cleared on Unloaded and when
        /// the page is shown again (back from the review task), so it is armed again then.
        /// </summary>
        private bool isTaskShowing_;

        public About()
        {
            InitializeComponent();
            this.Unloaded += (s, e) => isTaskShowing_ = false;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.isTaskShowing_ = false;
        }

        private void Rate_Click(object sender, RoutedEventArgs e)
        {
            if (this.isTaskShowing_)
            {
                return;
            }
            this.isTaskShowing_ = true;
            var reviewTask = new MarketplaceReviewTask();
            reviewTask.Show();
        }

        private void emailus_Click(object sender, RoutedEventArgs e)
        {
            var emailTask = new EmailComposeTask();
            emailTask.Subject = "Face Mask Feedback";
            emailTask.To = "feedback@facemask.example";
            emailTask.Show();
        }
    }
}
