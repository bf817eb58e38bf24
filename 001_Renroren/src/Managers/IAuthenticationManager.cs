using System;
using System.Threading.Tasks;
using Renroren.Models;
using Renroren.Models.Authentication;

namespace Renroren.Managers
{
    /// <summary>
    /// Sign in and out, access tokens, the app version check and the password reset flow.
    /// </summary>
    public interface IAuthenticationManager
    {
        Task<LoginResponse> LoginAsync(string username, string password, bool rememberMe, bool isRedirectionToHybridUpgradeRequired);

        Task<CheckApplicationVersionResponse> CheckApplicationVersion(CheckApplicationVersionRequest request);

        /// <summary>
        /// A client token (no user) for the calls made before sign-in: registration and password reset.
        /// </summary>
        Task<LoginResponse> GetTempToken();

        Task<bool> HasHybrisUpgradeBeenImplemented();

        /// <summary>
        /// Answers with the same LoginResponse type as sign-in.
        /// </summary>
        Task<LoginResponse> RefreshAccessTokenAsync(string refreshToken);

        /// <summary>
        /// Clears the cached customer data and the stored user settings.
        /// </summary>
        Task Logout();

        /// <summary>
        /// Returns only success or failure, unlike the ResetPassword calls, which return the
        /// server's message.
        /// </summary>
        Task<bool> SendResetPasswordAsync(string emailAddress);

        Task<ForgotDetailsResponse> SendForgotDetailsAsync(string clubCardNumber, string residentNumber, string emailAddress, DateTime? dateOfBirth, bool isSAResident);

        /// <summary>
        /// Its data holds the account id and the masked cell number the OTP went to. The OTP and
        /// new-password steps take the same request type.
        /// </summary>
        Task<ResetPasswordDetailsResponse> ResetPasswordDetailsAsync(ResetPasswordNewRequest request);

        Task<ResetPasswordOtpResponse> ResetPasswordOtpAsync(ResetPasswordNewRequest request);

        Task<ResetPasswordNewResponse> ResetPasswordNewAsync(ResetPasswordNewRequest request);
    }
}
