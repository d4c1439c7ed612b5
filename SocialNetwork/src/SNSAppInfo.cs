namespace SocialNetwork
{
    /// <summary>
    /// To store the social network services AppID and AppSecret.
    /// </summary>
    public class SNSAppInfo
    {   
        /// <summary>
        /// Get or set the Facebook AppID
        /// </summary>
        public string FacebookAppId { get; set; }

        /// <summary>
        /// Get or set the Facebook AppSecret
        /// </summary>
        public string FacebookAppSecrete { get; set; }

        /// <summary>
        /// Get or set the Twitter AppSecret
        /// </summary>
        public string TwitterAppSecret { get; set; }

        /// <summary>
        /// Get or set the Twitter AppKey
        /// </summary>
        public string TwitterAppKey { get; set; }

        /// <summary>
        /// Get or set the Twitter CallBack value
        /// </summary>
        public string TwitterAppCallBack { get; set; }

        /// <summary>
        /// Get or set the Sina Weibo AppID
        /// </summary>
        public string SinaWeiboAppId { get; set; }

        /// <summary>
        /// Get or set the Sina Weibo AppSecret
        /// </summary>
        public string SinaWeiboAppSecret { get; set; }

        /// <summary>
        /// Get or set the Sina Weibo CallBack value
        /// </summary>
        public string SinaWeiboAppCallBack { get; set; }

        /// <summary>
        /// Get or set the Windows Live AppID
        /// </summary>
        public string WindowsLiveAppId { get; set; }

        /// <summary>
        /// Get or set the Windows Live AppSecret
        /// </summary>
        public string WindowsLiveAppSecrete { get; set; }
    }
}
