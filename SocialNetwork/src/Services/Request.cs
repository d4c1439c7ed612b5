using System;
using System.Runtime.Serialization;

namespace SocialNetwork.Services
{
    /// <summary>
    /// Tags the kind of pending call so a shared response path can tell which result it is
    /// handling.
    /// </summary>
    internal enum RequestType
    {
        AccessToken,
        User,
        Album,
        Photo
    }

    /// <summary>
    /// Pairs a request kind with an arbitrary Tag that the caller casts back when the response
    /// arrives.
    /// </summary>
    internal class Request
    {
        internal RequestType Type { get; set; }
        internal object Tag { get; set; }
    }
}

namespace SocialNetwork
{
    /// <summary>
    /// Facebook is pinned to 2, and the members after it count on from there, so inserting a member
    /// before Facebook shifts only Unknown and SkyDrive numbering.
    /// </summary>
    [DataContract]
    public enum Service
    {
        /// <summary>
        /// Unknown or undefined service.
        /// </summary>
        [EnumMember]
        Unknown,
        /// <summary>
        /// Microsoft SkyDrive.
        /// </summary>
        [EnumMember]
        SkyDrive,
        /// <summary>
        /// Facebook.
        /// </summary>
        [EnumMember]
        Facebook = 2,
        /// <summary>
        /// Twitter.
        /// </summary>
        [EnumMember]
        Twitter,
        /// <summary>
        /// Flickr
        /// </summary>
        [EnumMember]
        Flickr,
        /// <summary>
        /// Weibo.
        /// </summary>
        [EnumMember]
        Weibo
    }

    /// <summary>
    /// Available image formats.
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>
        /// An undefined or unknown image format.
        /// </summary>
        Unknown,
        /// <summary>
        /// Bitmap (BMP) image format.
        /// </summary>
        Bmp,
        /// <summary>
        /// Jpeg image format.
        /// </summary>
        Jpeg,
        /// <summary>
        /// Portable Network Graphics (PNG) image format.
        /// </summary>
        Png
    }

    /// <summary>
    /// State of a page loaded into the internal browser.
    /// </summary>
    public enum PageStatus
    {
        /// <summary>
        /// Unknown or undefined page state.
        /// </summary>
        Unknown,
        /// <summary>
        /// The login page is shown.
        /// </summary>
        Login,
        /// <summary>
        /// The user is authenticated.
        /// </summary>
        Authenticated
    }
}
