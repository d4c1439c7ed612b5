using System;

namespace SocialNetwork
{
    /// <summary>
    /// Provides data for an album response event.
    /// </summary>
    public class AlbumEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new AlbumEventArgs.
        /// </summary>
        /// <param name="albums">The albums.</param>
        /// <param name="isCompleted">Returns true if the operation completed, false for failure.</param>
        /// <param name="message">Error message returned when the get post album operation fails.</param>
        public AlbumEventArgs(Albums albums, bool isCompleted, string message)
        {
            // The albums are null when Completed is false, and RaiseAlbumCompletedEvent reads them
            // only on success.
            this.Albums = albums;
            // Completed is true only when the service call succeeded and the album list was
            // parsed.
            Completed = isCompleted;
            // On success the message is null; on failure it holds the service error text.
            Message = message;
        }

        /// <summary>
        /// Gets status of the album response operation.
        /// </summary>
        public bool Completed { get; private set; }

        /// <summary>
        /// Gets a collection of albums.
        /// </summary>
        public Albums Albums { get; private set; }

        /// <summary>
        /// Gets the error message returned when the get albums operation fails.
        /// </summary>
        public string Message { get; private set; }
    }
}
