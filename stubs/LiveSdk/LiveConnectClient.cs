// Stand-in for the Live SDK's REST client (Microsoft.Live): SkyDrive's albums and files kept in a folder (env SKYDRIVE_STORE, default ./SkyDrive).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using StbImageSharp;

namespace Microsoft.Live
{
    /// <summary>
    /// Data of a finished Get, Post or Upload: the answer as a dictionary, or Error.
    /// </summary>
    public class LiveOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal LiveOperationCompletedEventArgs(IDictionary<string, object> result, Exception error)
            : base(error, false, null)
        {
            this.Result = result;
        }

        public IDictionary<string, object> Result { get; private set; }
    }

    /// <summary>
    /// Calls the Live Connect API of a session. Albums are the store's folders (id "folder.NAME",
    /// description in its .description file), photos and files are the files in them
    /// (id "file.FOLDER/NAME").
    /// </summary>
    public class LiveConnectClient
    {
        public LiveConnectClient(LiveConnectSession session)
        {
            this.Session = session;
        }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;

        public event EventHandler<LiveOperationCompletedEventArgs> PostCompleted;

        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;

        public LiveConnectSession Session { get; private set; }

        /// <summary>
        /// The store folder: env SKYDRIVE_STORE, else SkyDrive under the current directory.
        /// </summary>
        public static string StoreFolder
        {
            get { return Environment.GetEnvironmentVariable("SKYDRIVE_STORE") ?? Path.Combine(Environment.CurrentDirectory, "SkyDrive"); }
        }

        /// <summary>
        /// GET "me", "me/albums", "me/skydrive/files" or "{folder id}/files".
        /// </summary>
        public void GetAsync(string path)
        {
            this.Run(() => this.Get(path), () => this.GetCompleted);
        }

        /// <summary>
        /// POST "me/albums" with name and description creates an album.
        /// </summary>
        public void PostAsync(string path, IDictionary<string, object> body)
        {
            this.Run(() =>
            {
                string name = body.ContainsKey("name") ? body["name"] as string : null;
                if (path != "me/albums" && path != "me/skydrive")
                {
                    throw new LiveConnectException("request_url_invalid", "The URL contains the path '" + path + "', which isn't supported.");
                }
                if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                {
                    throw new LiveConnectException("request_body_invalid", "The name is missing or not valid.");
                }
                string folder = Path.Combine(StoreFolder, name);
                if (Directory.Exists(folder))
                {
                    throw new LiveConnectException("resource_already_exists", "The resource '" + name + "' already exists.");
                }
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, ".description"), body.ContainsKey("description") ? body["description"] as string ?? string.Empty : string.Empty);
                return Entry(new DirectoryInfo(folder));
            }, () => this.PostCompleted);
        }

        /// <summary>
        /// Uploads a file into the folder with the given id.
        /// </summary>
        public void UploadAsync(string path, string fileName, Stream inputStream)
        {
            var data = new MemoryStream();
            inputStream.CopyTo(data);
            this.Run(() =>
            {
                string folder = this.Folder(path);
                if (folder == null || string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new LiveConnectException("resource_not_found", "The resource '" + path + "' doesn't exist or the file name is not valid.");
                }
                string file = Path.Combine(folder, fileName);
                File.WriteAllBytes(file, data.ToArray());
                return Entry(new FileInfo(file));
            }, () => this.UploadCompleted);
        }

        private IDictionary<string, object> Get(string path)
        {
            if (path == "me")
            {
                // This stub answers "me" with a fixed profile, while the Live API returns the
                // profile of the user who signed in.
                return new Dictionary<string, object> { { "id", "standin" }, { "name", "Stand-in User" }, { "first_name", "Stand-in" }, { "last_name", "User" }, { "link", "https://profile.live.com/" } };
            }
            Directory.CreateDirectory(StoreFolder);
            var root = new DirectoryInfo(StoreFolder);
            IEnumerable<FileSystemInfo> items;
            if (path == "me/albums")
            {
                items = root.GetDirectories();
            }
            else if (path == "me/skydrive/files")
            {
                items = root.GetFileSystemInfos();
            }
            else if (path.EndsWith("/files") && this.Folder(path.Substring(0, path.Length - 6)) != null)
            {
                items = new DirectoryInfo(this.Folder(path.Substring(0, path.Length - 6))).GetFileSystemInfos();
            }
            else
            {
                // Any other path, such as an album's or a file's own id, fails here, while the
                // Live API answers a GET on an object's id with that object.
                throw new LiveConnectException("resource_not_found", "The resource '" + path + "' doesn't exist.");
            }
            return new Dictionary<string, object> { { "data", items.Where(i => !i.Name.StartsWith(".")).OrderBy(i => i.Name).Select(i => (object)Entry(i)).ToList() } };
        }

        private string Folder(string id)
        {
            if (id == "me/skydrive")
            {
                return StoreFolder;
            }
            string folder = id.StartsWith("folder.") ? Path.Combine(StoreFolder, id.Substring(7)) : null;
            return folder != null && !id.Contains("..") && Directory.Exists(folder) ? folder : null;
        }

        private static IDictionary<string, object> Entry(FileSystemInfo item)
        {
            string rel = Path.GetRelativePath(StoreFolder, item.FullName).Replace('\\', '/');
            // Here link, and the source and picture copied from it, are file URIs into the store
            // folder, where SkyDrive gives web addresses.
            var entry = new Dictionary<string, object>
            {
                { "id", (item is DirectoryInfo ? "folder." : "file.") + rel },
                { "name", item.Name },
                { "description", null },
                { "link", new Uri(item.FullName).AbsoluteUri },
                { "created_time", item.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss+0000") },
                { "updated_time", item.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss+0000") }
            };
            var dir = item as DirectoryInfo;
            if (dir != null)
            {
                string description = Path.Combine(dir.FullName, ".description");
                entry["description"] = File.Exists(description) ? File.ReadAllText(description) : null;
                entry["type"] = "album";
                entry["count"] = dir.GetFiles().Count(f => !f.Name.StartsWith("."));
                return entry;
            }
            var file = (FileInfo)item;
            entry["size"] = (int)file.Length;
            entry["source"] = entry["link"];
            ImageInfo? info;
            using (var stream = file.OpenRead())
            {
                info = ImageInfo.FromStream(stream);
            }
            entry["type"] = info.HasValue ? "photo" : "file";
            if (info.HasValue)
            {
                entry["picture"] = entry["link"];
                entry["width"] = info.Value.Width;
                entry["height"] = info.Value.Height;
            }
            return entry;
        }

        /// <summary>
        /// Does the work off the caller's thread and raises the event on the caller's
        /// synchronization context (the thread pool when there is none), as the SDK does.
        /// </summary>
        private void Run(Func<IDictionary<string, object>> work, Func<EventHandler<LiveOperationCompletedEventArgs>> handler)
        {
            if (this.Session == null)
            {
                throw new LiveConnectException("session_missing", "The session is not signed in.");
            }
            var operation = AsyncOperationManager.CreateOperation(null);
            Task.Run(() =>
            {
                LiveOperationCompletedEventArgs args;
                try
                {
                    args = new LiveOperationCompletedEventArgs(work(), null);
                }
                catch (Exception e)
                {
                    args = new LiveOperationCompletedEventArgs(null, e is LiveConnectException ? e : new LiveConnectException("request_failed", e.Message));
                }
                operation.PostOperationCompleted(state =>
                {
                    var h = handler();
                    if (h != null)
                    {
                        h(this, args);
                    }
                }, null);
            });
        }
    }
}
