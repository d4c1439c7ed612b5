using System;

namespace SocialNetwork
{
    /// <summary>
    /// Provides data for page loaded events.
    /// </summary>
    public class PageLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new PageLoadedEventArgs.
        /// </summary>
        /// <param name="uri">The URI of the loaded page.</param>
        /// <param name="status">The state of the loaded page (whether authentication has completed or not).</param>
        public PageLoadedEventArgs(Uri uri, PageStatus status)
        {
            // The URI is kept as given; nothing here checks that it is absolute or non-null.
            Uri = uri;
            // Status tells handlers whether the page is still the login page or already past
            // authentication.
            Status = status;
        }

        /// <summary>
        /// Gets the URI loaded into the internal browser.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets the status loaded URI; indicates whether the user is logged into the service.
        /// </summary>
        public PageStatus Status { get; private set; }
    }
}
