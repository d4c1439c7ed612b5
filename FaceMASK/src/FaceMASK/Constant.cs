/*
 * Constant holds the app's fixed settings: numeric tuning values, asset and page paths, two
 * colours, and the social-service keys. Most entries are compile-time constants, while the colours
 * and keys are static readonly fields that are read at run time. ConstantHelper re-exposes a few
 * of the path constants as static properties. MainPage, for one, builds its navigation to the mask
 * page from ConstantHelper.MaskPageUri. Nothing here changes state, so these values can be read in
 * any order.
 */
using System.Windows.Media;

namespace FaceMASK
{
    public static class Constant
    {
        public const int JpegQuality = 95;
        /// <summary>
        /// If passed as the blockSize of DIP.MosaicImage, a 20-pixel-wide region is averaged in
        /// blocks 9, 9 and 2 pixels wide, because the last block is clipped to the region.
        /// </summary>
        public const int MosaicBlockSize = 9;
        public const int MaxVerticalBlocks = 14;
        public const int MinFaceSize = 80;
        public const int MaskMinFaceCount = 1;

        public const string OverlayTemplateFile = "Assets/Helmet/template.xml";
        public const string WarpTemplateFile = "Assets/Mask/template.xml";
        public const string MosaicImageName = "mosaic";
        public const string MosaicImageSuffix = ".jpg";
        /// <summary>
        /// This pattern gives a fixed-width string of 14 digits. Such strings sort as text in the
        /// same order as the times they encode.
        /// </summary>
        public const string DateTimeFormat = "yyyyMMddHHmmss";
        public const string BackgroundImage = "/Assets/Images/Background.jpg";
        public const string BackgroundLSImage = "/Assets/Images/Landscape/BackgroundLandscape.jpg";

        public const string SampleImage = "/Assets/Images/Sample.jpg";
        public const string SampleImage2 = "/Assets/Images/WP_000012.jpg";
        
        public const string PhotoShadowImage = "/Assets/Images/PhotoShadow.png";
        public const string PhotoShadowBottomImage = "/Assets/Images/PhotoShadowBottom.png";
        public const string PhotoShadowLandscapeImage = "/Assets/Images/Landscape/PhotoShadowLandscape.png";
        public const string PhotoShadowBottomLandscapeImage = "/Assets/Images/Landscape/PhotoshadowDownLandscape.png";

        public const string SaveButton = "/Assets/Images/SaveButton.png";
        public const string ResetButton = "/Assets/Images/RestoreButton.png";
        public const string ShareButton = "/Assets/Images/ShareButton.png";
        public const string SaveButtonTap = "/Assets/Images/SaveButtonTapping.png";
        public const string ResetButtonTap = "/Assets/Images/RestoreButtonTapping.png";
        public const string ShareButtonTap = "/Assets/Images/ShareButtonTapping.png";

        public const string MaskPageUri = "/MaskPage.xaml";
        public const string SharePageUri = "/UIFramework;component/Pages/PortraitSharePage.xaml";

        public static readonly Color mobileAnimationColor = Color.FromArgb(255, 194, 209, 84);
        /// <summary>
        /// All four channels are at their maximum, so this is fully opaque white.
        /// </summary>
        public static readonly Color WatermarkBachgroundColor = Color.FromArgb(255, 255, 255, 255);

        #region landscape mode 

        /// <summary>
        /// Images for landscape orientation come in LT and RT sets, which map to files suffixed _LL
        /// and _LR. Each button has a normal image and a Tap image with a _T_ in its file name.
        /// </summary>
        public const string SaveLSLT = "/Assets/Images/Landscape/SAVE_LL.png";
        public const string ResetLSLT = "/Assets/Images/Landscape/RESET_LL.png";
        public const string ShareLSLT = "/Assets/Images/Landscape/SHARE_LL.png";
        public const string SaveLSLTTap = "/Assets/Images/Landscape/SAVE_T_LL.png";
        public const string ResetLSLTTap = "/Assets/Images/Landscape/RESET_T_LL.png";
        public const string ShareLSLTTap = "/Assets/Images/Landscape/SHARE_T_LL.png";

        public const string SaveLSRT = "/Assets/Images/Landscape/SAVE_LR.png";
        public const string ResetLSRT = "/Assets/Images/Landscape/RESET_LR.png";
        public const string ShareLSRT = "/Assets/Images/Landscape/SHARE_LR.png";
        public const string SaveLSRTTap = "/Assets/Images/Landscape/SAVE_T_LR.png";
        public const string ResetLSRTTap = "/Assets/Images/Landscape/RESET_T_LR.png";
        public const string ShareLSRTTap = "/Assets/Images/Landscape/SHARE_T_LR.png";

        #endregion

        #region Tokens

        /// <summary>
        /// These are static readonly rather than const, so callers read the value at run time
        /// instead of having it copied into their own compiled code. That means changing a value
        /// here needs no rebuild of the callers.
        /// </summary>
        internal static readonly string FacebookAppId = "YOUR_FACEBOOK_APP_ID";        
        internal static readonly string FacebookAppSecret = "YOUR_FACEBOOK_APP_SECRET";

        #region development
        
        internal static readonly string TwitterAppCallBack = "http://app.example/faceparty-en";
        internal static readonly string TwitterAppSecret = "YOUR_TWITTER_APP_SECRET";
        internal static readonly string TwitterAppKey = "YOUR_TWITTER_APP_KEY";
        
        internal static readonly string SinaWeiboAppId = "YOUR_SINA_WEIBO_APP_ID";
        internal static readonly string SinaWeiboAppSecret = "YOUR_SINA_WEIBO_APP_SECRET";
        internal static readonly string SinaWeiboAppCallBack = "http://www.app.example";

        internal static readonly string WindowsLiveAppId = "YOUR_WINDOWS_LIVE_APP_ID";
        internal static readonly string WinsowsLiveAppSecret = "YOUR_WINDOWS_LIVE_APP_SECRET";

        #endregion
        #endregion
    }

    /// <summary>
    /// Wraps selected Constant values in static properties for code or markup that needs a property
    /// rather than a field. Each getter returns its constant unchanged.
    /// </summary>
    public class ConstantHelper
    {
        public static string PhotoShadow
        {
            get
            {
                return Constant.PhotoShadowImage;
            }
        }

        public static string PhotoShadowBottom
        {
            get
            {
                return Constant.PhotoShadowBottomImage;
            }
        }
        public static string PhotoShadowLandscape
        {
            get
            {
                return Constant.PhotoShadowLandscapeImage;
            }
        }

        public static string PhotoShadowBottomLandscape
        {
            get
            {
                return Constant.PhotoShadowBottomLandscapeImage;
            }
        }

        /// <summary>
        /// MainPage builds a relative Uri from this property for every navigation to the mask page.
        /// </summary>
        public static string MaskPageUri
        {
            get
            {
                return Constant.MaskPageUri;
            }
        }
    }
}
