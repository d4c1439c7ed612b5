// Stand-in for the Facebook Graph, Sina Weibo and Twitter web APIs and sign-in pages, answered from a small in-memory store.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SocialServer
{
    /// <summary>
    /// A photo posted to one of the services (Album: the Facebook album's id), its bytes in File.
    /// </summary>
    public class Post
    {
        public string Service { get; set; }
        public string Album { get; set; }
        public string Id { get; set; }
        public string Message { get; set; }
        public string File { get; set; }
    }

    /// <summary>
    /// The three services' calls. Codes are single-use; access tokens are also written to one file
    /// per user (like the phone's isolated storage) so a token the phone keeps outlives the server.
    /// </summary>
    internal static class Apis
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<string, string> Apps = new Dictionary<string, string>();
        internal static readonly List<Post> Posts = new List<Post>();
        private static readonly Dictionary<string, string[]> codes = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, string[]> tokens = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, string[]> requestTokens = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, string> albums = new Dictionary<string, string>();
        private static string store;
        private static long lastId;
        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly object user = new { id = "100000000000001", name = "Stand-in User", first_name = "Stand-in", last_name = "User", link = "https://www.facebook.com/standin.user" };
        private static readonly object twitterUser = new { id_str = "1000000002", name = "Stand-in User", screen_name = "standin_user" };

        private static string TokenFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SocialServer", "tokens.txt"); }
        }

        internal static void Open(string folder)
        {
            store = folder;
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
            if (File.Exists(TokenFile))
            {
                foreach (var line in File.ReadAllLines(TokenFile))
                {
                    var fields = line.Split('\t');
                    tokens[fields[0]] = fields.Skip(1).ToArray();
                }
            }
        }

        internal static HttpResponse Handle(HttpRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            lock (Sync)
            {
                switch (request.Url.Host.ToLowerInvariant())
                {
                    case "www.facebook.com":
                        if (path == "/dialog/oauth" && request.Query["response_type"] == "code")
                        {
                            return Authorize(request, "facebook");
                        }
                        if (path == "/connect/login_success.html")
                        {
                            return Page(200, "Success");
                        }
                        break;
                    case "graph.facebook.com":
                        return Facebook(request, path);
                    case "api.weibo.com":
                        return Weibo(request, path);
                    case "api.twitter.com":
                        return Twitter(request, path);
                }
            }
            return Page(404, "Not found: " + request.Url);
        }

        private static HttpResponse Facebook(HttpRequest request, string path)
        {
            var q = request.Query;
            if (path == "/oauth/access_token")
            {
                if (!Exchange(q, "facebook"))
                {
                    return FacebookError(100, "Invalid verification code format.");
                }
                return new HttpResponse(200, "text/plain", "access_token=" + Issue("facebook", string.Empty, q["client_id"]) + "&expires=5183999");
            }
            string[] token;
            if (!tokens.TryGetValue(q["access_token"] ?? string.Empty, out token) || token[0] != "facebook")
            {
                return FacebookError(190, "Invalid OAuth access token.");
            }
            string[] segments = path.Trim('/').Split('/');
            if (request.Method == "GET" && path == "/me")
            {
                // The profile is fixed here, whatever token is used, while the Graph API answers
                // /me with the profile of the token's own user.
                return Json(user);
            }
            if (request.Method == "GET" && path == "/me/albums")
            {
                return Json(new { data = albums.Select(a => new { id = a.Key, name = a.Value, count = Posts.Count(p => p.Album == a.Key), type = "app" }) });
            }
            if (segments.Length == 2 && segments[1] == "photos")
            {
                string album = albums.ContainsKey(segments[0]) ? segments[0] : null;
                if (segments[0] == "me" && request.Method == "POST")
                {
                    // token[2] is the client id the token was issued to, so the album is named
                    // after that id, where Facebook names an app's album after the app's name.
                    album = albums.FirstOrDefault(a => a.Value == token[2] + " Photos").Key ?? NewId();
                    albums[album] = token[2] + " Photos";
                }
                if (album == null)
                {
                    return FacebookError(100, "Unsupported " + request.Method.ToLowerInvariant() + " request: " + segments[0]);
                }
                if (request.Method == "GET")
                {
                    // Here source is a file URI of the stored copy, where Facebook gives a web
                    // address for the photo.
                    return Json(new { data = Posts.Where(p => p.Album == album).Select(p => new { id = p.Id, name = p.Message, source = new Uri(p.File).AbsoluteUri }) });
                }
                var parts = request.Parts();
                var file = parts.Values.FirstOrDefault(p => p.Item1 != null);
                if (request.Method != "POST" || file == null || file.Item2.Length == 0)
                {
                    return FacebookError(324, "Requires upload file");
                }
                var post = Keep("facebook", album, parts.ContainsKey("message") ? Encoding.UTF8.GetString(parts["message"].Item2) : null, file.Item2);
                return Json(new { id = post.Id, post_id = "100000000000001_" + post.Id });
            }
            return FacebookError(100, "Unknown path components: " + path);
        }

        private static HttpResponse Weibo(HttpRequest request, string path)
        {
            if (path == "/oauth2/authorize" && request.Query["response_type"] == "code")
            {
                return Authorize(request, "weibo");
            }
            if (path == "/oauth2/access_token" && request.Method == "POST")
            {
                var form = request.Form;
                if (form["grant_type"] != "authorization_code" || !Exchange(form, "weibo"))
                {
                    return WeiboError(400, 21325, "invalid_grant", path);
                }
                // Here uid is fixed, and nothing in this stub ends a token after expires_in, while
                // Weibo's tokens stop working once their lifetime runs out.
                return Json(new { access_token = Issue("weibo", string.Empty, form["client_id"]), remind_in = "157679999", expires_in = 157679999, uid = "1000000001" });
            }
            if (path == "/2/statuses/upload.json" && request.Method == "POST")
            {
                var parts = request.Parts();
                string token = parts.ContainsKey("access_token") ? Encoding.UTF8.GetString(parts["access_token"].Item2) : request.Header("Authorization").Replace("OAuth2 ", string.Empty);
                string[] known;
                if (!tokens.TryGetValue(token, out known) || known[0] != "weibo")
                {
                    return WeiboError(403, 21332, "invalid_access_token", path);
                }
                if (!parts.ContainsKey("pic") || !parts.ContainsKey("status") || parts["pic"].Item2.Length == 0)
                {
                    return WeiboError(400, 10016, "miss required parameter (status, pic)", path);
                }
                var post = Keep("weibo", null, Encoding.UTF8.GetString(parts["status"].Item2), parts["pic"].Item2);
                // Here original_pic is a file URI of the stored copy, where Weibo gives a web
                // address for the picture.
                return Json(new { id = long.Parse(post.Id), idstr = post.Id, text = post.Message, original_pic = new Uri(post.File).AbsoluteUri });
            }
            return WeiboError(404, 10014, "Request api not found!", path);
        }

        private static HttpResponse Twitter(HttpRequest request, string path)
        {
            var oauth = new Dictionary<string, string>();
            string header = request.Header("Authorization");
            if (header.StartsWith("OAuth "))
            {
                foreach (var pair in header.Substring(6).Split(','))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                    {
                        oauth[pair.Substring(0, eq).Trim()] = Uri.UnescapeDataString(pair.Substring(eq + 1).Trim().Trim('"'));
                    }
                }
            }
            string[] rt;
            if (path == "/oauth/authorize")
            {
                if (!requestTokens.TryGetValue(request.Query["oauth_token"] ?? string.Empty, out rt))
                {
                    return Page(401, "Invalid request token.");
                }
                rt[2] = RandomNumberGenerator.GetInt32(1000000, 9999999).ToString();
                return Page(200, "You've granted access to " + rt[1] + "! Next, return to " + rt[1] + " and enter this PIN to complete the authorization process: <kbd id=\"oauth_pin\"><code>" + rt[2] + "</code></kbd>");
            }
            if (path == "/oauth/request_token" && request.Method == "POST")
            {
                // Only the out-of-band "oob" callback passes here; Twitter also takes a callback
                // address and sends the verifier to it.
                if (oauth.GetValueOrDefault("oauth_callback") != "oob" || !Signed(request, oauth, string.Empty))
                {
                    return TwitterError(32, "Could not authenticate you.");
                }
                string token = Guid.NewGuid().ToString("N"), secret = Guid.NewGuid().ToString("N");
                requestTokens[token] = new[] { secret, oauth["oauth_consumer_key"], null };
                return new HttpResponse(200, "text/html", "oauth_token=" + token + "&oauth_token_secret=" + secret + "&oauth_callback_confirmed=true");
            }
            if (path == "/oauth/access_token" && request.Method == "POST")
            {
                string token = oauth.GetValueOrDefault("oauth_token", string.Empty);
                if (!requestTokens.TryGetValue(token, out rt) || rt[1] != oauth.GetValueOrDefault("oauth_consumer_key") || !Signed(request, oauth, rt[0]))
                {
                    return TwitterError(89, "Invalid or expired token.");
                }
                if (rt[2] == null || rt[2] != oauth.GetValueOrDefault("oauth_verifier"))
                {
                    return new HttpResponse(401, "text/plain", "Error processing your OAuth request: Invalid oauth_verifier parameter");
                }
                requestTokens.Remove(token);
                string secret = Guid.NewGuid().ToString("N");
                return new HttpResponse(200, "text/html", "oauth_token=" + Issue("twitter", secret, rt[1]) + "&oauth_token_secret=" + secret + "&user_id=1000000002&screen_name=standin_user");
            }
            string[] known;
            if (!tokens.TryGetValue(oauth.GetValueOrDefault("oauth_token", string.Empty), out known) || known[0] != "twitter" || known[2] != oauth.GetValueOrDefault("oauth_consumer_key"))
            {
                return TwitterError(89, "Invalid or expired token.");
            }
            if (!Signed(request, oauth, known[1]))
            {
                return TwitterError(32, "Could not authenticate you.");
            }
            if (path == "/1.1/account/verify_credentials.json" && request.Method == "GET")
            {
                // The same fixed user comes back for every valid token, while Twitter returns the
                // account of the token's owner.
                return Json(twitterUser);
            }
            if (path == "/1.1/statuses/update_with_media.json" && request.Method == "POST")
            {
                var parts = request.Parts();
                if (!parts.ContainsKey("media[]") || parts["media[]"].Item2.Length == 0)
                {
                    return TwitterError(195, "Missing or invalid url parameter.");
                }
                var post = Keep("twitter", null, parts.ContainsKey("status") ? Encoding.UTF8.GetString(parts["status"].Item2) : string.Empty, parts["media[]"].Item2);
                // Here media_url_https is a file URI of the stored copy, not an https address on
                // Twitter's servers.
                return Json(new { id = long.Parse(post.Id), id_str = post.Id, text = post.Message, entities = new { media = new[] { new { media_url_https = new Uri(post.File).AbsoluteUri, type = "photo" } } } });
            }
            return TwitterError(34, "Sorry, that page does not exist.");
        }

        /// <summary>
        /// The OAuth 1.0a HMAC-SHA1 check over the method, URL, OAuth header, query and form
        /// fields. Only a consumer registered in Server.Apps can have its signature checked.
        /// </summary>
        private static bool Signed(HttpRequest request, Dictionary<string, string> oauth, string tokenSecret)
        {
            long stamp;
            string consumerSecret;
            if (!oauth.ContainsKey("oauth_signature") || !oauth.ContainsKey("oauth_nonce") || oauth.GetValueOrDefault("oauth_signature_method") != "HMAC-SHA1"
                || !long.TryParse(oauth.GetValueOrDefault("oauth_timestamp"), out stamp) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - stamp) > 300)
            {
                return false;
            }
            if (!Apps.TryGetValue(oauth.GetValueOrDefault("oauth_consumer_key", string.Empty), out consumerSecret))
            {
                // A consumer key missing from Apps passes with its signature unchecked in this
                // stub, while Twitter rejects a request whose consumer key it does not know.
                return true;
            }
            var fields = oauth.Where(p => p.Key != "oauth_signature" && p.Key != "realm").ToList();
            NameValueCollection[] more = request.Header("Content-Type").StartsWith("application/x-www-form-urlencoded") ? new[] { request.Query, request.Form } : new[] { request.Query };
            foreach (var collection in more)
            {
                foreach (string key in collection)
                {
                    fields.AddRange(collection.GetValues(key).Select(v => new KeyValuePair<string, string>(key, v)));
                }
            }
            string normalized = string.Join("&", fields.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)).OrderBy(s => s.Substring(0, s.IndexOf('=')), StringComparer.Ordinal).ThenBy(s => s, StringComparer.Ordinal));
            string text = request.Method + "&" + Uri.EscapeDataString(request.Url.Scheme + "://" + request.Url.Host.ToLowerInvariant() + request.Url.AbsolutePath) + "&" + Uri.EscapeDataString(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(consumerSecret) + "&" + Uri.EscapeDataString(tokenSecret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(text))) == oauth["oauth_signature"];
            }
        }

        /// <summary>
        /// A sign-in page that approves at once: redirects to the app's address with a code.
        /// </summary>
        private static HttpResponse Authorize(HttpRequest request, string service)
        {
            string client = request.Query["client_id"], redirect = request.Query["redirect_uri"];
            if (string.IsNullOrEmpty(client) || string.IsNullOrEmpty(redirect) || !Uri.IsWellFormedUriString(redirect, UriKind.Absolute))
            {
                return Page(400, "Invalid client_id or redirect_uri.");
            }
            string code = Guid.NewGuid().ToString("N");
            codes[code] = new[] { service, client, redirect };
            // No redirect address is checked against the app before the code is given, while
            // Facebook and Weibo accept only the redirect addresses set up for the app.
            return Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code);
        }

        /// <summary>
        /// Takes a code (single use) for the client and redirect address it was issued for.
        /// </summary>
        private static bool Exchange(NameValueCollection fields, string service)
        {
            string[] code;
            string secret;
            // A client missing from Apps gets its code exchanged with no client_secret check here,
            // while the real services require the app's secret for this exchange.
            if (!codes.TryGetValue(fields["code"] ?? string.Empty, out code) || code[0] != service || code[1] != fields["client_id"] || code[2] != fields["redirect_uri"]
                || (Apps.TryGetValue(code[1], out secret) && secret != fields["client_secret"]))
            {
                return false;
            }
            codes.Remove(fields["code"]);
            return true;
        }

        private static string Issue(string service, string secret, string client)
        {
            string token = service == "weibo" ? "2.00" + Guid.NewGuid().ToString("N") : Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            tokens[token] = new[] { service, secret, client };
            File.AppendAllText(TokenFile, token + "\t" + service + "\t" + secret + "\t" + client + "\n");
            return token;
        }

        private static Post Keep(string service, string album, string message, byte[] data)
        {
            string id = NewId();
            string ext = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 ? ".jpg" : data.Length > 1 && data[0] == 0x89 && data[1] == 'P' ? ".png" : ".bin";
            Directory.CreateDirectory(Path.Combine(store, service));
            var post = new Post { Service = service, Album = album, Id = id, Message = message, File = Path.Combine(store, service, id + ext) };
            File.WriteAllBytes(post.File, data);
            Posts.Add(post);
            return post;
        }

        private static string NewId()
        {
            lastId = Math.Max(lastId + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return lastId.ToString();
        }

        private static HttpResponse Json(object value)
        {
            return new HttpResponse(200, "application/json", JsonSerializer.Serialize(value, json));
        }

        private static HttpResponse Page(int status, string text)
        {
            return new HttpResponse(status, "text/html; charset=utf-8", "<html><body><p>" + text + "</p></body></html>");
        }

        private static HttpResponse Redirect(string location)
        {
            return new HttpResponse(302, "text/html", string.Empty) { Location = location };
        }

        private static HttpResponse FacebookError(int code, string message)
        {
            return new HttpResponse(400, "application/json", JsonSerializer.Serialize(new { error = new { message = message, type = "OAuthException", code = code } }));
        }

        private static HttpResponse WeiboError(int status, int code, string error, string path)
        {
            return new HttpResponse(status, "application/json", JsonSerializer.Serialize(new { error = error, error_code = code, request = path }));
        }

        private static HttpResponse TwitterError(int code, string message)
        {
            return new HttpResponse(401, "application/json", JsonSerializer.Serialize(new { errors = new[] { new { code = code, message = message } } }));
        }
    }
}
