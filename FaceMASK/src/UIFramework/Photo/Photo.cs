using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UIFramework.Photo
{
    /// <summary>
    /// A photo the user edits: the chosen picture, the app's metadata and the snapshot of the last
    /// edit, each a file in the photo's own folder in isolated storage.
    /// </summary>
    public class Photo
    {
        internal const string OriginalFile = "original";
        internal const string MetaFile = "meta";
        internal const string SnapshotFile = "snapshot.jpg";
        private Stream metaStream;

        internal Photo(string folder)
        {
            this.Folder = folder;
            this.IsEditEligible = true;
        }

        internal string Folder { get; private set; }

        /// <summary>
        /// Gets a new stream over the picture as it was chosen.
        /// </summary>
        public Stream OriginalStream
        {
            get { return this.Read(OriginalFile); }
        }

        /// <summary>
        /// Gets or sets the app's metadata of the photo (null when it has none). A stream set here is
        /// written to storage when the edit is saved or ended.
        /// </summary>
        public Stream MetaStream
        {
            get
            {
                if (this.metaStream == null)
                {
                    this.metaStream = this.Read(MetaFile);
                }
                return this.metaStream;
            }
            set
            {
                this.metaStream = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the photo can be edited; one that cannot is dropped when its edit ends.
        /// </summary>
        public bool IsEditEligible { get; set; }

        /// <summary>
        /// Gets the snapshot of the last edit, or the picture itself before the first one.
        /// </summary>
        internal ImageSource Thumbnail
        {
            get
            {
                BitmapImage image = new BitmapImage();
                image.SetSource(this.Read(SnapshotFile) ?? this.Read(OriginalFile));
                return image;
            }
        }

        internal void Write(string name, Stream source)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(this.Folder);
                using (Stream file = store.CreateFile(this.Folder + "/" + name))
                {
                    source.CopyTo(file);
                }
            }
        }

        /// <summary>
        /// Writes the metadata set since the last read.
        /// </summary>
        internal void Commit()
        {
            if (this.metaStream != null)
            {
                this.metaStream.Position = 0;
                this.Write(MetaFile, this.metaStream);
            }
        }

        internal void Delete()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(this.Folder))
                {
                    foreach (string name in store.GetFileNames(this.Folder + "/*"))
                    {
                        store.DeleteFile(this.Folder + "/" + name);
                    }
                    store.DeleteDirectory(this.Folder);
                }
            }
        }

        private Stream Read(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string path = this.Folder + "/" + name;
                if (!store.FileExists(path))
                {
                    return null;
                }
                MemoryStream copy = new MemoryStream();
                using (Stream file = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    file.CopyTo(copy);
                }
                copy.Position = 0;
                return copy;
            }
        }
    }
}
