namespace Renroren.Interfaces
{
    /// <summary>
    /// Encrypted key/value storage for secrets (access and refresh tokens, the password kept for biometric sign-in).
    /// The platform registers the implementation.
    /// </summary>
    public interface ISecureStorage
    {
        /// <summary>
        /// The value stored under <paramref name="key"/>, or null when there is none.
        /// </summary>
        string GetValue(string key);

        /// <summary>
        /// Stores <paramref name="value"/> under <paramref name="key"/>; a null value removes the key.
        /// </summary>
        void SetValue(string key, string value);

        /// <summary>
        /// Same result as SetValue with a null value: a later GetValue for the key returns null.
        /// </summary>
        void Remove(string key);
    }
}
