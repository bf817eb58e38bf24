namespace Renroren.Enumerations
{
    /// <summary>
    /// How the outcome of an in-app action is shown to the user.
    /// </summary>
    public enum InAppNotificationType
    {
        /// <summary>
        /// None is 0, so an unset field reads as None.
        /// </summary>
        None = 0,
        Alert = 1
    }
}
