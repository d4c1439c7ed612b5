/*
 * Implements Weibo OAuth 2 login and photo upload for the service base class. StartAuthService
 * reuses a token saved in isolated storage while its stored expiry lies ahead; otherwise it raises
 * RequestTokenCompleted with the authorize address. Once the login page redirects back,
 * CompleteOAuthFlow posts the code for a token, which GetAccessToken parses, saves and reports
 * through AuthenticationCompleted. PostPhoto sends status, token and picture bytes as one
 * multipart POST through a chain of async callbacks that pass state objects along, reporting
 * through PostPhotoCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using SocialNetwork;

namespace SocialNetwork.Services
{
    /// <summary>
    /// For using the Weibo Service, you need to register a Weibo application
    /// to get its app key and app secret.
    /// Of course, you need to set your own CallBack Uri.
    /// </summary>
    public class WeiboService : SNService
    {
        private string callbackUrl = string.Empty;
        private string appKey = string.Empty;
        private string appSecret = string.Empty;
        /// <summary>
        /// Separates the multipart parts; the same text appears in the Content-Type header and in
        /// every delimiter of the body.
        /// </summary>
        private const string boundary = "boundary010xxx";
        private string weiboUrlBase = "https://api.weibo.com/oauth2/";
        private string weiboUploadUrl = "https://api.weibo.com/2/statuses/upload.json";
        private string weiboAuthorize = "authorize";
        private string weiboAccesstoken = "access_token";
        private string weiboAuthUrl
        {
            get { return weiboUrlBase + weiboAuthorize + "?client_id=" + appKey + "&response_type=code&redirect_uri=" + callbackUrl; }
        }
        private string weiboCode
        {
            get { return _weiboCode; }
            // Takes the whole redirect address, splits it at every & and ?, and keeps the text
            // after the first = of the last piece starting with code. For .../cb?code=XYZ&state=1
            // the code is XYZ; with no such piece it stays empty.
            set
            {
                _weiboCode = string.Empty;
                foreach (var a in value.Split('&', '?'))
                {
                    if (a.StartsWith("code"))
                    {
                        _weiboCode = a.Split('=')[1];
                    }
                }

            }
        }
        /// <summary>
        /// CompleteOAuthFlow splits this at the ? so the query, secret and code included, is sent
        /// as a form body instead of in the address.
        /// </summary>
        private string AccessTokenUrl { get { return weiboUrlBase + weiboAccesstoken + "?client_id=" + appKey + "&client_secret=" + appSecret + "&grant_type=authorization_code&redirect_uri=" + callbackUrl + "&code=" + weiboCode; } }

        private string _accesstoken;
        private string AccessToken
        {
            get { return _accesstoken; }
            // Setting takes the raw JSON token reply and keeps only the access_token value with
            // its quotes trimmed.
            set { _accesstoken = JsonParser(value, "\"access_token\"").Trim('"'); }
        }
        private string _weiboCode;
        private long _accesstokenTime;
        private string AccessTokenTime
        {
            get { return _accesstokenTime.ToString(); }
            // Setting takes the same reply, adds expires_in seconds to the present time and stores
            // file-time ticks; StartAuthService compares DateTime.Now converted the same way.
            set { _accesstokenTime = DateTime.Now.AddSeconds(long.Parse(JsonParser(value, "\"expires_in\"").Trim('"'))).ToFileTimeUtc(); }
        }
        /// <summary>
        /// Splits at braces and commas, then each piece at colons, and returns the second part of
        /// the first piece whose first part equals prop, quotes included. For
        /// {"access_token":"abc","expires_in":3600}, prop "expires_in" yields 3600; string values
        /// come back quoted, and no match yields an empty string.
        /// </summary>
        private string JsonParser(string text, string prop)
        {
            var lstStr = text.Split(new char[]{'{','}',','});
            foreach (var a in lstStr)
            {
                var res = a.Split(new char[] { ':' });
                if (res.Length > 1)
                {
                    if (res[0] == prop)
                        return res[1];
                }
            }
            return "";
        }
        internal WeiboService(string SinaWeiboAppKey,string SinaWeiboAppSecret,string SinaWeiboAppCallBack)
        {
            this.appKey = SinaWeiboAppKey;
            this.appSecret = SinaWeiboAppSecret;
            this.callbackUrl = SinaWeiboAppCallBack;
        }

        /// <summary>
        /// Nothing is sent here; the authorize address is handed to RequestTokenCompleted
        /// listeners.
        /// </summary>
        private void GetRequestToken()
        {
                loginUrl = new Uri(weiboAuthUrl);
                RaiseRequestTokenCompletedEvent(new RequestTokenEnventArgs(LoginUrl));
        }
        private void GetAccessToken(object sender,UploadStringCompletedEventArgs e)
        {
            // A failed token request reports failed authentication and leaves the stored token
            // unchanged.
            if (e.Error != null)
            {
                RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(false, Localization.Strings.weibo_login_failed));
                return;
            }
            AccessToken = e.Result;
            AccessTokenTime = e.Result;
            // The indexer is tried first and Add is the fallback if it throws; both keys are
            // written so StartAuthService finds them next time.
            try
            {
                IsolatedStorageSettings.ApplicationSettings["weiboAccessToken"] = this.AccessToken;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            catch
            {
                IsolatedStorageSettings.ApplicationSettings.Add("weiboAccessToken", this.AccessToken);
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            try
            {
                IsolatedStorageSettings.ApplicationSettings["weiboAccessTokenTime"] = this.AccessTokenTime;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            catch
            {
                IsolatedStorageSettings.ApplicationSettings.Add("weiboAccessTokenTime", this.AccessTokenTime);
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(true, string.Empty));
        }
        public override void StartAuthService()
        {
            try
            {
                var atk = IsolatedStorageSettings.ApplicationSettings["weiboAccessToken"].ToString();
                var atktimer = IsolatedStorageSettings.ApplicationSettings["weiboAccessTokenTime"].ToString();
                if (atk != "")
                {
                    // Both sides are file-time ticks, so the saved token is reused only while its
                    // expiry lies ahead.
                    if (DateTime.Now.ToFileTimeUtc() < long.Parse(atktimer))
                    {
                        // Sets the field directly because the AccessToken setter expects a JSON
                        // reply, not a bare token.
                        _accesstoken = atk;
                        RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(true, string.Empty));
                    }
                    else
                    {
                        //weibo token never to update.
                        GetRequestToken();
                    }
                }
                else
                {
                    GetRequestToken();
                }
            }
            catch (KeyNotFoundException)
            {
                // When a key is absent, both are seeded with an empty token and expiry "0" so
                // later reads find them, then login starts.
                IsolatedStorageSettings.ApplicationSettings.Add("weiboAccessToken", "");
                IsolatedStorageSettings.ApplicationSettings.Save();
                IsolatedStorageSettings.ApplicationSettings.Add("weiboAccessTokenTime", "0");
                IsolatedStorageSettings.ApplicationSettings.Save();
                GetRequestToken();
            }
        }

        internal override void CompleteOAuthFlow(System.Uri uri)
        {
            var url = uri.AbsoluteUri;
            // Handles any address without authorize in it, or any carrying code=.
            if (!url.Contains("authorize")||url.Contains("code="))
            {
                // The setter extracts the code, and AccessTokenUrl reads it, so this must come
                // before the body is built.
                weiboCode = url;
                WebClient client = new WebClient();
                client.UploadStringCompleted += new UploadStringCompletedEventHandler(GetAccessToken);
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var body = AccessTokenUrl.Substring(AccessTokenUrl.IndexOf('?') + 1);
                var tokenUrl = AccessTokenUrl.Substring(0, AccessTokenUrl.IndexOf('?'));
                client.UploadStringAsync(new Uri(tokenUrl), body);
            }
        }
        public override void PostPhoto(PhotoItem photo)
        {
            try
            {
                // Order matters: GetRequestStream reads the status from index 0 and the picture
                // bytes from index 1; content that is not a byte array becomes null.
                var kv = new KeyValuePair<string, object>[]{
                    new KeyValuePair<string, object>("status", photo.Message),
                    new KeyValuePair<string, object>("pic", photo.Content as byte[])
                };
                PostBinary(weiboUploadUrl, kv);
            }
            catch (Exception e)
            {
                // An exception while starting the upload is reported as a failed post carrying the
                // original photo.
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo,false, null));
            }
        }
        /// <summary>
        /// Carries the request, response stream, buffer and collected text between the response
        /// callbacks; PostStruct carries the request and fields into GetRequestStream.
        /// </summary>
        private class State
        {
            public HttpWebRequest hwr;
            public Stream read;
            public StringBuilder data;
            public byte[] buffer;
        }
        private class PostStruct
        {
            public HttpWebRequest req;
            public KeyValuePair<string, object>[] data;
        }
        public void PostBinary(string url, KeyValuePair<string, object>[] param)
        {
            var req = WebRequest.CreateHttp(new Uri(url));
            PostStruct pdata = new PostStruct() { req = req, data = param };
            req.Method = "POST";
            req.BeginGetRequestStream(new AsyncCallback(GetRequestStream), pdata);
        }
        private void GetRequestStream(IAsyncResult i)
        {
            var pdata = i.AsyncState as PostStruct;
            var req = pdata.req;
            req.ContentType = "multipart/form-data; boundary=" + WeiboService.boundary;
            var data = pdata.data;
            var bin = data[1].Value as byte[];//pic;
            // The body opens with a Content-Type line and the first delimiter, then the status and
            // access_token fields each closed by a delimiter, then the file part header naming the
            // picture 1.jpg.
            var fieldFormat = "content-disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n--" + WeiboService.boundary + "\r\n";
            var fileFormat = "content-disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-type: image/jpeg\r\n\r\n";
            StringBuilder sb = new StringBuilder("Content-Type: multipart/form-data, boundary=" + WeiboService.boundary + "\r\n\r\n--" + WeiboService.boundary + "\r\n");
            var status = data[0];
            var field = string.Format(fieldFormat, status.Key, status.Value);
            sb.Append(field);
            field = string.Format(fieldFormat, "access_token", AccessToken);
            sb.Append(field);
            var name = string.Format(fileFormat, data[1].Key, "1.jpg");
            sb.Append(name);
            byte[] sendBefore = Encoding.UTF8.GetBytes(sb.ToString());
            byte[] bdys = Encoding.UTF8.GetBytes("\r\n--" + WeiboService.boundary + "--" + "\r\n");

            // The length sums encoded byte counts, not character counts, so a non-ASCII status is
            // measured right; the picture bytes go between the header text and the closing
            // delimiter.
            req.Headers[HttpRequestHeader.ContentLength] = (sendBefore.Length + bin.Length + bdys.Length).ToString();
            try
            {
                using (var stream = req.EndGetRequestStream(i))//get stream
                {
                    stream.Write(sendBefore, 0, sendBefore.Length);
                    stream.Write(bin, 0, bin.Length);
                    stream.Write(bdys, 0, bdys.Length);
                    stream.Close();
                }
                State state = new State() { hwr = req, data = new StringBuilder() };
                req.BeginGetResponse(new AsyncCallback(GetReponseStream), state);
            }
            catch (Exception e)
            {
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(null, false, "upload failed，try again later！"));
            }
        }

        private void GetReponseStream(IAsyncResult i)
        {
            try
            {
                var state = i.AsyncState as State;
                var read = state.hwr.EndGetResponse(i).GetResponseStream();
                // Success is reported as soon as a response arrives, before its body is read, and
                // carries no photo.
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(null, true, null));
                state.buffer = new byte[1024];
                state.read = read;
                read.BeginRead(state.buffer, 0, 1024, new AsyncCallback(AsyncRead), state);
            }
            catch (WebException e)
            {
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(null ,false, "upload failed，try again later！"));
            }
            catch (Exception e)
            {
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(null,false, "upload failed，try again later！"));
            }
        }

        private void AsyncRead(IAsyncResult i)
        {
            var state = i.AsyncState as State;
            try
            {
                var s = state.read.EndRead(i);
                // Each chunk of up to 1024 bytes is decoded and appended and the next read
                // started; a read of 0 bytes, or an exception, closes the stream.
                if (s > 0)
                {
                    state.data.Append(System.Text.Encoding.UTF8.GetString(state.buffer, 0, s));
                    state.read.BeginRead(state.buffer, 0, 1024, new AsyncCallback(AsyncRead), state);
                }
                else
                {
                    if (state.data.Length > 1)
                    {
                        var t = state.data.ToString();
                        
                    }
                    state.read.Close();
                }
            }
            catch (Exception)
            {
                state.read.Close();
            }
        }
        /// <summary>
        /// These overrides do nothing and raise no events; only login and photo upload work for
        /// Weibo.
        /// </summary>
        public override void GetAcessToken(object sender, AcessTokenEventArgs e)
        { }
        public override void GetUserData()
        { }
        public override void GetAlbums()
        { }
        public override void GetPhotos(string albumId)
        { }
    }

}
