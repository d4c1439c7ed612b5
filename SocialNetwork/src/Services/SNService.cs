using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SocialNetwork.Services
{
    /// <summary>
    /// SNService is an abstract base class to separate the services from the UI.
    /// This class provide services that are simple to call and bind with UI.
    /// A service starts with Login (StartAuthService),
    /// the LoginUrl property provide the URL for web login, and
    /// when the login page calls back to the application,
    /// CompleteOAuthFlow finishes the authentication.
    /// GetUserData, GetAlbums, GetPhotos and PostPhoto report their results through events.
    /// All the events are raised in this SNService.
    /// </summary>
    public abstract class SNService
    {
        /// <summary>
        /// These fields are left for derived services to fill; the base class never sets or reads
        /// them itself.
        /// </summary>
        protected string clientId;
        protected string clientSecret;
        protected string accessToken;
        protected System.Uri loginUrl;
        internal abstract void CompleteOAuthFlow(System.Uri uri);

        /// <summary>
        /// start auth service
        /// </summary>
        public abstract void StartAuthService();

        /// <summary>
        /// get user data
        /// </summary>
        public abstract void GetUserData();

        /// <summary>
        /// get albums
        /// </summary>
        public abstract void GetAlbums();

        /// <summary>
        /// get photos
        /// </summary>
        /// <param name="albumId"></param>
        public abstract void GetPhotos(string albumId);

        /// <summary>
        /// post photo
        /// </summary>
        /// <param name="photo"></param>
        public abstract void PostPhoto(PhotoItem photo);

        /// <summary>
        /// Stays null until a derived service sets loginUrl, so callers should wait for
        /// RequestTokenCompleted before reading it.
        /// </summary>
        public Uri LoginUrl { get { return loginUrl; } }
        public Service Type { get; set; }
        /// <summary>
        /// Never null, since userInfo is created with the object, but its fields stay empty until a
        /// service fills them.
        /// </summary>
        public UserInfo UserInfo { get { return userInfo; } }
        public abstract void GetAcessToken(object sender, AcessTokenEventArgs e);
        #region Events

        public event EventHandler<AlbumEventArgs> GetAlbumCompleted;

        protected virtual void RaiseAlbumCompletedEvent(AlbumEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = GetAlbumCompleted;
            if (null != handler)
                handler(this, e);
        }

        public event EventHandler<UserInfoEventArgs> GetUserInfoCompleted;

        protected virtual void RaiseUserInfoCompletedEvent(UserInfoEventArgs e)
        {
            var handler = GetUserInfoCompleted;
            if (null != handler)
                handler(this, e);
        }

        public event EventHandler<GetPhotoEventArgs> GetPhotoCompleted;

        protected virtual void RaiseGetPhotoCompletedEvent(GetPhotoEventArgs e)
        {
            var handler = GetPhotoCompleted;
            if (null != handler)
                handler(this, e);
        }

        public event EventHandler<PostPhotoEventArgs> PostPhotoCompleted;

        protected virtual void RaisePostPhotoCompletedEvent(PostPhotoEventArgs e)
        {
            var handler = PostPhotoCompleted;
            if (null != handler)
                handler(this, e);
        }

        /// <summary>
        /// Raised both when a stored token is reused and when a new one is obtained, so handlers
        /// must not assume a web login took place.
        /// </summary>
        public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;

        protected virtual void RaiseAuthenticationCompletedEvent(AuthenticationEventArgs e)
        {
            var handler = AuthenticationCompleted;
            if (null != handler)
                handler(this, e);
        }

        /// <summary>
        /// Carries the login URI the UI should open; the OAuth flow continues only when that page
        /// calls back into CompleteOAuthFlow.
        /// </summary>
        public event EventHandler<RequestTokenEnventArgs> RequestTokenCompleted;

        protected virtual void RaiseRequestTokenCompletedEvent(RequestTokenEnventArgs e)
        {
            var handler = RequestTokenCompleted;
            if (null != handler)
                handler(this, e);
        }

        /// <summary>
        /// when mini token completed.
        /// </summary>
        public event EventHandler<EventArgs> MiniTokenCompleted;

        /// <summary>
        /// Same copy-then-invoke pattern as the other raisers, so a derived class can override it
        /// and still rely on the null check.
        /// </summary>
        protected virtual void RaiseMiniTokenCompletedEvent(EventArgs e)
        {
            var handler = MiniTokenCompleted;
            if (null != handler)
                handler(this, e);
        }
        #endregion //Events
        /// <summary>
        /// Created eagerly so that the UserInfo property can be bound before any user data arrives.
        /// </summary>
        protected UserInfo userInfo = new UserInfo();
    };
}
