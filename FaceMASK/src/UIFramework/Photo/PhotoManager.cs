using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media.Imaging;

namespace UIFramework.Photo
{
    /// <summary>
    /// The user's photos, newest edit first, and the one in editing, kept in isolated storage: one
    /// folder per photo under Photos/, and Photos/editing naming the folder of the photo in editing.
    /// </summary>
    public class PhotoManager : INotifyPropertyChanged
    {
        private const string Root = "Photos";
        private const string EditingFile = Root + "/editing";
        private const int SnapshotQuality = 90;
        private List<Photo> photos = new List<Photo>();
        private Photo activePhoto;

        /// <summary>
        /// Raised when Photos or ActivePhoto changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the stored photos, the one most recently edited first.
        /// </summary>
        public ReadOnlyCollection<Photo> Photos
        {
            get { return this.photos.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the photo in editing, or null.
        /// </summary>
        public Photo ActivePhoto
        {
            get
            {
                return this.activePhoto;
            }
            private set
            {
                this.activePhoto = value;
                this.OnPropertyChanged("ActivePhoto");
            }
        }

        /// <summary>
        /// Stores a newly chosen picture and starts editing it.
        /// </summary>
        public void BeginEditNewPhoto(Stream stream)
        {
            Photo photo = new Photo(Root + "/" + Guid.NewGuid().ToString("N"));
            photo.Write(Photo.OriginalFile, stream);
            this.photos.Insert(0, photo);
            this.ActivePhoto = photo;
            this.OnPropertyChanged("Photos");
        }

        /// <summary>
        /// Starts editing a stored photo again.
        /// </summary>
        public void BeginEditPhoto(Photo photo)
        {
            this.ActivePhoto = photo;
        }

        /// <summary>
        /// Stores the snapshot of the photo in editing, which the photo list shows.
        /// </summary>
        public void EditPhoto(WriteableBitmap snapshot)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                snapshot.SaveJpeg(stream, snapshot.PixelWidth, snapshot.PixelHeight, 0, SnapshotQuality);
                stream.Position = 0;
                this.ActivePhoto.Write(Photo.SnapshotFile, stream);
            }
        }

        /// <summary>
        /// Stores the photo in editing and keeps it in editing, so it comes back after a restart.
        /// </summary>
        public void SaveInEditing()
        {
            this.Save();
        }

        /// <summary>
        /// Stores the photo in editing as the most recent one, or drops it when it cannot be edited,
        /// and ends its edit.
        /// </summary>
        public void EndEditPhoto()
        {
            Photo photo = this.ActivePhoto;
            photo.Commit();
            this.photos.Remove(photo);
            if (photo.IsEditEligible)
            {
                this.photos.Insert(0, photo);
            }
            else
            {
                photo.Delete();
            }
            this.ActivePhoto = null;
            this.Save();
            this.OnPropertyChanged("Photos");
        }

        /// <summary>
        /// Removes the photo from the list and from storage.
        /// </summary>
        public void DeletePhoto(Photo photo)
        {
            this.photos.RemoveAll(p => p.Folder == photo.Folder);
            photo.Delete();
            this.OnPropertyChanged("Photos");
        }

        internal void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(Root);
                this.photos = store.GetDirectoryNames(Root + "/*")
                    .Select(name => Root + "/" + name)
                    .Where(folder => store.FileExists(folder + "/" + Photo.OriginalFile))
                    .OrderByDescending(folder => store.GetLastWriteTime(store.FileExists(folder + "/" + Photo.SnapshotFile)
                        ? folder + "/" + Photo.SnapshotFile : folder + "/" + Photo.OriginalFile))
                    .Select(folder => new Photo(folder))
                    .ToList();
                string editing = null;
                if (store.FileExists(EditingFile))
                {
                    using (StreamReader reader = new StreamReader(store.OpenFile(EditingFile, FileMode.Open, FileAccess.Read)))
                    {
                        editing = reader.ReadToEnd();
                    }
                }
                this.ActivePhoto = this.photos.FirstOrDefault(p => p.Folder == editing);
            }
            this.OnPropertyChanged("Photos");
        }

        internal void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (this.ActivePhoto == null)
                {
                    if (store.FileExists(EditingFile))
                    {
                        store.DeleteFile(EditingFile);
                    }
                    return;
                }
                this.ActivePhoto.Commit();
                store.CreateDirectory(Root);
                using (StreamWriter writer = new StreamWriter(store.CreateFile(EditingFile)))
                {
                    writer.Write(this.ActivePhoto.Folder);
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
