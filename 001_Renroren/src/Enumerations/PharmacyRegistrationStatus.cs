namespace Renroren.Enumerations
{
    /// <summary>
    /// Where the customer stands with the pharmacy script management service.
    /// </summary>
    public enum PharmacyRegistrationStatus
    {
        /// <summary>
        /// Not asked yet: the patient details must be fetched first.
        /// </summary>
        Unknown,

        /// <summary>
        /// UserSettings reads a missing or unparsable stored value as Unknown, not as
        /// NotRegistered.
        /// </summary>
        NotRegistered,

        RegisteredButNotValidated,

        RegisteredAndValidated
    }
}
