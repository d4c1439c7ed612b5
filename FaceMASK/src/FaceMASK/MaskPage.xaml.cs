/*
 * Loads the active photo, finds faces in it (or restores them from XML metadata saved with the
 * photo), and places one MaskControl over each face on maskCanvas. The user can change templates
 * through a looping selector or by shaking the phone, resize and rotate a selected mask by
 * pinching, reset the masks, save the result, or share it. The shared ImageTransform maps
 * source-image pixels to view pixels; LayoutUpdated keeps it current, and CreateMask,
 * UpdateMaskLayout and every template Apply use it. Each mask's Tag holds a FaceLayout with its
 * base center, size and angle, so later code can recover the user's drag and scale by comparing
 * against it. CaptureScreen produces the preview snapshot that templates sample, and
 * CreateMaskImage rebuilds every mask at full resolution for save and share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using FaceMASK.Mask;
using FaceParty.Common;
using FaceParty.Localization;
using Microsoft.FaceSdk.Image;
using Microsoft.FaceSdk.ImageHelper;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using UIFramework.Common;
using UIFramework.Controls;
using UIFramework.Framework;
using UIFramework.Photo;
using Rectangle = Microsoft.FaceSdk.Common.Rectangle;
using Image = System.Windows.Controls.Image;

namespace FaceMASK
{

    public partial class MaskPage : PhoneApplicationPage
    {
        /// <summary>
        /// The seed comes from the current millisecond, so it is one of only 1000 values (0 to
        /// 999).
        /// </summary>
        private static Random shakeRnd = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Minimum gap between two accepted shakes. A shake sooner than this after the last
        /// accepted one is dropped.
        /// </summary>
        private static TimeSpan ShakeInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// A face rectangle is widened by this factor to size its mask. For example, a 100 px wide
        /// face region at view scale 0.5 gives a 100 * 0.5 * 1.2 = 60 px wide mask.
        /// </summary>
        private const double HorizontalScaleOfFaceRect = 1.2;
        /// <summary>
        /// The same face rectangle is heightened by this larger factor. A 100 px tall region at
        /// scale 0.5 gives 100 * 0.5 * 1.5 = 75 px.
        /// </summary>
        private const double VerticalScaleOfFaceRect = 1.5;
        private Persistence persistence;
        /// <summary>
        /// Faces found by detection or restored from metadata. OnNavigatedFrom writes them back as
        /// metadata. The field stays null until one of those two paths fills it.
        /// </summary>
        private FaceWrapper[] currentFaces;
        private ImageTransform transform;
        private TemplateManager templateManager;
        private Microsoft.Phone.Controls.Primitives.ILoopingSelectorDataSource dataSource;
        /// <summary>
        /// Holds the rendered capture of imgGrid. OnShareButtonClicked replaces it with the
        /// full-resolution watermarked image, and OnNavigatedFrom stores whatever it holds at that
        /// moment as the edited photo.
        /// </summary>
        private WriteableBitmap snapshotWb;
        /// <summary>
        /// SDK-format copy of snapshotWb. Templates sample this image when they are applied in the
        /// preview.
        /// </summary>
        private Image<byte> previewImage;
        /// <summary>
        /// When null, a template change applies to every mask; otherwise it applies only to this
        /// one.
        /// </summary>
        private MaskControl selectedMask;
        /// <summary>
        /// Baseline captured when a pinch starts. Each delta is applied to these values, so pinch
        /// changes do not build up event by event.
        /// </summary>
        private double selectedMaskWidth, selectedMaskHeight, selectedMaskAngle;
        /// <summary>
        /// Indexed first by orientation (0 portrait, 1 LandscapeLeft, 2 LandscapeRight), then by
        /// button (0 reset, 1 save, 2 share), matching UpdateButtonTheme.
        /// </summary>
        private NormalTapImages[][] buttonImages;
        /// <summary>
        /// Set in OnOrientationChanged and consumed in LayoutUpdated. The recapture waits until the
        /// new layout has actually been measured.
        /// </summary>
        private Boolean isOrientationChanged;
        /// <summary>
        /// Starting at construction time makes any shake within the first second after the page is
        /// built be ignored.
        /// </summary>
        private DateTime lastShake;
        /// <summary>
        /// Guards against overlapping saves. It is cleared when the success message animation
        /// finishes or when saving fails.
        /// </summary>
        private Boolean isSavingFile;
        /// <summary>
        /// Guards against starting a second share navigation while one is queued on the dispatcher.
        /// </summary>
        private Boolean isSharing;
        public MaskPage()
        {
            // The page keeps the app-wide Persistence, whose PhotoManager supplies the active
            // photo and receives the edits.
            this.persistence = (Application.Current as App).Persistence;
            this.transform = new ImageTransform();
            this.templateManager = new TemplateManager();
            this.lastShake = DateTime.Now;
            InitializeComponent();
            // Runs after InitializeComponent because it assigns named elements such as the
            // selectors, the buttons and the detection animation.
            InitializeResources();
            //flash msgbox static
            if (Orientation == PageOrientation.LandscapeRight)
            {
                // Chooses the direction in which the message box slides in for the starting
                // orientation.
                mmsgbox.msgMovingOrientation = MovingOrientation.Left;
            }
            else
            {
                mmsgbox.msgMovingOrientation = MovingOrientation.Up;
            }
           
            // The end of the message box animation is what re-enables saving after a successful
            // save.
            mmsgbox.StoryCompleted += mmsgbox_storyCompleted;
            this.LayoutRoot.DataContext = this;
            // Runs after every layout pass. It refreshes the transform from imgViewer's stretch
            // mode, its desired size and the source's pixel size, so image-to-view mapping follows
            // the current layout.
            LayoutUpdated += (sender, e) =>
            {
                //将printscreen优化,减少了内部压缩
                var source = imgViewer.Source as BitmapImage;
                if (source != null)
                {
                    // BitmapCreateOptions.None turns off Silverlight's default delayed creation,
                    // so the bitmap is decoded now.
                    source.CreateOptions = BitmapCreateOptions.None;
                }
                this.transform.Strech = imgViewer.Stretch;
                this.transform.ViewSize = imgViewer.DesiredSize;
                // SourceSize is updated only when a bitmap is present, so before the first load it
                // keeps its previous value.
                if (source != null)
                    this.transform.SourceSize = new Size
                    {
                        Width = source.PixelWidth,
                        Height = source.PixelHeight
                    };
                // Deferred to the dispatcher so the capture and relayout do not run inside the
                // layout pass that raised this event.
                this.Dispatcher.BeginInvoke(() =>
                {
                    //当方向发生变化时,重新生成previewImage,以适应新的方向
                    if (isOrientationChanged)
                    {
                        // The flag is cleared first because CaptureScreen calls UpdateLayout,
                        // which raises LayoutUpdated again; clearing it early makes that pass skip
                        // the recapture.
                        isOrientationChanged = false;
                        // After a rotation the view size changes, so the snapshot, the preview
                        // image and every mask position are rebuilt, in that order.
                        // UpdateMaskLayout needs the new previewImage for warpable templates.
                        CaptureScreen();
                        previewImage = ImageConverter.SystemToSdk(snapshotWb);
                        UpdateMaskLayout();
                    }

                });
            };

            this.BackKeyPress += (sender, e) =>
            {
                // Taking a capture before leaving makes snapshotWb show the current masks when
                // OnNavigatedFrom hands it to the PhotoManager.
                CaptureScreen();
            };

            this.Loaded += (sender, e) =>
            {
                // Shake events are subscribed only while the page is in the visual tree, and the
                // subscription is removed again in Unloaded.
                ShakeGestures.ShakeGesturesHelper.Instance.ShakeGesture += Instance_ShakeGesture;
            };

            this.Unloaded += (sender, e) =>
            {
                ShakeGestures.ShakeGesturesHelper.Instance.ShakeGesture -= Instance_ShakeGesture;
            };
        }

        /// <summary>
        /// Checks the timing, the shake axis, the templates and the data source on the sensor
        /// callback, then does the rest on the UI thread, where the masks and the selector can be
        /// touched.
        /// </summary>
        private void Instance_ShakeGesture(object sender, ShakeGestures.ShakeGestureEventArgs e)
        {
            DateTime shakeTime = DateTime.Now;
            if (shakeTime - lastShake < ShakeInterval)
            {
                return;
            }

            // Only shakes along the X axis change masks.
            if (e.ShakeType != ShakeGestures.ShakeType.X)
                return;

            if (this.templateManager == null || this.templateManager.Templates == null || this.templateManager.Templates.Count == 0)
                return;

            if (this.dataSource == null)
                return;

            this.Dispatcher.BeginInvoke(() =>
            {
                // While face detection or its animation is running, the shake is discarded and
                // lastShake stays as it was.
                if (IsProcessing)
                {
                    return;
                }

                // lastShake is updated only here, for an accepted shake, so dropped shakes do not
                // push the one-second window forward.
                lastShake = shakeTime;
                // Picks a random template and draws once more if it matches the current selection.
                // With 5 templates, the chance of keeping the same template drops from 1/5 to
                // 1/25.
                var index = shakeRnd.Next(this.templateManager.Templates.Count);
                if (this.dataSource.SelectedItem != null &&
                    object.ReferenceEquals(this.templateManager.Templates[index], this.dataSource.SelectedItem))
                {
                    index = shakeRnd.Next(this.templateManager.Templates.Count);
                }

                // With a mask selected, setting SelectedItem moves the selector, and
                // OnDataSourceSelectionChanged then applies the template to that mask.
                if (this.selectedMask != null)
                {
                    this.dataSource.SelectedItem = this.templateManager.Templates[index];
                }
                else
                {
                    // With no selection, each mask gets its own random template applied directly,
                    // and the selector is left where it was.
                    foreach (UIElement child in this.maskCanvas.Children)
                    {
                        MaskControl controller = child as MaskControl;
                        this.templateManager.Templates[index].Apply(controller, this.previewImage, this.transform);
                        // A new index is drawn after each mask, so different faces can get
                        // different templates.
                        index = shakeRnd.Next(this.templateManager.Templates.Count);
                    }
                }

                // A 100 ms vibration confirms that the shake was accepted.
                var vibrateController = Microsoft.Devices.VibrateController.Default;
                vibrateController.Start(TimeSpan.FromMilliseconds(100));
            });
        }
        /// <summary>
        /// 离开页面时提交数据
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The share page receives the background image and the current snapshotWb, which a
            // share action has just set to the rendered result.
            if (e.Content is UIFramework.Pages.PortraitSharePage)
            {
                var page = e.Content as UIFramework.Pages.PortraitSharePage;
                page.BackgroundSource = this.BackgroundImgCtrl.Source;
                page.ShareImageSource = this.snapshotWb;
            }
            // The snapshot becomes the edited photo and the faces are stored beside it as
            // metadata. EndEditPhoto runs when returning to MainPage; SaveInEditing runs for any
            // other destination.
            PhotoManager photoManager = this.persistence.PhotoManager;
            photoManager.EditPhoto(snapshotWb);
            SaveMetaData(photoManager.ActivePhoto, currentFaces);
            if (e.Content is MainPage)
            {
                photoManager.EndEditPhoto();
            }
            else
            {
                photoManager.SaveInEditing();
            }
            // Shake detection is turned off while the page is not shown; OnNavigatedTo turns it
            // back on.
            ShakeGestures.ShakeGesturesHelper.Instance.Active = false;
            base.OnNavigatedFrom(e);
        }


        /// <summary>
        /// Rewinds the metadata stream and deserializes a FaceWrapper array from it. Any exception
        /// gives null, which OnNavigatedTo treats as a signal to run face detection.
        /// </summary>
        public static FaceWrapper[] GetMetaData(Photo photo)
        {
            try
            {
                // The stream is rewound because SaveMetaData leaves it positioned at its end after
                // serializing.
                photo.MetaStream.Position = 0;
                XmlSerializer serializer = new XmlSerializer(typeof(FaceWrapper[]));
                return serializer.Deserialize(photo.MetaStream) as FaceWrapper[];
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For null wrappers the photo's existing metadata is left untouched. Otherwise it is
        /// replaced by a fresh MemoryStream holding the XML form of the array.
        /// </summary>
        public static void SaveMetaData(Photo photo, FaceWrapper[] wrappers)
        {
            if (wrappers == null)
            {
                return;
            }
            photo.MetaStream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(FaceWrapper[]));
            serializer.Serialize(photo.MetaStream, wrappers);
        }

        /// <summary>
        /// Builds the page only for a New navigation. Coming back from another page keeps the masks
        /// and snapshot already on screen instead of reloading the photo.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            //保证其余页面跳转回来还是之前的页面，而不会重新载入图片
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {

                BitmapImage source = new BitmapImage();
                source.CreateOptions = BitmapCreateOptions.None;
                // Reads OriginalStream, so the masks always start from the unedited photo rather
                // than from an earlier saved snapshot.
                source.SetSource(this.persistence.PhotoManager.ActivePhoto.OriginalStream);
                imgViewer.Source = source;
                this.transform.SourceSize = new Size
                {
                    Width = source.PixelWidth,
                    Height = source.PixelHeight
                };
                // rawImage holds the full-resolution original for face detection, while
                // previewImage comes from the on-screen capture for template sampling.
                WriteableBitmap writeableBitmap = new WriteableBitmap(source);
                Image<byte> rawImage = ImageConverter.SystemToSdk(writeableBitmap);
                CaptureScreen();
                previewImage = ImageConverter.SystemToSdk(snapshotWb);


                // Saved faces skip detection. A mask is rebuilt for each one and its saved
                // template is reapplied by name; a name with no matching template leaves that mask
                // empty.
                currentFaces = GetMetaData(this.persistence.PhotoManager.ActivePhoto);
                if (currentFaces == null)
                {
                    // Detection is queued on the dispatcher so the page can finish its first
                    // render before the work starts.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        WorkThread(rawImage);
                    });
                }
                else
                {
                    foreach (var obj in currentFaces)
                    {
                        MaskControl mask = CreateMask(obj);
                        this.maskCanvas.Children.Add(mask);

                        TemplateBase template = this.LookupTemplateByName(obj.Template);
                        if (template != null)
                        {
                            template.Apply(mask, previewImage, transform);
                        }
                    }

                    // Zooms the view toward the faces, using the source pixel size to normalize
                    // their regions.
                    SetDefaultView(currentFaces, new Size(source.PixelWidth, source.PixelHeight));
                }
            }

            ShakeGestures.ShakeGesturesHelper.Instance.Active = true;
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Loads the templates and wires both selectors to one data source, which starts at the
        /// middle template. With 7 templates, 7 / 2 = 3 is selected. The selection step needs at
        /// least one template.
        /// </summary>
        private void InitializeResources()
        {
            this.templateManager.Load();
            //animation
            this.faceDetectingAnimation.MobileBrushResource = new SolidColorBrush(Constant.mobileAnimationColor);
            this.faceDetectingAnimation.DetectingReminder = Strings.DetectingState;
            this.faceDetectingAnimation.FailedReminder = Strings.FailedState;
            this.faceDetectingAnimation.ShakePhoneReminder = Strings.SuccessState;
            this.dataSource = new SequentialDataSource(this.templateManager.Templates.Select(t => (object)t));
            this.dataSource.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(this.OnDataSourceSelectionChanged);
            // No masks exist yet when this selection is set, so even if it raises
            // SelectionChanged, nothing is applied.
            this.dataSource.SelectedItem = this.templateManager.Templates[this.templateManager.Templates.Count / 2];

            // Both selectors share one source, so switching between the horizontal and vertical
            // selector keeps the chosen template.
            this.horiSelector.DataSource = this.dataSource;
            this.vertSelector.DataSource = this.dataSource;

            // The row order here must match the index UpdateButtonTheme computes. The order within
            // each row must match the reset, save, share assignment there.
            this.buttonImages = new NormalTapImages[][]
            {
                new NormalTapImages[]
                {

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.ResetButton, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.ResetButtonTap, UriKind.Relative))
                    },

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.SaveButton, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.SaveButtonTap, UriKind.Relative))
                    },

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.ShareButton, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.ShareButtonTap, UriKind.Relative))

                    }
                },

                new NormalTapImages[]
                {
                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.ResetLSLT, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.ResetLSLTTap, UriKind.Relative))
                    },

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.SaveLSLT, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.SaveLSLTTap, UriKind.Relative))
                    },

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.ShareLSLT, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.ShareLSLTTap, UriKind.Relative))
                    }
                },

                new NormalTapImages[]
                {
                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.ResetLSRT, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.ResetLSRTTap, UriKind.Relative))
                    },

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.SaveLSRT, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.SaveLSRTTap, UriKind.Relative))
                    },

                    new NormalTapImages
                    {
                        NormalImage = new BitmapImage(new Uri(Constant.ShareLSRT, UriKind.Relative)),
                        TapImage = new BitmapImage(new Uri(Constant.ShareLSRTTap, UriKind.Relative))
                    }
                }
            };

            // Sets the starting button images for the orientation the page opens in.
            this.UpdateButtonTheme(this.Orientation);
        }

        /// <summary>
        /// Rebuilds ContentPanel for the new orientation. Landscape uses three columns (auto, star,
        /// auto) and portrait uses three rows. The buttons, photo and selector panels are placed
        /// into them and matching styles are applied.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            //被ContentPanel拖了下来,为了让ImageBorder居中再此在改回来
            this.UpdateButtonTheme(e.Orientation);
            // Both definition lists are cleared so that only the row set or only the column set
            // remains. Without this, a landscape grid would also keep its old portrait rows.
            this.ContentPanel.RowDefinitions.Clear();
            this.ContentPanel.ColumnDefinitions.Clear();
            this.mmsgbox.msgMovingOrientation = MovingOrientation.Up;
            if ((e.Orientation & PageOrientation.Landscape) != PageOrientation.None)
            {
                this.ButtonStack.Children.Clear();
                ColumnDefinition columnCell = new ColumnDefinition();
                columnCell.Width = new GridLength(1, GridUnitType.Auto);
                this.ContentPanel.ColumnDefinitions.Add(columnCell);
                columnCell = new ColumnDefinition();
                columnCell.Width = new GridLength(1, GridUnitType.Star);
                this.ContentPanel.ColumnDefinitions.Add(columnCell);
                columnCell = new ColumnDefinition();
                columnCell.Width = new GridLength(1, GridUnitType.Auto);
                this.ContentPanel.ColumnDefinitions.Add(columnCell);



                // This branch tests the page's Orientation property rather than e.Orientation.
                if (Orientation == PageOrientation.LandscapeLeft)
                {
                    // In LandscapeLeft the buttons are stacked share, save, reset, and the button
                    // panel sits in column 0.
                    this.ButtonStack.Children.Add(this.shareButton);
                    this.ButtonStack.Children.Add(this.saveButton);
                    this.ButtonStack.Children.Add(this.resetButton);

                    Grid.SetColumn(this.ButtonPanel, 0);
                    Grid.SetColumn(this.PhotoPanel, 1);
                    Grid.SetColumn(this.ItemSelectorPanel, 2);

                    this.ButtonStack.Style = (Style)this.Resources["stackpanelLandscapeStyle"];
                    this.resetButton.Style = (Style)this.Resources["buttonLandscapeStyle"];
                    this.shareButton.Style = (Style)this.Resources["buttonLandscapeStyle"];
                    this.saveButton.Style = (Style)this.Resources["buttonLandscapeStyle"];
                    this.imgGrid.Style = (Style)this.Resources["photoGridLandscapeStyle"];
                    this.imgShadow.Style = (Style)this.Resources["photoShadowLandscapeStyle"];
                    this.imgShadowBottom.Style = (Style)this.Resources["photoShadowBottomLandscapeStyle"];
                    this.PhotoPanel.Style = (Style)this.Resources["photoPanelLandscapeLeftStyle"];
                    this.ButtonPanel.Style = (Style)this.Resources["buttonPanelLandscapeLeftStyle"];
                    this.ItemSelectorPanel.Style = (Style)this.Resources["ItemSelectorLandscapeLeftStyle"];
                    this.mmsgbox.Style = (Style)this.Resources["msgboxLandscapeLeftStyle"];
                }

                else
                {
                    // In the other landscape side the order is reset, save, share, and the button
                    // panel moves to column 2 with the selector in column 0.
                    this.ButtonStack.Children.Add(this.resetButton);
                    this.ButtonStack.Children.Add(this.saveButton);
                    this.ButtonStack.Children.Add(this.shareButton);

                    Grid.SetColumn(this.ButtonPanel, 2);
                    Grid.SetColumn(this.PhotoPanel, 1);
                    Grid.SetColumn(this.ItemSelectorPanel, 0);

                    // In this orientation the message box is collapsed and set to slide from the
                    // left.
                    this.mmsgbox.Visibility = System.Windows.Visibility.Collapsed;
                    this.mmsgbox.msgMovingOrientation = MovingOrientation.Left;
                    this.ButtonStack.Style = (Style)this.Resources["stackpanelLandscapeStyle"];
                    this.resetButton.Style = (Style)this.Resources["buttonLandscapeStyle"];
                    this.shareButton.Style = (Style)this.Resources["buttonLandscapeStyle"];
                    this.saveButton.Style = (Style)this.Resources["buttonLandscapeStyle"];
                    this.imgGrid.Style = (Style)this.Resources["photoGridLandscapeStyle"];
                    this.imgShadow.Style = (Style)this.Resources["photoShadowLandscapeStyle"];
                    this.imgShadowBottom.Style = (Style)this.Resources["photoShadowBottomLandscapeStyle"];
                    this.PhotoPanel.Style = (Style)this.Resources["photoPanelLandscapeRightStyle"];
                    this.ButtonPanel.Style = (Style)this.Resources["buttonPanelLandscapeRightStyle"];
                    this.ItemSelectorPanel.Style = (Style)this.Resources["ItemSelectorLandscapeRightStyle"];
                    this.mmsgbox.Style = (Style)this.Resources["msgboxLandscapeRightStyle"];
                }
                // Landscape shows the vertical selector and hides the horizontal one; the portrait
                // branch does the reverse.
                this.horiSelector.Visibility = System.Windows.Visibility.Collapsed;
                this.vertSelector.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ButtonStack.Children.Clear();
                this.ButtonStack.Children.Add(this.resetButton);
                this.ButtonStack.Children.Add(this.saveButton);
                this.ButtonStack.Children.Add(this.shareButton);

                RowDefinition rowCell = new RowDefinition();
                rowCell.Height = new GridLength(1, GridUnitType.Auto);
                this.ContentPanel.RowDefinitions.Add(rowCell);
                rowCell = new RowDefinition();
                rowCell.Height = new GridLength(1, GridUnitType.Star);
                this.ContentPanel.RowDefinitions.Add(rowCell);
                rowCell = new RowDefinition();
                rowCell.Height = new GridLength(1, GridUnitType.Auto);
                this.ContentPanel.RowDefinitions.Add(rowCell);

                Grid.SetRow(this.ButtonPanel, 0);
                Grid.SetRow(this.PhotoPanel, 1);
                Grid.SetRow(this.ItemSelectorPanel, 2);
                this.vertSelector.Visibility = System.Windows.Visibility.Collapsed;
                this.horiSelector.Visibility = System.Windows.Visibility.Visible;
                this.ButtonStack.Style = (Style)this.Resources["stackpanelStyle"];
                this.resetButton.Style = (Style)this.Resources["buttonStyle"];
                this.shareButton.Style = (Style)this.Resources["buttonStyle"];
                this.saveButton.Style = (Style)this.Resources["buttonStyle"];
                this.imgGrid.Style = (Style)this.Resources["photoGridStyle"];
                this.imgShadow.Style = (Style)this.Resources["photoShadowStyle"];
                this.imgShadowBottom.Style = (Style)this.Resources["photoShadowBottomStyle"];
                this.PhotoPanel.Style = (Style)this.Resources["photoPanelStyle"];
                this.ButtonPanel.Style = (Style)this.Resources["buttonPanelStyle"];
                this.ItemSelectorPanel.Style = (Style)this.Resources["ItemSelectorStyle"];
                this.mmsgbox.Style = (Style)this.Resources["msgboxPortraitStyle"];

            }
            // The actual recapture happens in LayoutUpdated once the new sizes are known.
            this.isOrientationChanged = true;
            base.OnOrientationChanged(e);
        }

        /// <summary>
        /// Chooses the image row from the page's Orientation property: 0 by default, 1 for
        /// LandscapeLeft, 2 for LandscapeRight. Positions 0, 1 and 2 of that row go to the reset,
        /// save and share buttons.
        /// </summary>
        private void UpdateButtonTheme(PageOrientation orientation)
        {
            int index = 0;
            if (this.Orientation == PageOrientation.LandscapeLeft)
            {
                index = 1;
            }
            if (this.Orientation == PageOrientation.LandscapeRight)
            {
                index = 2;
            }
            NormalTapImages[] thisButtonImages = this.buttonImages[index];
            this.resetButton.NormalImage = thisButtonImages[0].NormalImage;
            this.resetButton.PressedImage = thisButtonImages[0].TapImage;
            this.saveButton.NormalImage = thisButtonImages[1].NormalImage;
            this.saveButton.PressedImage = thisButtonImages[1].TapImage;
            this.shareButton.NormalImage = thisButtonImages[2].NormalImage;
            this.shareButton.PressedImage = thisButtonImages[2].TapImage;
        }

        /// <summary>
        /// True while detection runs or while its animation plays. The shake handler uses it to
        /// ignore input during that time.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return this.faceDetectingAnimation.IsFaceDetecting || this.faceDetectingAnimation.IsAnimationRunning;
            }
        }

        /// <summary>
        /// Detaches the mask's handlers, clears its wrapper and removes the control. The wrapper
        /// stays in currentFaces, so a reset can recreate a mask for it.
        /// </summary>
        private void OnRemoveMask(object sender, RoutedEventArgs e)
        {
            MaskControl control = sender as MaskControl;
            control.ButtonClicked -= OnRemoveMask;
            control.SelectChanged -= OnMaskSelectChanged;
            FaceLayout layout = control.Tag as FaceLayout;
            layout.Wrapper.Clear();
            this.maskCanvas.Children.Remove(control);
        }
        //将其他的mask ui界面表现取消.
        private void OnMaskSelectChanged(object sender, RoutedEventArgs e)
        {
            // Tapping the selected mask again deselects it; tapping any other mask selects that
            // one.
            if (!object.ReferenceEquals(this.selectedMask, sender))
            {
                this.selectedMask = sender as MaskControl;
            }
            else
            {
                this.selectedMask = null;
            }
            // Every other mask hides its arrows, so at most the sender still shows them.
            foreach (UIElement child in this.maskCanvas.Children)
            {
                MaskControl control = child as MaskControl;
                if (control != null && control != sender)
                {
                    control.ArrowOpacity = 0;
                }
            }
        }

        private void OnDataSourceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used, since the selector adds one item at a time.
            TemplateBase template = e.AddedItems[0] as TemplateBase;

            //选中了某個masking,便只釋放這個masking
            if (this.selectedMask != null)
            {
                // When a mask is selected, only that mask receives the template; otherwise every
                // mask on the canvas does.
                template.Apply(this.selectedMask, this.previewImage, this.transform);
            }
            else
            {
                //否則釋放全部masking
                foreach (UIElement child in this.maskCanvas.Children)
                {
                    MaskControl control = child as MaskControl;
                    if (control != null)
                    {
                        template.Apply(control, this.previewImage, this.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every wrapper and restores each remaining mask to its FaceLayout size, center and
        /// angle at scale 1 with no content. It then recreates masks for wrappers whose controls
        /// were deleted. With 3 faces and 1 deleted mask, 2 masks are reset and 1 is rebuilt.
        /// </summary>
        private void OnResetButtonClicked(object sender, RoutedEventArgs e)
        {
            // Starts as a copy of every face; the loop below removes those that still have a
            // control.
            List<FaceWrapper> tempFaceList = new List<FaceWrapper>();
            if (currentFaces != null)
            {
                foreach (FaceWrapper wrapper in currentFaces)
                {
                    wrapper.Clear();
                    tempFaceList.Add(wrapper);
                }
            }

            //如果当前的Mask未被删除,则把mask显示的内容恢复,删掉已经恢复了的wrapper,如果又删除了的话,再新建一个mask
            foreach (UIElement child in this.maskCanvas.Children)
            {
                MaskControl controller = child as MaskControl;
                if (controller != null)
                {
                    //去掉所有选中的对象,使其未被选中
                    controller.DataSource = null;
                    controller.ArrowOpacity = 0;
                    //reset card size and position.
                    FaceLayout layout = controller.Tag as FaceLayout;
                    controller.MaskWidth = layout.Width;
                    controller.MaskHeight = layout.Height;
                    // Position returns to the layout center, which discards any drag the user
                    // made.
                    controller.Position = new Point(layout.CenterX, layout.CenterY);

                    controller.RenderTransformOrigin = new Point(0.5, 0.5);
                    CompositeTransform cardTransform = controller.RenderTransform as CompositeTransform;
                    cardTransform.ScaleX = 1;
                    cardTransform.ScaleY = 1;
                    cardTransform.Rotation = layout.Angle;

                    //从tempFaceList中移走,tempFaceList中剩下的不是未删除的都要重新画
                    tempFaceList.Remove(layout.Wrapper);
                }
            }

            foreach (FaceWrapper facewrapper in tempFaceList)
            {
                //将不合法的对象画出来
                var mask = CreateMask(facewrapper);
                this.maskCanvas.Children.Add(mask);
            }

            this.selectedMask = null;
        }

        private void OnSaveButtonClicked(object sender, RoutedEventArgs e)
        {
            // The flag is set before the work is queued, so a second tap arriving before the
            // queued save runs is ignored.
            if (isSavingFile)
                return;
            isSavingFile = true;
            this.Dispatcher.BeginInvoke(() =>
            {
                //生成mask和原始图片混合的图片.
                BitmapImage OriginalImage = new BitmapImage();
                OriginalImage.CreateOptions = BitmapCreateOptions.None;
                // The result is built from the original photo stream at full resolution, not from
                // the on-screen snapshot.
                OriginalImage.SetSource(this.persistence.PhotoManager.ActivePhoto.OriginalStream);
                WriteableBitmap wb = CreateMaskImage(OriginalImage);
                wb = ImageHelper.CreateWaterMark(wb);
                using (MemoryStream mstm = new MemoryStream())
                {
                    // Encodes the watermarked image as a JPEG at its full size with orientation 0
                    // and Constant.JpegQuality.
                    wb.SaveJpeg(mstm, wb.PixelWidth, wb.PixelHeight, 0, Constant.JpegQuality);
                    //这里不应该保存为jpg图片,而应该保存为编辑过的原始图片
                    //但是资料不足，参考链接： http://stackoverflow.com/questions/9015722/edit-an-image-stored-in-the-phones-photo-library
                    //的 save code
                    string sFilename = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1}{2}", Constant.MosaicImageName, DateTime.UtcNow.ToString(Constant.DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture), Constant.MosaicImageSuffix);
                    // The stream is rewound because SaveJpeg leaves it at its end, and SavePicture
                    // reads from the current position.
                    mstm.Position = 0;
                    try
                    {
                        var picLib = new MediaLibrary();
                        picLib.SavePicture(sFilename, mstm);
                    }
                    catch (System.Exception)
                    {
                        MessageBox.Show(Strings.fail_to_save_image_info, Strings.fail_to_save_image, MessageBoxButton.OK);
                        // On failure the flag is cleared here, since no message animation will run
                        // to clear it.
                        isSavingFile = false;
                        return;
                    }
                }
                mmsgbox.Text = Strings.success_save_info;
                // isSavingFile stays set until this message's animation completes, which raises
                // mmsgbox_storyCompleted.
                mmsgbox.Show();
            });
        }
        private void mmsgbox_storyCompleted(object sender, EventArgs e)
        {
            isSavingFile = false;
        }
        /// <summary>
        /// Renders the full-resolution watermarked image into snapshotWb, then navigates to the
        /// share page. The share page is handed that image in OnNavigatedFrom.
        /// </summary>
        private void OnShareButtonClicked(object sender, RoutedEventArgs e)
        {
            if (isSharing)
                return;

            isSharing = true;
            this.Dispatcher.BeginInvoke(() =>
            {                
                //生成mask和原始图片混合的图片. 
                BitmapImage OriginalImage = new BitmapImage();
                OriginalImage.CreateOptions = BitmapCreateOptions.None;
                OriginalImage.SetSource(this.persistence.PhotoManager.ActivePhoto.OriginalStream);
                WriteableBitmap wb = CreateMaskImage(OriginalImage);
                this.snapshotWb = ImageHelper.CreateWaterMark(wb);

                // The relative URI is Constant.SharePageUri followed by a query string built from
                // Constant values for each sharing service.
                string url = Constant.SharePageUri;
                url += string.Format("?FacebookAppId={0}", Constant.FacebookAppId);
                url += string.Format("&FacebookAppSecret={0}", Constant.FacebookAppSecret);
                url += string.Format("&TwitterAppCallBack={0}", Constant.TwitterAppCallBack);
                url += string.Format("&TwitterAppSecret={0}", Constant.TwitterAppSecret);
                url += string.Format("&TwitterAppKey={0}", Constant.TwitterAppKey);
                url += string.Format("&SinaWeiboAppId={0}", Constant.SinaWeiboAppId);
                url += string.Format("&SinaWeiboAppSecret={0}", Constant.SinaWeiboAppSecret);
                url += string.Format("&SinaWeiboAppCallBack={0}", Constant.SinaWeiboAppCallBack);
                url += string.Format("&WindowsLiveAppId={0}", Constant.WindowsLiveAppId);
                url += string.Format("&WinsowsLiveAppSecret={0}", Constant.WinsowsLiveAppSecret);
                this.NavigationService.Navigate(new Uri(url, UriKind.Relative));
                // The flag is cleared right after Navigate is called, not when the share page
                // finishes.
                isSharing = false;
            });
        }

        //start,fires when activity starts (by getting enough points in a corner)
        private void OnPinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            // Records the selected mask's size and rotation as the baseline for OnPinchDelta. With
            // no selection, nothing is recorded and the deltas are ignored.
            if (this.selectedMask != null)
            {
                this.selectedMaskWidth = this.selectedMask.MaskWidth;
                this.selectedMaskHeight = this.selectedMask.MaskHeight;
                CompositeTransform cardTransform = this.selectedMask.RenderTransform as CompositeTransform;
                this.selectedMaskAngle = cardTransform.Rotation;
            }
        }
        //update,gets called when new points arrive
        private void OnPinchDelta(object sender, PinchGestureEventArgs e)
        {

            if (this.selectedMask == null)
            {
                return;
            }
            this.selectedMask.RenderTransformOrigin = new Point(0.5, 0.5);
            CompositeTransform cardTransform = this.selectedMask.RenderTransform as CompositeTransform;
            // Rotation and size are set from the baseline and the gesture totals. For example,
            // width 80 with distance ratio 1.5 becomes 120, and a starting angle of 10 with a
            // total delta of 30 becomes 40.
            cardTransform.Rotation = this.selectedMaskAngle + e.TotalAngleDelta;
            this.selectedMask.MaskWidth = this.selectedMaskWidth * e.DistanceRatio;
            this.selectedMask.MaskHeight = this.selectedMaskHeight * e.DistanceRatio;
        }

        //complete
        private void OnPinchCompleted(object sender, PinchGestureEventArgs e)
        {
        }

        /// <summary>
        /// A tap whose visual ancestors include a MaskControl is left for that mask to handle. Any
        /// other tap hides every mask's arrows and clears the selection.
        /// </summary>
        private void OnTap(object sender, GestureEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            if (source != null)
            {
                MaskControl control = source.GetVisualAncestors().OfType<MaskControl>().FirstOrDefault();
                if (control != null)
                {
                    //不在圖片外的點選,保持不變
                    return;
                }
            }

            foreach (UIElement child in this.maskCanvas.Children)
            {
                MaskControl control = child as MaskControl;
                if (control != null)
                {
                    //圖片外的點選,去掉所有mask的選中狀態
                    control.ArrowOpacity = 0;
                }
            }
            this.selectedMask = null;
        }

        /// <summary>
        /// Converts each face region to fractions of the canvas size before passing them to the
        /// default-view behaviour. A region starting at 200 px in an 800 px wide image gives a left
        /// of 0.25.
        /// </summary>
        private void SetDefaultView(FaceWrapper[] faces, Size faceCanvasSize)
        {
            defaultViewBehaviour.SetDefaultView(faces.Select(f =>
            {
                // The left edge is read through region, while the other three edges re-read
                // f.Face.Region; both refer to the same face region.
                Rectangle region = f.Face.Region;
                return new Rect(
                    region.Left * 1d / faceCanvasSize.Width,
                    f.Face.Region.Top * 1d / faceCanvasSize.Height,
                    f.Face.Region.Width * 1d / faceCanvasSize.Width,
                    f.Face.Region.Height * 1d / faceCanvasSize.Height);
            }));

            this.defaultViewBehaviour.ResetZoom();
        }

        /// <summary>
        /// Runs on the UI thread. It starts the detection animation and blocks input, then queues
        /// the detection itself so the animation can show before the work begins.
        /// </summary>
        private void WorkThread(object parameter)
        {
            Image<byte> image = parameter as Image<byte>;
            this.faceDetectingAnimation.DetectionBegin();
            this.LayoutRoot.IsHitTestVisible = false;
            this.Dispatcher.BeginInvoke(() =>
            {
                this.Detect(image);
                foreach (FaceWrapper wrapper in this.currentFaces)
                {
                    // Wrappers are cleared and a mask is added for every detected face, even when
                    // there are too few faces to continue.
                    wrapper.Clear();
                    MaskControl mask = this.CreateMask(wrapper);
                    this.maskCanvas.Children.Add(mask);
                }

                // No faces found. Tell user to take another photo.
                if (this.currentFaces.Length < Constant.MaskMinFaceCount)
                {
                    // Below Constant.MaskMinFaceCount the photo is marked not eligible for editing
                    // and the failure animation plays. Input stays blocked on this path.
                    persistence.PhotoManager.ActivePhoto.IsEditEligible = false;
                    this.faceDetectingAnimation.DetectionFail();
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        string reminder;
                        // The prompt appears only if MaskPage is still the current page; otherwise
                        // the user has already left.
                        if (NavigationService.CurrentSource.OriginalString != ConstantHelper.MaskPageUri)
                            return;
                        reminder = Strings.noneFaceDetectionState;
                        if (MessageBoxResult.OK == MessageBox.Show(reminder))
                        {
                            // The flag tells MainPage that the return is caused by failed face
                            // detection, before navigating back.
                            MainPage.IsBackFromFaceDetectionFailed = true;
                            NavigationService.GoBack();
                        }
                    });
                    return;
                }
                // On success, input is re-enabled, the success animation plays, and the view zooms
                // toward the faces using the detected image's size.
                this.LayoutRoot.IsHitTestVisible = true;
                this.faceDetectingAnimation.DetectionSuccess();
                this.SetDefaultView(this.currentFaces, new Size(image.Width, image.Height));
            });
        }
        private void Detect(Image<byte> image)
        {
            FaceParty.Common.Face[] detectResults;
            // FaceFinder.Current is used only under its SyncRoot lock. Each detected face is
            // wrapped in a new FaceWrapper with no template.
            lock (FaceFinder.SyncRoot)
            {
                detectResults = FaceFinder.Current.DetectFace(image, false);
                this.currentFaces = detectResults.Select(f => new FaceWrapper
                {
                    Face = f
                }).ToArray();
            }
        }

        //预览和输出都使用这个函数
        //说明该函数只能使用new的image对象,不能使用existed image对象.
        private void CaptureScreen()
        {
            //先临时去掉选中状态
            foreach (UIElement child in this.maskCanvas.Children)
            {
                // A mask with no template content is collapsed during the capture; every mask
                // loses its selection arrows.
                MaskControl control = child as MaskControl;
                if (control != null)
                {

                    if (control.DataSource == null)
                    {
                        child.Visibility = System.Windows.Visibility.Collapsed;
                        control.ArrowOpacity = 0;
                    }
                    else
                        control.ArrowOpacity = 0;
                }

            }
            // The capture hides every arrow, so no mask can stay selected, and the selection is
            // cleared to match.
            this.selectedMask = null;
            // UpdateLayout applies the collapsed visibility before rendering, so empty masks are
            // left out of the snapshot.
            this.imgGrid.UpdateLayout();
            // Renders imgGrid, which holds the photo and the masks, into a new bitmap at its
            // current on-screen size.
            snapshotWb = new WriteableBitmap(this.imgGrid, null);
            foreach (UIElement child in this.maskCanvas.Children)
            {
                MaskControl control = child as MaskControl;
                if (control != null)
                {
                    // After the capture every mask is made visible again, and masks with no
                    // content show their button.
                    child.Visibility = System.Windows.Visibility.Visible;
                    if (control.DataSource == null)
                    {
                        control.ButtonVisibility = System.Windows.Visibility.Visible;
                    }
                }

            }
        }

        //输出时需要额外计算面部特征偏移，由于输出写法过于低效导致预览
        //圖片匯出也需要這個函數
        private WriteableBitmap CreateMaskImage(BitmapImage OriginalImage)
        {
            // Builds an off-screen grid at the original pixel size with Stretch None, so the
            // transform here maps image pixels to view pixels at scale 1. Each mask with content
            // is rebuilt on that grid, and the grid is then rendered to a new bitmap.
            WriteableBitmap wb = new WriteableBitmap(OriginalImage);
            Image<byte> image = ImageConverter.SystemToSdk(wb);

            //画布
            Grid grid = new Grid
            {
                Background = new SolidColorBrush(Constant.WatermarkBachgroundColor)
            };
            //设置背景图片
            var imgViewer = new System.Windows.Controls.Image
            {
                Stretch = System.Windows.Media.Stretch.None,
                Source = OriginalImage
            };
            //mask画布
            var maskCanvas = new Canvas();

            grid.Children.Add(imgViewer);
            grid.Children.Add(maskCanvas);

            // Measuring and arranging the grid by hand gives it a real size even though it is
            // never added to the page.
            grid.Measure(new Size(wb.PixelWidth, wb.PixelHeight));
            grid.Arrange(new Rect(0, 0, grid.DesiredSize.Width, grid.DesiredSize.Height));
            ImageTransform transform = new ImageTransform
            {
                Strech = System.Windows.Media.Stretch.None,
                ViewSize = new Size(wb.PixelWidth, wb.PixelHeight),
                SourceSize = new Size(wb.PixelWidth, wb.PixelHeight)
            };

            //拷贝原始masking信息
            foreach (UIElement child in this.maskCanvas.Children)
            {
                MaskControl previewChild = child as MaskControl;
                // Masks with no content are skipped, so they do not appear in the saved or shared
                // image.
                if (previewChild != null && previewChild.DataSource != null)
                {

                    //获得previewChild的tag 值,该值包含了面部特征点位置
                    FaceLayout preLayout = previewChild.Tag as FaceLayout;
                    FaceLayout outputLayout = new FaceLayout();

                    //获得原始图片中的面部特征点
                    FaceParty.Common.Face face = preLayout.Wrapper.Face;


                    //支持预览图片和输出图片的比例
                    double widthRatio = previewChild.MaskWidth / preLayout.Width;
                    // These ratios carry the user's pinch scaling over to the output. A preview
                    // mask 90 px wide on a 60 px layout gives 1.5, so a 240 px output layout
                    // becomes 360 px.
                    double heightRatio = previewChild.MaskHeight / preLayout.Height;
                    //支持预览图片和输出图片的比例 over

                    outputLayout.CenterX = transform.XImageToView(face.Region.Center.X);
                    outputLayout.CenterY = transform.YImageToView(face.Region.Center.Y);
                    outputLayout.Width = face.Region.Width * HorizontalScaleOfFaceRect * transform.ScaleX;
                    outputLayout.Height = face.Region.Height * VerticalScaleOfFaceRect * transform.ScaleY;
                    // The base angle comes from the preview layout, and the rotation the user
                    // actually applied is copied from the preview transform below.
                    outputLayout.Angle = preLayout.Angle;
                    outputLayout.Wrapper = preLayout.Wrapper;

                    //Clone previewChild UIElement
                    MaskControl outputChild = new MaskControl();
                    maskCanvas.Children.Add(outputChild);

                    outputChild.MaskWidth = outputLayout.Width * widthRatio;
                    outputChild.MaskHeight = outputLayout.Height * heightRatio;
                    outputChild.RenderTransformOrigin = new Point(0.5, 0.5);
                    CompositeTransform previewTransform = child.RenderTransform as CompositeTransform;
                    CompositeTransform outputTransform = outputChild.RenderTransform as CompositeTransform;
                    outputTransform.Rotation = previewTransform.Rotation;
                    outputTransform.ScaleX = previewTransform.ScaleX;
                    outputTransform.ScaleY = previewTransform.ScaleY;
                    // The output mask also carries a FaceLayout, so template Apply can read its
                    // face data just as it does in the preview.
                    outputChild.Tag = outputLayout;

                    //measure,根据面部的特征点位置重写画出图片
                    outputChild.Measure(new Size(wb.PixelWidth, wb.PixelHeight));
                    Rect virtualRect = new Rect
                    {
                        X = outputLayout.CenterX - outputChild.DesiredSize.Width / 2,
                        Y = outputLayout.CenterY - outputChild.DesiredSize.Height / 2
                    };
                    virtualRect.Width = outputChild.DesiredSize.Width;
                    virtualRect.Height = outputChild.DesiredSize.Height;
                    // Arranges the mask in a box centered on the face, sized from its measured
                    // desired size.
                    outputChild.Arrange(virtualRect);

                    //输出时需要额外计算面部特征偏移，由于输出写法过于低效导致预览
                    // The preview offset is in view pixels, so dividing by the preview's ScaleX
                    // turns it into source-image pixels and multiplying by the output transform's
                    // ScaleX moves it into output pixels. For example, a 20 px drag at preview
                    // scale 0.25 is 80 image pixels, and at an output scale of 1 it stays 80.
                    double offsetX = (previewChild.Position.X - preLayout.CenterX) / this.transform.ScaleX * transform.ScaleX;
                    double offsetY = (previewChild.Position.Y - preLayout.CenterY) / this.transform.ScaleY * transform.ScaleY;
                    outputChild.Position = new Point(outputLayout.CenterX + offsetX, outputLayout.CenterY + offsetY);

                    TemplateBase outputTemplate = this.LookupTemplateByName(outputLayout.Wrapper.Template);

                    if (outputTemplate != null)
                    {
                        // Mosaic masks copy the preview Image's source and render transform
                        // instead of being reapplied at full resolution. Other templates are
                        // applied again against the full-resolution image.
                        if (outputTemplate is MosaicTemplate)
                        {
                            outputChild.UpdateLayout();
                            System.Windows.Controls.Image obj = new System.Windows.Controls.Image();
                            obj.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            obj.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            obj.Stretch = System.Windows.Media.Stretch.Uniform;
                            obj.Width = outputChild.MaskWidth;
                            obj.Height = outputChild.MaskHeight;
                            obj.Source = (previewChild.DataSource as System.Windows.Controls.Image).Source;
                            obj.RenderTransform = (previewChild.DataSource as System.Windows.Controls.Image).RenderTransform;
                            obj.RenderTransformOrigin = new Point(0.5, 0.5);
                            outputChild.DataSource = obj;
                        }
                        else
                        {
                            outputTemplate.Apply(outputChild, image, transform);
                        }
                        //重新刷新mask位置
                        outputChild.Measure(new Size(wb.PixelWidth, wb.PixelHeight));
                        outputChild.Arrange(virtualRect);
                    }
                }
            }

            grid.UpdateLayout();

            //先构建好char然后把控件消除
            wb = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            wb.Render(grid, null);
            wb.Invalidate();

            return wb;
        }

        /// <summary>
        /// Builds a mask for a face. The angle comes from the face shape, and the center and size
        /// are mapped through the current transform and enlarged by the face-rect factors. The
        /// mask's handlers are attached, and the base values are stored in a FaceLayout in Tag.
        /// </summary>
        private MaskControl CreateMask(FaceWrapper wrapper)
        {
            FaceLayout layout = new FaceLayout();
            layout.Wrapper = wrapper;

            FaceParty.Common.Face face = wrapper.Face;
            layout.Angle = FaceAlign.GetFaceInplaneRotationAngle(face.Shape);

            layout.CenterX = this.transform.XImageToView(face.Region.Center.X);
            layout.CenterY = this.transform.YImageToView(face.Region.Center.Y);

            layout.Width = face.Region.Width * this.transform.ScaleX * HorizontalScaleOfFaceRect;
            layout.Height = face.Region.Height * this.transform.ScaleY * VerticalScaleOfFaceRect;

            MaskControl card = new MaskControl();
            card.MaskWidth = layout.Width;
            card.MaskHeight = layout.Height;
            card.Position = new Point(layout.CenterX, layout.CenterY);

            card.RenderTransformOrigin = new Point(0.5, 0.5);
            CompositeTransform cardTransform = card.RenderTransform as CompositeTransform;
            cardTransform.Rotation = layout.Angle;

            card.ButtonClicked += OnRemoveMask;
            card.SelectChanged += OnMaskSelectChanged;
            // Tag is set last; OnRemoveMask, the reset, the capture and the layout updates all
            // read the base values from it.
            card.Tag = layout;

            return card;
        }

        //底图大小、旋转角度变化，FaceCentreX,FaceCentreY根据这些已经变化，但是width,height,rotate保持不变
        private void UpdateMaskLayout()
        {

            // Moves every mask onto the new transform while keeping the user's drag offset and
            // pinch ratio. Rotation is not touched.
            foreach (UIElement child in this.maskCanvas.Children)
            {
                MaskControl control = child as MaskControl;
                if (control != null)
                {
                    //对比wrapper获得之前计算出来的face值
                    FaceLayout layout = control.Tag as FaceLayout;
                    FaceWrapper wrapper = layout.Wrapper;
                    double deltaX = control.Position.X - layout.CenterX;
                    double deltaY = control.Position.Y - layout.CenterY;

                    // Divides the stored width back by the face-rect factor and the region width,
                    // which recovers the scale that was in effect when the layout was computed.
                    double preWidth = layout.Width / HorizontalScaleOfFaceRect / wrapper.Face.Region.Width;
                    double preHeight = layout.Height / VerticalScaleOfFaceRect / wrapper.Face.Region.Height;

                    //根据webcenter左边需要进行scale，修改width和height
                    deltaX *= this.transform.ScaleX / preWidth;
                    deltaY *= this.transform.ScaleY / preHeight;

                    //width和height的比例，放大缩小后还需根据当前比例进行还原
                    double widthRatio = control.MaskWidth / layout.Width;
                    double heightRatio = control.MaskHeight / layout.Height;

                    //计算预览页面的样式
                    layout.CenterX = this.transform.XImageToView(wrapper.Face.Region.Center.X);
                    layout.CenterY = this.transform.YImageToView(wrapper.Face.Region.Center.Y);
                    layout.Width = wrapper.Face.Region.Width * this.transform.ScaleX * HorizontalScaleOfFaceRect;
                    layout.Height = wrapper.Face.Region.Height * this.transform.ScaleY * VerticalScaleOfFaceRect;

                    // The new base size times the saved ratio keeps any pinch scaling the user
                    // applied.
                    control.MaskWidth = layout.Width * widthRatio;
                    control.MaskHeight = layout.Height * heightRatio;
                    control.Position = new Point(layout.CenterX + deltaX, layout.CenterY + deltaY);

                    TemplateBase template = this.LookupTemplateByName(wrapper.Template);

                    // Only warpable templates are reapplied, using the freshly captured
                    // previewImage; other templates keep their current content.
                    if (template != null && template is WarpableTemplate)
                    {
                        template.Apply(control, previewImage, transform);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first template whose name matches, ignoring case, or null when none matches.
        /// A null name matches nothing.
        /// </summary>
        private TemplateBase LookupTemplateByName(string name)
        {
            foreach (TemplateBase template in this.templateManager.Templates)
            {
                if (template.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return template;
                }
            }
            return null;
        }

        /// <summary>
        /// Pairs a button's normal image with its pressed image for one orientation.
        /// </summary>
        private struct NormalTapImages
        {
            internal BitmapImage NormalImage;
            internal BitmapImage TapImage;
        }
    }
}
