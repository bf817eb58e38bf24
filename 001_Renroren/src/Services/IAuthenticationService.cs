/*
 * Authentication calls. Login with credentials, token refresh and temporary token issue all return
 * LoginResponse and take the hybrid-upgrade redirection flag. Password reset, forgot-details,
 * version check and the reset details, OTP and new-password calls instead take an access token
 * from the caller.
 */
using System.Threading.Tasks;
using Renroren.Models;
using Renroren.Models.Authentication;

namespace Renroren.Services
{
    public interface IAuthenticationService
    {
        Task<LoginResponse> LoginAsync(string username, string password,bool isRedirectionToHybridUpgradeRequired);

        Task<LoginResponse> RefreshAccessTokenAsync(string refreshToken, bool isRedirectionToHybridUpgradeRequired);

        /// <summary>
        /// Takes neither credentials nor a token, only the redirection flag.
        /// </summary>
        Task<LoginResponse> GetTemporaryAccessTokenAsync(bool isRedirectionToHybridUpgradeRequired);

        /// <summary>
        /// The only call here returning a plain bool rather than a response model.
        /// </summary>
        Task<bool> SendResetPasswordAsync(string accessToken, string emailAddress);

        Task<ForgotDetailsResponse> SendForgotDetailsAsync(string accessToken, ForgotDetailsRequest request);

        Task<CheckApplicationVersionResponse> CheckApplicationVersion(string accessToken, CheckApplicationVersionRequest request);

        /// <summary>
        /// Reset details, OTP and new-password calls all take the same ResetPasswordNewRequest
        /// type.
        /// </summary>
        Task<ResetPasswordDetailsResponse> ResetPasswordDetailsAsync(string accessToken, ResetPasswordNewRequest request);

        Task<ResetPasswordOtpResponse> ResetPasswordOtpAsync(string accessToken, ResetPasswordNewRequest request);

        Task<ResetPasswordNewResponse> ResetPasswordNewAsync(string accessToken, ResetPasswordNewRequest request);

    }
}
