/*
 * Connects to SkyDrive through the Live SDK and reports results through the base class's Raise
 * methods. StartAuthService signs the user in. On success, LoginCompleted starts the user and
 * album requests and reports that authentication succeeded. The album result passes through the
 * overridden RaiseAlbumCompletedEvent, which finds or creates the "Face Party" album, stores its
 * id in partyAlbumId and signals waitEvent. PostPhoto runs on a thread pool thread and waits on
 * that signal when neither the photo nor the service has an album id yet. Each Live call builds
 * its own LiveConnectClient on authClient.Session, so these calls only work after login has
 * produced a session.
 */
using System;
using System.Collections.Generic;
using Microsoft.Live;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;

namespace SocialNetwork.Services
{
    internal class SkyDriveService : SNService
    {
        private static readonly string OAuthAuthorizeUri = "https://oauth.live.com/authorize";

        private static readonly string ApiServiceUri = "https://apis.live.net/v5.0/";

        private static readonly string RedirectUri = "https://oauth.live.com/desktop";
        private static readonly string PartyAlbumName = "Face Party";

        private static readonly string PartyAlbumDesc = "Photos uploaded by Microsoft Face Party apps.";

        /// <summary>
        /// The same scope list is passed to LoginAsync and to BuildOAuthUri, so the SDK login and
        /// loginUrl ask for identical permissions.
        /// </summary>
        private string[] scopes = { "wl.basic", "wl.photos", "wl.skydrive", "wl.offline_access", "wl.signin", "wl.skydrive_update" }; //scope we need the auth token for

        private LiveAuthClient authClient;

        /// <summary>
        /// Written from the album and album-creation completion handlers, and read by PostPhoto on
        /// a thread pool thread.
        /// </summary>
        private string partyAlbumId;
        /// <summary>
        /// This event stays unset until the party album id is known or its creation failed; PostPhoto
        /// blocks on it when no album id is available.
        /// </summary>
        private ManualResetEvent waitEvent = new ManualResetEvent(false);

        /// <summary>
        /// Longest time, in seconds, that PostPhoto waits for the party album id before it reports
        /// failure.
        /// </summary>
        private double TimeoutSeconds = 30;

        /// <summary>
        /// Relative API paths given to LiveConnectClient; "me" refers to the signed-in user.
        /// </summary>
        private string user = "me";
        private string albums = "me/albums";
        private string skydrive = "me/skydrive/files";

        /// <summary>
        /// Stores the app id and secret in inherited fields, creates the auth client with the
        /// desktop redirect URI, and precomputes loginUrl from the scopes.
        /// </summary>
        internal SkyDriveService(string SkyDriveAppId, string SkyDriveAppSecrete)
        {
            this.clientId = SkyDriveAppId;
            this.clientSecret = SkyDriveAppSecrete;
            Type = Service.SkyDrive;
            this.authClient = new LiveAuthClient(clientId, RedirectUri);
            this.loginUrl = BuildOAuthUri(scopes);
        }

        public override void StartAuthService()
        {    
            // The handler is attached before LoginAsync so the completion cannot be missed;
            // LoginCompleted detaches it, so each call to this method handles exactly one login.
            this.authClient.LoginCompleted += LoginCompleted;
            this.authClient.LoginAsync(scopes);
        }

        internal override void CompleteOAuthFlow(Uri uri)
        {
            
        }
        public override void GetAcessToken(object sender,AcessTokenEventArgs e)
        {
            
        }
        public override void GetUserData()
        {
           
            // Needs a live session, so LoginCompleted calls it only after a connected login.
            LiveConnectClient client = new LiveConnectClient(authClient.Session);

            client.GetCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {

                    // The result is kept in the inherited userInfo field, so it stays available
                    // after the event has fired.
                    userInfo = new UserInfo
                    {
                        FirstName = (string)e.Result["first_name"],
                        LastName = (string)e.Result["last_name"],
                        Name = (string)e.Result["name"],
                        Link = (string)e.Result["link"],
                    };
                     
                    RaiseUserInfoCompletedEvent(new UserInfoEventArgs(userInfo, true, null));
                }
                else
                {
                    // On failure the event carries no user and an empty message.
                    RaiseUserInfoCompletedEvent(new UserInfoEventArgs(null, false, string.Empty));
                }
            };

            client.GetAsync(user);
            
        }

        public override void GetAlbums()
        {
            LiveConnectClient client = new LiveConnectClient(authClient.Session);

            client.GetCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    
                    // The response holds its albums as a list under "data", with each entry a
                    // string-keyed dictionary.
                    List<object> data = (List<object>)e.Result["data"];
                    Albums albums = new Albums();
                    albums.data = new List<Album>();
                    Album al ;
                    foreach (IDictionary<string, object> album in data)
                    {
                        
                        al = new Album
                        {
                            Id = ((string)album["id"]),
                            Name = ((string)album["name"]),
                            Description = ((string)album["description"]),
                            Link = ((string)album["link"]),
                            Type = ((string)album["type"]),
                            CreatedTime = ((string)album["created_time"]),
                            UpdatedTime = ((string)album["updated_time"])
                        };
                        // "count" is optional in an entry; an album without it gets Count 0.
                        if (album.ContainsKey("count"))
                        {
                            al.Count = ((int)album["count"]);
                        }
                        else
                        {
                            al.Count = 0;
                        }
                        albums.data.Add(al);
                    }
                    
                    // This goes through the override below, which also looks for the party album
                    // before subscribers are notified.
                    RaiseAlbumCompletedEvent(new AlbumEventArgs(albums, true, null));
                }
                else
                {
                    RaiseAlbumCompletedEvent(new AlbumEventArgs(null, false, e.Error.Message));
                }
            };

            client.GetAsync(albums);
          
        }

        public override void GetPhotos(string albumId)
        {
            // Queries the files under the album; for example, albumId "folder.1" requests
            // "folder.1/files".
            LiveConnectClient client = new LiveConnectClient(authClient.Session);

            client.GetCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    List<object> data = (List<object>)e.Result["data"];
                    Photos photos = new Photos();
                    photos.data= new List<Photo>();
                    Photo ph;
                    foreach (IDictionary<string, object> photo in data)
                    {
                        
                        ph = new Photo
                        {
                            Name = ((string)photo["name"]),
                            Source = ((string)photo["source"]),
                            Description = ((string)photo["description"]),
                            Id = ((string)photo["id"]),
                            Size = ((int)photo["size"]),
                            Picture = ((string)photo["picture"]),
                            Link = ((string)photo["link"]),
                            Height = ((int)photo["height"]),
                            Width = ((int)photo["width"]),
                            Type = ((string)photo["type"]),
                            CreatedTime=((string)photo["created_time"]),
                            UpdatedTime = ((string)photo["updated_time"])
                        };
                        photos.data.Add(ph);
                    }
                    
                    // Only each photo's source URL reaches the event. Select is lazy, so the Uri
                    // objects are built when a subscriber enumerates the sequence.
                    RaiseGetPhotoCompletedEvent(new GetPhotoEventArgs(albumId, photos.data.Select(p=>new Uri(p.Source, UriKind.Absolute)),true, null));
                }
                else
                {
                    RaiseGetPhotoCompletedEvent(new GetPhotoEventArgs(albumId, null,false, string.Empty));
                }
            };

            client.GetAsync(string.Format("{0}/files", albumId));
        }

        public override void PostPhoto(PhotoItem photo)
        {
            // The work runs on the thread pool so that waiting on waitEvent never blocks the
            // caller's thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                // The photo's own album id wins. For example, a null AlbumId with partyAlbumId
                // "abc" uploads to "abc"; if both are empty, the code waits below.
                string currentAlbumId=string.IsNullOrEmpty(photo.AlbumId) ? partyAlbumId : photo.AlbumId;

                if (string.IsNullOrEmpty(currentAlbumId ))
                {
                    // This waits off the dispatcher thread, whose queue delivers the album list and
                    // the album creation, for up to TimeoutSeconds.
                    if (waitEvent.WaitOne(TimeSpan.FromSeconds(TimeoutSeconds)))
                    {
                        currentAlbumId = partyAlbumId;
                    }
                    else
                    {
                        // On timeout the upload is never attempted, and failure is reported with
                        // an empty message.
                        RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo, false, string.Empty));
                        return;
                    }
                }

                LiveConnectClient client = new LiveConnectClient(authClient.Session);
                client.UploadCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo, true, null));
                    }
                    else
                    {
                        RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo, false, e.Error.Message));
                    }
                };

                // Content is treated as the raw image bytes and wrapped in a stream for the
                // upload.
                MemoryStream ms=new MemoryStream(photo.Content as byte[]);
                try
                {
                   
                    // Builds the file name from the photo name, the current millisecond and the
                    // format name; for example, "party", 427 and Jpeg give "party_427.Jpeg".
                    client.UploadAsync(currentAlbumId, string.Format("{0}_{1}.{2}",photo.Name, DateTime.Now.Millisecond, photo.ImageFormat), ms);

                }
                catch (Exception )
                {
                    // Catches exceptions thrown synchronously by UploadAsync; errors that occur
                    // while uploading arrive through UploadCompleted instead.
                    RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo, false, string.Empty));

                }
                return;
                

            });
            
        }

        private void LoginCompleted(object sender, LoginCompletedEventArgs e)
        {
            // Detaching first keeps a later StartAuthService from running this handler twice.
            this.authClient.LoginCompleted -= LoginCompleted;
            if (e.Session != null && e.Status == LiveConnectSessionStatus.Connected)
            {
                // Both requests are asynchronous, so authentication success is reported before the
                // user data or albums arrive.
                GetUserData();
                GetAlbums();
                RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(true, string.Empty));
            }
            else
            {
                // A missing session and any status other than Connected are both reported as a
                // failed login, with a localized message.
                RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(false, SocialNetwork.Localization.Strings.skydrive_login_failed));
            }
           
        }
        /// <summary>
        /// Intercepts every album result. On success it matches "Face Party" ignoring case (so
        /// "face party" also matches), records its id and releases waiting uploads. If the album
        /// list fails, waitEvent stays unset and uploads without an album id time out after
        /// TimeoutSeconds. The base event is always raised afterwards.
        /// </summary>
        protected override  void RaiseAlbumCompletedEvent(AlbumEventArgs e)
        {
            
            if (e.Completed)
            {
                bool hasFacePartyAlbum = false;
                foreach (Album al in e.Albums.data)
                {
                    if (al.Name.Equals(PartyAlbumName, StringComparison.OrdinalIgnoreCase))
                    {
                        hasFacePartyAlbum = true;
                        partyAlbumId = al.Id;
                        waitEvent.Set();
                        // Stops at the first match, so if several albums share the name, the
                        // earliest one in the list is used.
                        break;
                    }
                }

                if (!hasFacePartyAlbum)
                {
                    // A creation that fails sets the wait event too, so later uploads without an
                    // album id fail at once.
                    CreateAlbum(PartyAlbumName, PartyAlbumDesc);
                }
                
            }
            base.RaiseAlbumCompletedEvent(e);
            
        }
        private void CreateAlbum(string name, string description)
        {
            // The request body sets the fixed party album name, its description and the type
            // "album", and is posted to "me/albums".
            var albumData = new Dictionary<string, object>();
            albumData.Add("name", PartyAlbumName);
            albumData.Add("description", PartyAlbumDesc);
            albumData.Add("type", "album");
            LiveConnectClient client = new LiveConnectClient(authClient.Session);
            client.PostCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    // The new album's id is read from the "id" field of the response.
                    partyAlbumId = ((string)e.Result["id"]);
                    waitEvent.Set();
                }
                else
                {
                    // The event is set on failure as well, so threads waiting in PostPhoto wake up
                    // instead of waiting for the full timeout.
                    waitEvent.Set();
                }
            };
            client.PostAsync(albums, albumData);
        }
        private Uri BuildApiUri(string path)
        {
            var uriBuilder = new UriBuilder(ApiServiceUri);
            uriBuilder.Path += path;
            uriBuilder.Query = "access_token=" + HttpUtility.UrlEncode(accessToken);
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Builds the authorize URL for the token response type and touch display. The scopes are
        /// joined with spaces before encoding, and each parameter value is encoded separately, then
        /// joined with "&amp;".
        /// </summary>
        private Uri BuildOAuthUri(string[] scopes)
        {
            List<string> queryParameters = new List<string>();

            queryParameters.Add("client_id=" + HttpUtility.UrlEncode(clientId));
            queryParameters.Add("scope=" + HttpUtility.UrlEncode(string.Join(" ", scopes)));
            queryParameters.Add("response_type=" + HttpUtility.UrlEncode("token"));
            queryParameters.Add("display=" + HttpUtility.UrlEncode("touch"));
            queryParameters.Add("redirect_uri=" + HttpUtility.UrlEncode(RedirectUri));
            var uriBuilder = new UriBuilder(OAuthAuthorizeUri);
            uriBuilder.Query = string.Join("&", queryParameters.ToArray());
            return uriBuilder.Uri;
        }

    }
    
}
