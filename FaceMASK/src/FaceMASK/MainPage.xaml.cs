/*
 * MainPage is the start page. It hands a photo to the shared PhotoManager and then opens the mask
 * page. The photo comes from one of three places: a PhotoChooserTask, a media-library token in the
 * query string, or a tap on the recent list. The recent list is bound to PhotoManager.Photos and
 * rebound whenever the manager raises PropertyChanged. After the chooser returns OK, the page
 * waits for its next Navigated event before calling BeginEditNewPhoto and navigating, and that
 * handler unsubscribes itself. The terms-of-use check runs only when no token is present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.IO;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Microsoft.FaceSdk.Core;
using Microsoft.FaceSdk.Image;
using UIFramework.Controls;
using Microsoft.FaceSdk.Detection;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using Microsoft.Phone;
using Microsoft.FaceSdk.Common;
using FaceMASK.Image;
using UIFramework.Framework;
using ShakeGestures;

namespace FaceMASK
{
    public partial class MainPage : PhoneApplicationPage
    {
        private Stream chosenPhoto;

        /// <summary>
        /// Keeps a second tap from opening another chooser. It is cleared when the chooser
        /// completes and when a token launch arrives.
        /// </summary>
        private bool isChoosing;

        /// <summary>
        /// OnNavigatedTo reads this flag and resets it. When it is true, the panorama jumps back to
        /// the add-photo item.
        /// </summary>
        static public bool IsBackFromFaceDetectionFailed { get; set; }

        private UIFramework.Framework.Persistence persistence = (App.Current as App).Persistence;

        public MainPage()
        {
            InitializeComponent();
            InitRecentList();
            IsBackFromFaceDetectionFailed = false;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.isChoosing)
            {
                return;
            }
            this.isChoosing = true;
            var photoChooserTask = new PhotoChooserTask();
            photoChooserTask.ShowCamera = true;
            photoChooserTask.Completed += (s, res) =>
                {
                    this.isChoosing = false;
                    // A Cancel result that carries an InvalidOperationException is reported to the
                    // user as a duplicate add. Any other Cancel is ignored.
                    if (res.TaskResult == TaskResult.Cancel && res.Error is InvalidOperationException)
                    {
                        MessageBox.Show(FaceParty.Localization.Strings.message_duplicate_add);
                    }
                    else if (res.TaskResult == TaskResult.OK)
                    {
                        this.chosenPhoto = res.ChosenPhoto;
                        // Navigation is deferred to the page's next Navigated event, so the mask
                        // page opens only after that navigation completes rather than from inside
                        // the chooser callback.
                        this.NavigationService.Navigated += NavigationService_Navigated;
                    }
                };
            photoChooserTask.Show();
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/SettingPage.xaml", UriKind.Relative));
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Help.xaml", UriKind.Relative));
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            if (this.chosenPhoto != null)
            {
                this.persistence.PhotoManager.BeginEditNewPhoto(this.chosenPhoto);
                // The handler removes itself before navigating, so later navigations do not start
                // another edit.
                this.NavigationService.Navigated -= NavigationService_Navigated;
                this.NavigationService.Navigate(new Uri(ConstantHelper.MaskPageUri, UriKind.Relative));
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IDictionary<string, string> queryString = NavigationContext.QueryString;
            // The terms check is skipped when the page is opened with a media-library token.
            if (!queryString.ContainsKey("token"))
            {
                new Terms(this).TryTermsChecking<FaceMask.Control.TermsOfUse>();
            }
            if (IsBackFromFaceDetectionFailed)
            {
                IsBackFromFaceDetectionFailed = false;
                // Setting null first makes the next assignment a real change, even when
                // AddPhotoItem was already the default item.
                MainPanorama.DefaultItem = null;
                MainPanorama.DefaultItem = AddPhotoItem;
            }
            LoadRecentList();
            // The Back test stops a return from the mask page from reopening the same token
            // picture.
            if (queryString.ContainsKey("token") && e.NavigationMode != NavigationMode.Back)
            {
                this.isChoosing = false;
                MediaLibrary mediaLibrary = new MediaLibrary();
                Picture picture = mediaLibrary.GetPictureFromToken(queryString["token"]);
                this.chosenPhoto = picture.GetImage();
                this.persistence.PhotoManager.BeginEditNewPhoto(this.chosenPhoto);
                this.NavigationService.Navigate(new Uri(ConstantHelper.MaskPageUri, UriKind.Relative));
            }
            base.OnNavigatedTo(e);
        }

        private void LoadRecentList()
        {
            this.RecentList.ItemSource = this.persistence.PhotoManager.Photos;
            // Removing the handler before adding it keeps exactly one subscription. That matters
            // because this method runs on every visit and from its own handler.
            this.persistence.PhotoManager.PropertyChanged -= PhotoManager_PropertyChanged;
            this.persistence.PhotoManager.PropertyChanged += PhotoManager_PropertyChanged;
        }       

        private void PhotoManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LoadRecentList();
        }

        private void InitRecentList()
        {
            this.RecentList.Selected += (sender, e) =>
            {
                // A picked recent photo is reopened with BeginEditPhoto. BeginEditNewPhoto is used
                // only for new streams.
                this.persistence.PhotoManager.BeginEditPhoto(this.RecentList.SelectedPhoto);
                this.NavigationService.Navigate(new Uri(ConstantHelper.MaskPageUri, UriKind.Relative));
            };

            this.RecentList.Deleted += (sender, e) =>
                {
                    this.persistence.PhotoManager.DeletePhoto(this.RecentList.DeletePhoto);
                };
        }
    }
}
