using System;

namespace SocialNetwork
{
    /// <summary>
    /// AccessToken response event data.
    /// </summary>
    public class AcessTokenEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new AcessTokenEventArgs.
        /// </summary>
        /// <param name="Token">The access token for a service.</param>
        public AcessTokenEventArgs(string Token)
        {
            // Only the token is set here; ExchangepPWD stays null and ExchangeMark stays false.
            this.ExchangeToken = Token;
        }

        /// <summary>
        /// Constructs a new AcessTokenEventArgs.
        /// </summary>
        /// <param name="UID">The UID to exchange access token from sina weibo service.</param>
        /// <param name="PWD">The password to get access token from sina weibo service.</param>
        /// <param name="mark">Sign whether the UID and password has verified.</param>
        public AcessTokenEventArgs(string UID, string PWD, bool mark)
        {
            // In this overload ExchangeToken holds the UID rather than a token, so handlers must
            // know which constructor built the instance.
            this.ExchangeToken = UID;
            this.ExchangepPWD = PWD;
            // The mark records whether the UID and password pair was already verified.
            this.ExchangeMark = mark;
        }
       
        /// <summary>
        /// Get or set the access token for a service
        /// </summary>
        public string ExchangeToken { get; private set; }

        /// <summary>
        /// Get or set the password to verify the validity of 
        /// </summary>
        public string ExchangepPWD { get; private set; }
        
        /// <summary>
        /// Get or set the mark to sign whether the UID and password has verified.
        /// </summary>
        public bool ExchangeMark { get; private set; }
    }
}
