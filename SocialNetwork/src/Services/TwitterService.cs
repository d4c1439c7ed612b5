/*
 * Signs in to Twitter through the OAuth 1.0a PIN flow, then reads the user's profile and posts
 * photos. StartAuthService gets a request token and raises the events that show the authorize page
 * and the PIN panel. GetAcessToken trades the request token and the PIN for the access token,
 * starts GetUserData and reports success. token and tokenSecret hold the request pair and then the
 * access pair, and CreateClient signs every call with them through Sign, so StartAuthService must
 * run before GetAcessToken. Results reach callers only through the base class's Raise methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace SocialNetwork.Services
{
    /// <summary>
    /// Twitter over OAuth 1.0a with PIN sign-in: a request token, the authorize page shown in the
    /// control's browser, the PIN the user types (GetAcessToken) exchanged for the access token.
    /// Every call is signed with HMAC-SHA1. Albums are not supported, as with Weibo.
    /// </summary>
    public class TwitterService : SNService
    {
        /// <summary>
        /// Reads only name and screen_name from the profile JSON; the serializer skips every other
        /// field.
        /// </summary>
        [DataContract]
        private class TwitterUser
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "screen_name")]
            public string ScreenName { get; set; }
        }

        /// <summary>
        /// Endpoints for the three token steps and the two API calls; none has a query string,
        /// matching Sign, which signs the URL as given.
        /// </summary>
        private static readonly string RequestTokenUri = "https://api.twitter.com/oauth/request_token";
        private static readonly string AuthorizeUri = "https://api.twitter.com/oauth/authorize";
        private static readonly string AccessTokenUri = "https://api.twitter.com/oauth/access_token";
        private static readonly string UserUri = "https://api.twitter.com/1.1/account/verify_credentials.json";
        private static readonly string UpdateWithMediaUri = "https://api.twitter.com/1.1/statuses/update_with_media.json";

        /// <summary>
        /// The request token and then the access token, with its secret, signing each call.
        /// </summary>
        private string token;
        /// <summary>
        /// Empty until a token arrives, so the first signing key is the escaped consumer secret
        /// followed by a bare "&amp;".
        /// </summary>
        private string tokenSecret = string.Empty;

        /// <summary>
        /// The callback is not sent: the control's Twitter panel takes the PIN ("oob").
        /// </summary>
        internal TwitterService(string TwitterAppKey, string TwitterAppSecret, string TwitterAppCallBack)
        {
            // clientId and clientSecret are base-class fields; CreateClient sends the first as
            // oauth_consumer_key and Sign keys the signature with the second.
            this.clientId = TwitterAppKey;
            this.clientSecret = TwitterAppSecret;
            this.Type = Service.Twitter;
        }

        public override void StartAuthService()
        {
            // Clears any earlier pair, so the request-token call carries no oauth_token and is
            // signed with the consumer secret alone.
            this.token = null;
            this.tokenSecret = string.Empty;
            // "oob" as the callback asks for the PIN flow instead of a redirect.
            WebClient client = this.CreateClient("POST", RequestTokenUri, "oauth_callback", "oob");
            client.UploadStringCompleted += (sender, e) =>
            {
                // Any transport or HTTP error ends the sign-in with the localized failure text.
                if (e.Error != null)
                {
                    RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(false, Localization.Strings.twitter_login_failed));
                    return;
                }
                // The reply is form-encoded, for example oauth_token=a&oauth_token_secret=b; these
                // two fields become the request pair that signs GetAcessToken.
                var fields = ParseFields(e.Result);
                this.token = fields["oauth_token"];
                this.tokenSecret = fields["oauth_token_secret"];
                // The request token is escaped into the authorize address, which the control's
                // browser then shows.
                loginUrl = new Uri(AuthorizeUri + "?oauth_token=" + Uri.EscapeDataString(this.token));
                RaiseRequestTokenCompletedEvent(new RequestTokenEnventArgs(LoginUrl));
                // The authorize page shows the PIN; the control's panel takes it.
                RaiseMiniTokenCompletedEvent(EventArgs.Empty);
            };
            // All parameters travel in the Authorization header, so the POST body is empty.
            client.UploadStringAsync(new Uri(RequestTokenUri), string.Empty);
        }

        /// <summary>
        /// Does nothing: in the PIN flow the sign-in finishes in GetAcessToken, so a URI passed
        /// here is ignored.
        /// </summary>
        internal override void CompleteOAuthFlow(Uri uri)
        {
        }

        /// <summary>
        /// Exchanges the request token and the PIN (e.ExchangeToken) for the access token.
        /// </summary>
        public override void GetAcessToken(object sender, AcessTokenEventArgs e)
        {
            // this.token still holds the request token here, so the call carries it and the PIN as
            // oauth_verifier, with a signature keyed by the request token secret.
            WebClient client = this.CreateClient("POST", AccessTokenUri, "oauth_verifier", e.ExchangeToken);
            client.UploadStringCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(false, Localization.Strings.twitter_login_failed));
                    return;
                }
                // The access pair replaces the request pair; every later call is signed with it.
                var fields = ParseFields(args.Result);
                this.token = fields["oauth_token"];
                this.tokenSecret = fields["oauth_token_secret"];
                accessToken = this.token;
                // The profile request starts before success is raised; its answer comes later
                // through the user info event, not with AuthenticationCompleted.
                GetUserData();
                RaiseAuthenticationCompletedEvent(new AuthenticationEventArgs(true, string.Empty));
            };
            client.UploadStringAsync(new Uri(AccessTokenUri), string.Empty);
        }

        public override void GetUserData()
        {
            // Signed with the access pair; the call has no query or body parameters to add to the
            // signature.
            WebClient client = this.CreateClient("GET", UserUri);
            client.OpenReadCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    RaiseUserInfoCompletedEvent(new UserInfoEventArgs(null, false, e.Error.Message));
                    return;
                }
                // The JSON stream is read straight into TwitterUser.
                var user = new DataContractJsonSerializer(typeof(TwitterUser)).ReadObject(e.Result) as TwitterUser;
                // Link is the profile address formed from screen_name; the base field userInfo
                // keeps the result.
                userInfo = new UserInfo { Name = user.Name, Link = "https://twitter.com/" + user.ScreenName };
                RaiseUserInfoCompletedEvent(new UserInfoEventArgs(userInfo, true, null));
            };
            client.OpenReadAsync(new Uri(UserUri));
        }

        /// <summary>
        /// Tweets the photo with its message as a multipart status update with media.
        /// </summary>
        public override void PostPhoto(PhotoItem photo)
        {
            try
            {
                // Boundary built from the tick count in hex; it must not occur inside the parts it
                // separates.
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                var body = new MemoryStream();
                // The status part, then the header of the media[] part; the content type comes
                // from the enum name lowercased, so ImageFormat.Jpeg gives image/jpeg. UTF-8 lets
                // the message hold any text.
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"status\"\r\n\r\n" + photo.Message + "\r\n--" + boundary
                    + "\r\nContent-Disposition: form-data; name=\"media[]\"; filename=\"" + photo.Name + "\"\r\nContent-Type: image/" + photo.ImageFormat.ToString().ToLowerInvariant() + "\r\n\r\n");
                // Content must be a byte[]; anything else fails the cast, and the catch below
                // reports a failed post.
                byte[] data = (byte[])photo.Content;
                // The closing boundary, with the trailing "--" that ends the multipart body.
                byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                body.Write(head, 0, head.Length);
                body.Write(data, 0, data.Length);
                body.Write(tail, 0, tail.Length);

                // Only the oauth_ fields are signed: a multipart body is not part of the OAuth
                // 1.0a signature base.
                WebClient client = this.CreateClient("POST", UpdateWithMediaUri);
                // The header must name the same boundary the body uses, or the server cannot split
                // the parts.
                client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                client.UploadDataCompleted += (sender, e) =>
                {
                    // On success the message is the server's reply text; on failure it is the
                    // error's message.
                    RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo, e.Error == null, e.Error == null ? Encoding.UTF8.GetString(e.Result) : e.Error.Message));
                };
                client.UploadDataAsync(new Uri(UpdateWithMediaUri), "POST", body.ToArray());
            }
            catch (Exception e)
            {
                // Errors thrown before the upload starts, such as the cast above, come back
                // through the same event as a failed post.
                RaisePostPhotoCompletedEvent(new PostPhotoEventArgs(photo, false, e.Message));
            }
        }

        /// <summary>
        /// Raises no event, so a caller waiting for album or photo answers hears nothing.
        /// </summary>
        public override void GetAlbums()
        { }

        public override void GetPhotos(string albumId)
        { }

        /// <summary>
        /// A WebClient whose Authorization header carries the signed OAuth parameters for the
        /// call; extra gives further oauth_ name/value pairs (callback, verifier).
        /// </summary>
        private WebClient CreateClient(string method, string url, params string[] extra)
        {
            // Ordinal sorting keeps the header fields in the byte order of their names.
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "oauth_consumer_key", this.clientId },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                { "oauth_version", "1.0" }
            };
            // oauth_token is sent only once a token exists, so the request-token call goes without
            // it.
            if (!string.IsNullOrEmpty(this.token))
            {
                oauth["oauth_token"] = this.token;
            }
            // extra is read as name/value pairs, and an odd last item is ignored. Example:
            // ("oauth_verifier", "1234") adds one field.
            for (int i = 0; i + 1 < extra.Length; i += 2)
            {
                oauth[extra[i]] = extra[i + 1];
            }
            // The signature covers every field set so far and is added last, so it is never part
            // of its own input.
            oauth["oauth_signature"] = Sign(method, url, oauth, this.clientSecret, this.tokenSecret);
            var client = new WebClient();
            // Each name and value is percent-encoded and quoted, and the pairs are joined by a
            // comma and a space after the OAuth prefix.
            client.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ", oauth.Select(p => Uri.EscapeDataString(p.Key) + "=\"" + Uri.EscapeDataString(p.Value) + "\""));
            return client;
        }

        /// <summary>
        /// The OAuth 1.0a HMAC-SHA1 signature: the method, the URL (no query) and the parameters
        /// percent-encoded (RFC 3986), sorted and joined, keyed with the two secrets.
        /// </summary>
        internal static string Sign(string method, string url, IDictionary<string, string> parameters, string consumerSecret, string tokenSecret)
        {
            // Names and values are escaped first and sorted after, by name and then by value, in
            // ordinal order. Example: {oauth_b: 2, oauth_a: x y} gives oauth_a=x%20y&oauth_b=2.
            string normalized = string.Join("&", parameters
                .Select(p => new KeyValuePair<string, string>(Uri.EscapeDataString(p.Key), Uri.EscapeDataString(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            // The joined string is escaped once more, so the example becomes
            // oauth_a%3Dx%2520y%26oauth_b%3D2, placed after the method and the escaped URL.
            string text = method + "&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(normalized);
            // The key is both secrets escaped and joined by "&"; a null secret counts as empty,
            // giving for example cs& before a token exists.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(consumerSecret ?? string.Empty) + "&" + Uri.EscapeDataString(tokenSecret ?? string.Empty))))
            {
                // A 20-byte HMAC-SHA1 digest, 28 characters in Base64.
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(text)));
            }
        }

        /// <summary>
        /// Splits a form-encoded reply into unescaped names and values; pieces without exactly one
        /// "=" are dropped, and a repeated name makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> ParseFields(string text)
        {
            return text.Split('&').Select(f => f.Split('=')).Where(f => f.Length == 2)
                .ToDictionary(f => Uri.UnescapeDataString(f[0]), f => Uri.UnescapeDataString(f[1]));
        }
    }
}
