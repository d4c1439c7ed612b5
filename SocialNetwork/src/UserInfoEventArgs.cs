using System;

namespace SocialNetwork
{
    /// <summary>
    /// Provides data for user info response events.
    /// </summary>
    public class UserInfoEventArgs : EventArgs
    {     
        /// <summary>
        /// Constructs a new UserInfoEventArgs.
        /// </summary>
        /// <param name="user">The user info.</param>
        /// <param name="isCompleted">Returns true if the get user info operation completed, false for failure.</param>
        /// <param name="message">Message returned when the get user info operation fails.</param>
        public UserInfoEventArgs(UserInfo user, bool isCompleted, string message)
        {
            // The user is null whenever Completed is false, so handlers should check Completed
            // before reading it.
            User = user;
            // Completed reports success or failure of the request, not merely that it finished; a
            // failed call arrives with false.
            Completed = isCompleted;
            Message = message;
        }

        /// <summary>
        /// Gets the user info.
        /// </summary>
        public UserInfo User { get; private set; }

        /// <summary>
        /// Gets whether the operation has completed.
        /// </summary>
        public bool Completed { get; private set; }

        /// <summary>
        /// Gets the failure message returned by the service.
        /// </summary>
        public string Message { get; private set; }
    }
}
