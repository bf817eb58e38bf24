using System;

namespace Renroren.Exceptions
{
    /// <summary>
    /// Thrown by the managers when the device has no internet access, before any request is sent.
    /// </summary>
    public class NotConnectedException : Exception
    {
        /// <summary>
        /// The default message is used when the caller gives none. The other constructors follow
        /// the standard exception pattern.
        /// </summary>
        public NotConnectedException()
            : base("There is no internet connectivity.")
        {
        }

        public NotConnectedException(string message)
            : base(message)
        {
        }

        public NotConnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
