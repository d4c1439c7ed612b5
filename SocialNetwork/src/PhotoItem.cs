namespace SocialNetwork
{
    /// <summary>
    /// A photo to post: its bytes, name and format, the message that goes with it and the album
    /// it goes to (empty: the service's default).
    /// </summary>
    public class PhotoItem
    {
        /// <summary>
        /// Get or set the id of the album to post to.
        /// </summary>
        public string AlbumId { get; set; }

        /// <summary>
        /// Get or set the message posted with the photo.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Get or set the photo's bytes (a byte[]).
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// Get or set the photo's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or set the photo's image format.
        /// </summary>
        public ImageFormat ImageFormat { get; set; }
    }
}
