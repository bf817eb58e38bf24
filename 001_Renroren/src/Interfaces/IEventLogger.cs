namespace Renroren.Interfaces
{
    /// <summary>
    /// Analytics: records the pages a user opens, events and exceptions, tagged with the user's hybris id.
    /// The platform registers the implementation.
    /// </summary>
    public interface IEventLogger
    {
        void TrackPageView(string pageName, string hybrisId);

        void TrackEvent(string eventName, string hybrisId);

        /// <summary>
        /// Takes the exception's type name and where it was caught as plain strings, not the
        /// exception itself.
        /// </summary>
        void TrackException(string exceptionType, string exceptionLocation, string hybrisId);
    }
}
