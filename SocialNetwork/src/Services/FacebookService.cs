/*
 * Implements the Facebook provider: an OAuth code flow in the browser, then Graph API reads and a
 * multipart photo upload. The login URL is built in the constructor, and StartAuthService hands it
 * straight to the control as the request-token result. CompleteOAuthFlow watches each navigated
 * URI for the redirect page, takes the code from its query and swaps it for an access token with a
 * WebClient request. That response and every later Graph read come back through
 * OnClientOpenReadComplete, which switches on the Request tag passed as user state and raises the
 * matching base-class event. Photo upload uses HttpWebRequest in two async steps that share a
 * RequestObject: one writes the body and one reads the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Runtime.Serialization.Json;

namespace SocialNetwork.Services
{
    internal class FacebookService : SNService
    {
        /// <summary>
        /// Carries everything the upload callbacks need from HttpUploadPhoto across the two async
        /// steps.
        /// </summary>
        private class RequestObject
        {
            internal HttpWebRequest Request;
            internal byte[] Data;
            internal string Name;
            internal string Boundary;
            internal string ContentType;
            internal IDictionary<string, string> Parameters;
        }
        // Client and App Info
        private static readonly string OAuthAuthorizeUri = "https://www.facebook.com/dialog/oauth/?";
        /// <summary>
        /// The trailing "?" is replaced once BuildApiUri sets a path and a query.
        /// </summary>
        private static readonly string ApiServiceUri = "https://graph.facebook.com/?";
        /// <summary>
        /// The flow counts as finished once the browser heads to this page, because it is sent as
        /// redirect_uri in both the authorize and the token requests.
        /// </summary>
        private static readonly string RedirectUri = "http://www.facebook.com/connect/login_success.html";
        private static readonly string OAuthAccessTokenUri = "https://graph.facebook.com/oauth/access_token?";

        /// <summary>
        /// Comma-separated permission scopes requested at login; BuildOAuthUri URL-encodes them as
        /// a single scope value.
        /// </summary>
        private const string ExtendedPermissions = "user_about_me,publish_stream,offline_access,user_photos,friends_photos";

        /// <summary>
        /// Graph paths relative to the signed-in user; BuildApiUri appends them to the API root.
        /// </summary>
        private string user = "me";
        private string photos = "me/photos";
        private string albums = "me/albums";
        private string access_token = "access_token";

        /// <summary>
        /// The login URL is built here once, so LoginUrl is ready before StartAuthService is
        /// called.
        /// </summary>
        internal FacebookService(string FacebookAppId, string FacebookAppSecrete)
        {
            clientId = FacebookAppId;
            clientSecret = FacebookAppSecrete;
            this.Type = Service.Facebook;
            loginUrl = BuildOAuthUri(ExtendedPermissions);
        }

        /// <summary>
        /// Facebook has no separate request-token step, so the prebuilt login URL is reported at
        /// once and the control opens it in the browser.
        /// </summary>
        public override void StartAuthService()
        {
            //  Build OAuth URI first time for the client
            RaiseRequestTokenCompletedEvent(new RequestTokenEnventArgs(LoginUrl));

        }


        /// <summary>
        /// Called for every URI the browser is about to open; only the redirect page and the home
        /// page cause any action.
        /// </summary>
        internal override void CompleteOAuthFlow(Uri uri)
        {
            if (uri != null
                && uri.AbsoluteUri.StartsWith(RedirectUri))
            {

                // A denied login arrives at the redirect page with an error_reason query and ends
                // sign-in as a failure with a localized message.
                if (uri.AbsoluteUri.Contains("error_reason=user_denied")) // Notify the user
                {
                    RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(false, Localization.Strings.facebook_login_failed));
                    return;
                }

                // Splitting on '=', '&' and '?' flattens the query into alternating keys and
                // values, so "?code=abc&x=1" becomes ["code","abc","x","1"].
                string[] pairs = uri.Query.Split(new[] { '=', '&', '?' }, StringSplitOptions.RemoveEmptyEntries);

                // Look for the code
                string code = Lookup("code", pairs);

                // A redirect without a code does nothing, and sign-in stays open.
                if (!String.IsNullOrEmpty(code))
                {
                    Uri accessTokenUri = BuildOAuthAccessTokenUri(code);
                    WebClient wc = new WebClient();
                    wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnClientOpenReadComplete);
                    wc.OpenReadAsync(accessTokenUri, new Request() { Type = RequestType.AccessToken });
                }
            }
            else if (uri != null && uri.AbsoluteUri.Contains("home.php"))
            {
                // Landing on home.php means the browser left the OAuth dialog without redirecting,
                // so sign-in is reported as failed.
                RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(false, Localization.Strings.facebook_login_failed));
            }

        }

        /// <summary>
        /// Facebook gets its token from the redirect code, so a typed-in token passed here has no
        /// effect.
        /// </summary>
        public override void GetAcessToken(object sender, AcessTokenEventArgs e)
        {
        }

        /// <summary>
        /// Each Graph read uses a fresh WebClient, and the Request tag tells the shared completion
        /// handler how to parse the reply.
        /// </summary>
        public override void GetUserData()
        {
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnClientOpenReadComplete);
            wc.OpenReadAsync(BuildApiUri(user), new Request() { Type = RequestType.User });
        }

        public override void GetAlbums()
        {
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnClientOpenReadComplete);
            wc.OpenReadAsync(BuildApiUri(albums), new Request() { Type = RequestType.Album });
        }

        /// <summary>
        /// The album id is also kept as the Tag, so the completion event can say which album the
        /// photos belong to.
        /// </summary>
        public override void GetPhotos(string albumId)
        {
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnClientOpenReadComplete);
            wc.OpenReadAsync(BuildApiUri(string.Format("{0}/{1}", albumId, "photos")), new Request() { Type = RequestType.Photo, Tag = albumId });
        }

        public override void PostPhoto(PhotoItem photo)
        {
            // With no album id the photo goes to "me/photos"; with id 42 it goes to "42/photos".
            string albumRootUrl = string.IsNullOrEmpty(photo.AlbumId) ? photos : string.Format("{0}/photos", photo.AlbumId);
            Uri uri = BuildApiUri(albumRootUrl);
            var args = new Dictionary<string, string>();

            args["message"] = photo.Message;
            // The MIME type is "image/" plus the format name, for example "image/Jpeg" for a
            // format named Jpeg.
            HttpUploadPhoto(uri, photo.Content as byte[], photo.Name, "image/" + photo.ImageFormat.ToString(), args);
        }

        /// <summary>
        /// Every value is URL-encoded and the pairs are joined with '&amp;' to form the authorize
        /// query; response_type=code asks for a code, which CompleteOAuthFlow later exchanges.
        /// </summary>
        private Uri BuildOAuthUri(string scopes)
        {
            List<string> args = new List<string>();

            // Client Id
            args.Add("client_id=" + HttpUtility.UrlEncode(clientId));
            // Permission scopes
            args.Add("scope=" + HttpUtility.UrlEncode(scopes));
            // Response type
            args.Add("response_type=" + HttpUtility.UrlEncode("code"));
            // Display type
            args.Add("display=" + HttpUtility.UrlEncode("touch"));
            // Redirect uri
            args.Add("redirect_uri=" + HttpUtility.UrlEncode(RedirectUri));

            var uri = new UriBuilder(OAuthAuthorizeUri) { Query = String.Join("&", args.ToArray()) };

            return uri.Uri;
        }

        /// <summary>
        /// The token request sends the same redirect_uri as the authorize request, along with the
        /// app secret and the code.
        /// </summary>
        private Uri BuildOAuthAccessTokenUri(string code)
        {
            List<string> args = new List<string>();

            // Client Id
            args.Add("client_id=" + HttpUtility.UrlEncode(clientId));
            // Client Secret
            args.Add("client_secret=" + HttpUtility.UrlEncode(clientSecret));
            // OAuth Code
            args.Add("code=" + HttpUtility.UrlEncode(code));
            // Redirect uri
            args.Add("redirect_uri=" + HttpUtility.UrlEncode(RedirectUri));

            var uri = new UriBuilder(OAuthAccessTokenUri) { Query = String.Join("&", args.ToArray()) };

            return uri.Uri;
        }

        /// <summary>
        /// Returns the item after the first case-insensitive match of key, or an empty string when
        /// the key is missing or is the last item.
        /// </summary>
        private string Lookup(string key, string[] pairs)
        {
            string value = string.Empty;

            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    // A key at the end of the array has no value, and the result stays empty.
                    if (i < (pairs.Length - 1))
                        value = pairs[i + 1];

                    break;
                }
            }

            return value;
        }


        /// <summary>
        /// Appends the path to the root path "/" and replaces the query with the access token, so
        /// "me/albums" gives "/me/albums?access_token=…".
        /// </summary>
        private Uri BuildApiUri(string path)
        {
            var uri = new UriBuilder(ApiServiceUri);

            // Append to existing path
            uri.Path += path;
            // accessToken is empty until the token exchange succeeds, so calls made earlier send
            // an empty token.
            uri.Query = string.Format("{0}={1}", access_token, HttpUtility.UrlEncode(accessToken));


            return uri.Uri;
        }




        /// <summary>
        /// Shared completion handler for all WebClient reads; the Request passed as user state
        /// decides how the stream is parsed and which event is raised.
        /// </summary>
        void OnClientOpenReadComplete(object sender, OpenReadCompletedEventArgs e)
        {

            var request = e.UserState as Request;
            switch (request.Type)
            {
                case RequestType.AccessToken:
                    if (e.Error != null)
                    {
                        GetAccessTokenComplete(false, e.Error.Message);
                        return;
                    }

                    // The token reply is read as one form-encoded line, such as
                    // "access_token=XYZ&expires=5183", and Lookup takes "XYZ" from it.
                    using (var sr = new StreamReader(e.Result))
                    {
                        var result = sr.ReadLine();
                        var pairs = result.Split(new[] { '=', '&', '?' }, StringSplitOptions.RemoveEmptyEntries);
                        accessToken = Lookup(access_token, pairs);

                        //  Get the user data
                        GetUserData();

                        // User data is requested before success is reported, so the user-info
                        // request is already under way when AuthenticationCompleted fires.
                        GetAccessTokenComplete(true, null);
                    }
                    break;
                case RequestType.User:
                    if (e.Error != null)
                    {
                        GetUserDataComplete(null, false, e.Error.Message);
                        return;
                    }

                    // The user, album and photo replies are parsed as JSON into their data
                    // contracts, and each stream is closed once read.
                    var serializer = new DataContractJsonSerializer(typeof(UserInfo));


                    UserInfo info = serializer.ReadObject(e.Result) as UserInfo;
                    e.Result.Close();
                    GetUserDataComplete(info, true, null);
                    break;
                case RequestType.Album:
                    if (e.Error != null)
                    {
                        GetAlbumDataComplete(null, false, e.Error.Message);
                        return;
                    }

                    var albumsSerializer = new DataContractJsonSerializer(typeof(Albums));

                    Albums albums = albumsSerializer.ReadObject(e.Result) as Albums;
                    e.Result.Close();
                    GetAlbumDataComplete(albums, true, null);
                    break;
                case RequestType.Photo:
                    if (e.Error != null)
                    {
                        GetPhotoDataComplete(request.Tag as string, null, false, e.Error.Message);
                        return;
                    }

                    var photosSerializer = new DataContractJsonSerializer(typeof(Photos));

                    Photos photos = photosSerializer.ReadObject(e.Result) as Photos;
                    e.Result.Close();
                    GetPhotoDataComplete(request.Tag as string, photos, true, null);
                    break;
                default:
                    break;
            }
        }

        private void GetAccessTokenComplete(bool isCompleted, string message)
        {
            RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(isCompleted, message));
        }

        private void GetUserDataComplete(UserInfo info, bool isCompleted, string message)
        {
            RaiseUserInfoCompletedEvent(new UserInfoEventArgs(info, isCompleted, message));
        }

        private void GetAlbumDataComplete(Albums albumList, bool isCompleted, string message)
        {
            RaiseAlbumCompletedEvent(new AlbumEventArgs(albumList, isCompleted, message));
        }

        private void GetPhotoDataComplete(string album, Photos photoList, bool isCompleted, string message)
        {
            // Each photo's Source becomes an absolute Uri; a null list is passed on as null rather
            // than as an empty sequence.
            RaiseGetPhotoCompletedEvent(new GetPhotoEventArgs(album, photoList == null ? null : photoList.data.Select(p => new Uri(p.Source, UriKind.Absolute)), isCompleted, message));
        }

        /// <summary>
        /// First async step of the upload: writes the whole multipart body and then asks for the
        /// response.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            RequestObject state = (RequestObject)asynchronousResult.AsyncState;
            HttpWebRequest req = state.Request;
            try
            {
                using (Stream requestStream = req.EndGetRequestStream(asynchronousResult))
                {
                    // Each boundary line starts with CRLF, which ends the part before it; the
                    // first part therefore begins after a blank line.
                    byte[] boundarybytes = ConvertStringToASCIIBytes("\r\n--" + state.Boundary + "\r\n");
                    //Write the values
                    string formitemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                    // Every extra parameter becomes its own form-data part, written as text in
                    // UTF-8.
                    foreach (string key in state.Parameters.Keys)
                    {
                        requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                        string formitem = string.Format(formitemTemplate, key, state.Parameters[key]);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        requestStream.Write(formitembytes, 0, formitembytes.Length);
                    }

                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                    string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

                    // The file part uses the given name as its field name and the fixed file name
                    // "share".
                    string header = string.Format(headerTemplate, state.Name, "share", state.ContentType);

                    byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);

                    requestStream.Write(headerbytes, 0, headerbytes.Length);

                    //Write the file itself.
                    requestStream.Write(state.Data, 0, state.Data.Length);

                    // The closing boundary has two trailing dashes, which ends the multipart body.
                    byte[] boundarybytesclose = ConvertStringToASCIIBytes("\r\n--" + state.Boundary + "--\r\n");
                    requestStream.Write(boundarybytesclose, 0, boundarybytesclose.Length);
                    requestStream.Close();

                    // The same state goes on to the response step, which needs the name and data
                    // to build the result.
                    req.BeginGetResponse(GetResponseCallback, state);
                }
            }
            catch (Exception ex)
            {
                // A failed connection or write raises a failed PostPhotoCompleted carrying the
                // exception text, as a failed response does.
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(null, false, ex.Message));
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            RequestObject state = (RequestObject)asynchronousResult.AsyncState;
            HttpWebRequest req = state.Request;
            try
            {
                using (HttpWebResponse res = (HttpWebResponse)req.EndGetResponse(asynchronousResult))
                {
                    using (Stream stream = res.GetResponseStream())
                    {
                        var reader = new StreamReader(stream);
                        string result = reader.ReadToEnd();
                        // On success the raw response text is passed as the message, with a
                        // PhotoItem rebuilt from the uploaded name and bytes.
                        RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(new PhotoItem() { Name = state.Name, Content = state.Data }, true, result));
                    }
                }
            }
            catch (Exception ex)
            {
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(null, false, ex.Message));
                return;
            }
        }

        /// <summary>
        /// Starts the upload; the request body is written later, in GetRequestStreamCallback.
        /// </summary>
        private void HttpUploadPhoto(Uri uri, byte[] data, string name, string contentType, IDictionary<string, string> parameters)
        {
            // The current tick count in hex, after a run of dashes, serves as the boundary, and it
            // is also sent in the Content-Type header.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(uri);
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Method = "POST";

            RequestObject state = new RequestObject()
            {
                Request = req,
                Data = data,
                Name = name,
                Boundary = boundary,
                ContentType = contentType,
                Parameters = parameters
            };

            req.BeginGetRequestStream(GetRequestStreamCallback, state);
        }

        /// <summary>
        /// Converts one char to one byte, so the result is as long as the string; any char above
        /// 127 becomes '?'.
        /// </summary>
        private static byte[] ConvertStringToASCIIBytes(string s)
        {
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                char cur = s[i];
                if (cur <= 127)
                {
                    b[i] = (byte)cur;
                }
                else
                {
                    b[i] = (byte)'?';
                }
            }
            return b;
        }
    }
}
