// Stand-in for the Live SDK's sign-in (Microsoft.Live): signs in at once and hands out a session.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Microsoft.Live
{
    /// <summary>
    /// The state of a Live Connect session.
    /// </summary>
    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected,
        NotConnected
    }

    /// <summary>
    /// A signed-in session: the token and the scopes it was granted for.
    /// </summary>
    public class LiveConnectSession
    {
        internal LiveConnectSession(string accessToken, IEnumerable<string> scopes)
        {
            this.AccessToken = accessToken;
            this.Scopes = new List<string>(scopes);
        }

        public string AccessToken { get; private set; }

        public IEnumerable<string> Scopes { get; private set; }
    }

    /// <summary>
    /// Data of LoginCompleted.
    /// </summary>
    public class LoginCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal LoginCompletedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session, Exception error)
            : base(error, false, null)
        {
            this.Status = status;
            this.Session = session;
        }

        public LiveConnectSessionStatus Status { get; private set; }

        public LiveConnectSession Session { get; private set; }
    }

    /// <summary>
    /// Signs the user in for the scopes asked; the stand-in approves at once.
    /// </summary>
    public class LiveAuthClient
    {
        public LiveAuthClient(string clientId, string redirectUri)
        {
            this.ClientId = clientId;
            this.RedirectUri = redirectUri;
        }

        public event EventHandler<LoginCompletedEventArgs> LoginCompleted;

        public string ClientId { get; private set; }

        public string RedirectUri { get; private set; }

        public LiveConnectSession Session { get; private set; }

        /// <summary>
        /// Signs in and raises LoginCompleted on the caller's synchronization context (or the thread pool).
        /// </summary>
        public void LoginAsync(IEnumerable<string> scopes)
        {
            var operation = AsyncOperationManager.CreateOperation(null);
            Task.Run(() =>
            {
                LoginCompletedEventArgs args;
                if (string.IsNullOrEmpty(this.ClientId))
                {
                    args = new LoginCompletedEventArgs(LiveConnectSessionStatus.NotConnected, null, new LiveConnectException("invalid_client", "The client id is missing."));
                }
                else
                {
                    this.Session = new LiveConnectSession(Guid.NewGuid().ToString("N"), scopes);
                    args = new LoginCompletedEventArgs(LiveConnectSessionStatus.Connected, this.Session, null);
                }
                operation.PostOperationCompleted(state =>
                {
                    var handler = this.LoginCompleted;
                    if (handler != null)
                    {
                        handler(this, args);
                    }
                }, null);
            });
        }
    }

    /// <summary>
    /// An error of the Live service, with its code.
    /// </summary>
    public class LiveConnectException : Exception
    {
        public LiveConnectException(string errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
