using System;

namespace Renroren.Exceptions
{
    /// <summary>
    /// Thrown by the managers when a call needs a signed-in user and there is no valid access token
    /// (none stored, or it could not be refreshed).
    /// </summary>
    public class NotLoggedInException : Exception
    {
        /// <summary>
        /// The default message is used when none is given. This type is kept apart from
        /// NotConnectedException so callers can tell a missing session from no network.
        /// </summary>
        public NotLoggedInException()
            : base("The user is not signed in.")
        {
        }

        public NotLoggedInException(string message)
            : base(message)
        {
        }

        public NotLoggedInException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
