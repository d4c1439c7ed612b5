/*
 * Event-argument classes that carry service results to listeners: the login address to open, the
 * photo addresses fetched for one album, and the outcome of a photo upload. Each value is set once
 * in the constructor and exposed through read-only properties.
 */
using System;
using System.Collections.Generic;

namespace SocialNetwork
{
    public class RequestTokenEnventArgs : EventArgs
    {
        public RequestTokenEnventArgs(Uri uri)
        {
            this.LoginUri = uri;
        }
        public Uri LoginUri { get; private set; }
    }
    public class GetPhotoEventArgs : EventArgs
    {
        public GetPhotoEventArgs(string album,IEnumerable<Uri> photos, bool isCompleted, string message)
        {
            this.AlbumId = album;
            this.Photos = photos;
            this.Completed = isCompleted;
            this.Message = message;
        }
        public IEnumerable<Uri> Photos { get; private set; }
        public string AlbumId { get; private set; }
        public bool Completed { get; private set; }
        public string Message { get; private set; }
    }
    public class PostPhotoEventArgs : EventArgs
    {
        /// <summary>
        /// Completed reports success and Message holds failure text; callers pass null for photo or
        /// message when they have none.
        /// </summary>
        public PostPhotoEventArgs(PhotoItem photo, bool isCompleted, string message)
        {
            this.Photo = photo;
            this.Message = message;
            this.Completed = isCompleted;
        }

        public PhotoItem Photo { get; private set; }
        public bool Completed { get; private set; }
        public string Message { get; private set; }
    }
}
