// Stand-in for the Facebook, Twitter and Sina Weibo servers: a loopback HTTP(S) proxy that answers their web APIs itself.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace SocialServer
{
    /// <summary>
    /// The proxy: http requests come with absolute URIs, https ones through CONNECT and TLS with
    /// a self-signed certificate made at start. Every request is handed to Apis.
    /// </summary>
    public static class Server
    {
        private static TcpListener listener;

        /// <summary>
        /// The proxy address once started, e.g. http://127.0.0.1:41234/.
        /// </summary>
        public static Uri ProxyUri { get; private set; }

        /// <summary>
        /// The certificate the proxy answers TLS with.
        /// </summary>
        public static X509Certificate2 Certificate { get; private set; }

        /// <summary>
        /// Starts the server on a free loopback port (once per process) and returns its proxy address.
        /// Uploaded files are kept in storeFolder (null: env SOCIALSERVER_STORE, else
        /// SocialServerStore under the current directory).
        /// </summary>
        public static Uri Start(string storeFolder = null)
        {
            lock (Apis.Sync)
            {
                if (ProxyUri != null)
                {
                    return ProxyUri;
                }
                Apis.Open(storeFolder ?? Environment.GetEnvironmentVariable("SOCIALSERVER_STORE") ?? Path.Combine(Environment.CurrentDirectory, "SocialServerStore"));
                using (var rsa = RSA.Create(2048))
                {
                    var req = new CertificateRequest("CN=SocialServer stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var san = new SubjectAlternativeNameBuilder();
                    foreach (var host in new[] { "www.facebook.com", "graph.facebook.com", "api.weibo.com", "api.twitter.com", "localhost" })
                    {
                        san.AddDnsName(host);
                    }
                    req.CertificateExtensions.Add(san.Build());
                    using (var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                    {
                        Certificate = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
                    }
                }
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Task.Run(Accept);
                ProxyUri = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
                return ProxyUri;
            }
        }

        /// <summary>
        /// Points this process's HTTP stack at the proxy (HTTP_PROXY/HTTPS_PROXY for child processes,
        /// WebRequest.DefaultWebProxy for WebClient/HttpWebRequest, HttpClient.DefaultProxy) and trusts
        /// its certificate through ServicePointManager.ServerCertificateValidationCallback, which
        /// HttpWebRequest honours. HttpClient users pass ValidateCertificate to their handler.
        /// </summary>
        public static void UseProxy(Uri proxy)
        {
            Environment.SetEnvironmentVariable("HTTP_PROXY", proxy.ToString());
            Environment.SetEnvironmentVariable("HTTPS_PROXY", proxy.ToString());
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            HttpClient.DefaultProxy = new WebProxy(proxy);
            ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
        }

        /// <summary>
        /// Accepts what the system trusts and this server's own certificate.
        /// </summary>
        public static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None || (Certificate != null && certificate != null && certificate.GetCertHashString() == Certificate.Thumbprint);
        }

        /// <summary>
        /// Consumer keys / client ids with their secrets; a registered app's secret and OAuth
        /// signatures are checked, an app the server was not told about is taken on trust.
        /// </summary>
        public static IDictionary<string, string> Apps
        {
            get { return Apis.Apps; }
        }

        /// <summary>
        /// What has been posted so far, oldest first.
        /// </summary>
        public static List<Post> Posts
        {
            get { lock (Apis.Sync) { return new List<Post>(Apis.Posts); } }
        }

        private static async Task Accept()
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        private static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string[] head = ReadHead(stream);
                    if (head == null)
                    {
                        return;
                    }
                    string[] line = head[0].Split(' ');
                    string target = line[1];
                    if (line[0] == "CONNECT")
                    {
                        Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        var ssl = new SslStream(stream);
                        await ssl.AuthenticateAsServerAsync(Certificate);
                        stream = ssl;
                        string host = target.EndsWith(":443") ? target.Substring(0, target.Length - 4) : target;
                        head = ReadHead(stream);
                        if (head == null)
                        {
                            return;
                        }
                        line = head[0].Split(' ');
                        target = "https://" + host + line[1];
                    }
                    var request = new HttpRequest { Method = line[0], Url = new Uri(target) };
                    for (int i = 1; i < head.Length; i++)
                    {
                        int colon = head[i].IndexOf(':');
                        request.Headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
                    }
                    if (request.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    request.Body = ReadBody(stream, request);
                    HttpResponse response;
                    try
                    {
                        response = Apis.Handle(request);
                    }
                    catch (Exception e)
                    {
                        response = new HttpResponse(500, "text/plain", e.Message);
                    }
                    var sb = new StringBuilder();
                    sb.Append("HTTP/1.1 " + response.Status + " " + (response.Status < 300 ? "OK" : response.Status < 400 ? "Found" : "Error") + "\r\n");
                    sb.Append("Content-Type: " + response.ContentType + "\r\nContent-Length: " + response.Body.Length + "\r\nConnection: close\r\n");
                    if (response.Location != null)
                    {
                        sb.Append("Location: " + response.Location + "\r\n");
                    }
                    Write(stream, sb.Append("\r\n").ToString());
                    stream.Write(response.Body, 0, response.Body.Length);
                    stream.Flush();
                }
                catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException || e is ObjectDisposedException)
                {
                }
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                bytes.Add((byte)b);
            }
            if (b < 0 && bytes.Count == 0)
            {
                return null;
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static string[] ReadHead(Stream stream)
        {
            var lines = new List<string>();
            string line;
            while ((line = ReadLine(stream)) != null && line.Length > 0)
            {
                lines.Add(line);
            }
            return lines.Count == 0 ? null : lines.ToArray();
        }

        private static byte[] ReadBody(Stream stream, HttpRequest request)
        {
            var body = new byte[request.Header("Content-Length").Length > 0 ? int.Parse(request.Header("Content-Length")) : 0];
            stream.ReadExactly(body, 0, body.Length);
            return body;
        }
    }

    /// <summary>
    /// One request as the proxy read it.
    /// </summary>
    internal class HttpRequest
    {
        public string Method;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;

        public string Header(string name)
        {
            string value;
            return this.Headers.TryGetValue(name, out value) ? value : string.Empty;
        }

        public NameValueCollection Query
        {
            get { return HttpUtility.ParseQueryString(this.Url.Query); }
        }

        /// <summary>
        /// The urlencoded body's fields, or the query's when the body is not a form.
        /// </summary>
        public NameValueCollection Form
        {
            get { return this.Header("Content-Type").StartsWith("application/x-www-form-urlencoded") ? HttpUtility.ParseQueryString(Encoding.UTF8.GetString(this.Body)) : this.Query; }
        }

        /// <summary>
        /// The multipart body's parts by field name: (filename or null, bytes).
        /// </summary>
        public Dictionary<string, Tuple<string, byte[]>> Parts()
        {
            var parts = new Dictionary<string, Tuple<string, byte[]>>();
            string type = this.Header("Content-Type");
            int at = type.IndexOf("boundary=");
            if (at < 0)
            {
                return parts;
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + type.Substring(at + 9).Split(';', ',')[0].Trim('"', ' '));
            int start = IndexOf(this.Body, delimiter, 0);
            while (start >= 0)
            {
                int from = start + delimiter.Length;
                if (from + 1 < this.Body.Length && this.Body[from] == '-' && this.Body[from + 1] == '-')
                {
                    break;
                }
                int next = IndexOf(this.Body, delimiter, from);
                int end = next < 0 ? this.Body.Length : next;
                int headEnd = IndexOf(this.Body, Encoding.ASCII.GetBytes("\r\n\r\n"), from);
                if (headEnd < 0 || headEnd > end)
                {
                    break;
                }
                string head = Encoding.UTF8.GetString(this.Body, from, headEnd - from);
                int dataEnd = end >= 2 && this.Body[end - 2] == '\r' && this.Body[end - 1] == '\n' ? end - 2 : end;
                var data = new byte[Math.Max(0, dataEnd - headEnd - 4)];
                Array.Copy(this.Body, headEnd + 4, data, 0, data.Length);
                parts[Param(head, "name")] = Tuple.Create(Param(head, "filename"), data);
                start = next;
            }
            return parts;
        }

        private static string Param(string head, string name)
        {
            int at = head.IndexOf("; " + name + "=\"", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return null;
            }
            at += name.Length + 4;
            return head.Substring(at, head.IndexOf('"', at) - at);
        }

        private static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j])
                {
                    j++;
                }
                if (j == what.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// One answer: status, content type, body and, for redirects, the location.
    /// </summary>
    internal class HttpResponse
    {
        public int Status;
        public string ContentType;
        public byte[] Body;
        public string Location;

        public HttpResponse(int status, string contentType, string body)
        {
            this.Status = status;
            this.ContentType = contentType;
            this.Body = Encoding.UTF8.GetBytes(body);
        }
    }
}
