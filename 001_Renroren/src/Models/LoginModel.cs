namespace Renroren.Models
{
    /// <summary>
    /// Navigation parameter of the login page: an error to show on arrival and where to go after signing in.
    /// </summary>
    public class LoginModel
    {
        /// <summary>
        /// Heading of an error shown when the page opens (none when empty).
        /// </summary>
        public string Heading { get; set; }

        /// <summary>
        /// Body text of the arrival error that Heading titles.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Open the pharmacy tab after a successful sign-in.
        /// </summary>
        public bool NavigateToPharmacyOnSuccess { get; set; }
    }
}
