using System;

namespace SocialNetwork
{
    /// <summary>
    /// Provides data for authentication completed events.
    /// </summary>
    public class AuthenticationEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new AuthenticationEventArgs.
        /// </summary>
        /// <param name="isCompleted">Returns true if the user is authenticated, false for failure.</param>
        /// <param name="message">Message returned when the authentication fails.</param>
        public AuthenticationEventArgs(bool isCompleted, string message)
        {
            Completed = isCompleted;
            Message = message;
        }

        /// <summary>
        /// Gets whether the authentication has completed.
        /// </summary>
        public bool Completed { get; private set; }

        /// <summary>
        /// Gets the failure message.
        /// </summary>
        public string Message { get; private set; }
    }
}
