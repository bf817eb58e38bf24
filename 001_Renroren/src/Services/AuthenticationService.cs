/*
 * Wraps account access calls over an injected REST service: getting, refreshing and issuing
 * client-only OAuth tokens, checking the app version, and the password and details recovery
 * endpoints. Token methods post form data to the authorization server's token endpoint and pass no
 * headers, because the client identity travels in the form body. Every other method builds a
 * bearer header from BaseService and posts a JSON body to a path under the REST base. Each method
 * returns the REST service's result as it comes back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models;
using Renroren.Models.Authentication;

namespace Renroren.Services
{
	public class AuthenticationService : BaseService, IAuthenticationService
	{
        /// <summary>
        /// Each token method sets this to the same token endpoint just before posting, so it never
        /// holds a different value between calls.
        /// </summary>
        private string LoginUrl;

        /// <summary>
        /// Compile-time constants joined to the inherited REST base, which already ends with a
        /// slash, so each is a complete endpoint address.
        /// </summary>
        private const string ForgotPasswordUrl = BaseServiceUrl + "v2/renroren/forgottenpasswordtokens";
        private const string ForgotDetailsUrl = BaseServiceUrl + "v2/renroren/forgottendetails";
        /// <summary>
        /// These three OTP endpoints all accept the same ResetPasswordNewRequest type, so one
        /// request object can be filled in and reused across them.
        /// </summary>
        private const string ResetPasswordDetailsUrl = BaseServiceUrl + "v2/renroren/forgottenotptokens/sendOTP";
        private const string ResetPassworOtpUrl = BaseServiceUrl + "v2/renroren/forgottenotptokens/validateOTP";
        private const string ResetPassworNewUrl= BaseServiceUrl + "v2/renroren/forgottenotptokens/resetPassword";

        /// <summary>
        /// All traffic goes through this transport; the class keeps no response state of its own.
        /// </summary>
        private readonly IRestService restService;

        public AuthenticationService(IRestService restService)
		{
            this.restService = restService;
        }

        public async Task<CheckApplicationVersionResponse> CheckApplicationVersion(string accessToken, CheckApplicationVersionRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // The user id is placed in the path as well as sent in the JSON body.
            var url = $"{BaseServiceUrl}v2/renroren/users/{request.UserId}/login/version";

            var response = await restService.PostJsonAsync<CheckApplicationVersionResponse, CheckApplicationVersionRequest>(url, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<LoginResponse> LoginAsync(string username, string password, bool isRedirectionToHybridUpgradeRequired)
        {
            // Password grant: the client fields and grant type go as form data, while the user's
            // credentials are passed separately as parameters through PostFormAndParametersAsync.
            var formData = new Dictionary<string, object>
            {
                { "client_id", "YOUR_CLIENT_ID" },
                { "client_secret", "YOUR_CLIENT_SECRET" },
                { "grant_type", "password" }
            };

            var parameters = new Dictionary<string, object>
            {
                { "username", username },
                { "password", password }
            };

            // Token calls use the authorization server base, not the REST base the other endpoints
            // use.
            LoginUrl = $"{BaseServiceHybrisUpgradeUrl}oauth/token";

            var response = await restService.PostFormAndParametersAsync<LoginResponse>(LoginUrl, formData, parameters, null).ConfigureAwait(false);

            return response;
        }

        public async Task<LoginResponse> RefreshAccessTokenAsync(string refreshToken, bool isRedirectionToHybridUpgradeRequired)
        {
            // Refresh grant: unlike login, the refresh token sits in the same dictionary as the
            // client fields and goes through PostParametersAsync.
            var formData = new Dictionary<string, object>
            {
                { "client_id", "YOUR_CLIENT_ID" },
                { "client_secret", "YOUR_CLIENT_SECRET" },
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken }
            };

            LoginUrl = $"{BaseServiceHybrisUpgradeUrl}oauth/token";

            var response = await restService.PostParametersAsync<LoginResponse>(LoginUrl, formData, null).ConfigureAwait(false);

            return response;
        }

        public async Task<LoginResponse> GetTemporaryAccessTokenAsync(bool isRedirectionToHybridUpgradeRequired)
        {
            // Client-credentials grant carries no user data, only the client identity, so the
            // token it returns is not tied to any user.
            var formData = new Dictionary<string, object>
            {
                { "client_id", "YOUR_CLIENT_ID" },
                { "client_secret", "YOUR_CLIENT_SECRET" },
                { "grant_type", "client_credentials" }
            };

            LoginUrl = $"{BaseServiceHybrisUpgradeUrl}oauth/token";

            var response = await restService.PostParametersAsync<LoginResponse>(LoginUrl, formData, null).ConfigureAwait(false);

            return response;
        }

        public async Task<bool> SendResetPasswordAsync(string accessToken, string emailAddress)
        {
            // The email address is sent in the request's UserId field.
            var request = new ForgotPasswordRequest { UserId = emailAddress };

            var headers = GetAuthorizationHeader(accessToken);

            var response = await restService.PostJsonAsync<ForgotPasswordResponse, ForgotPasswordRequest>(ForgotPasswordUrl, request, headers).ConfigureAwait(false);

            return response == null;
        }

        public async Task<ForgotDetailsResponse> SendForgotDetailsAsync(string accessToken, ForgotDetailsRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await restService.PostJsonAsync<ForgotDetailsResponse, ForgotDetailsRequest>(ForgotDetailsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<ResetPasswordDetailsResponse> ResetPasswordDetailsAsync(string accessToken, ResetPasswordNewRequest request)
        {
            // Like the two OTP methods below, this forwards the caller's request unchanged; only
            // the target endpoint and response type differ.
            var headers = GetAuthorizationHeader(accessToken);

            var response = await restService.PostJsonAsync<ResetPasswordDetailsResponse, ResetPasswordNewRequest>(ResetPasswordDetailsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<ResetPasswordOtpResponse> ResetPasswordOtpAsync(string accessToken, ResetPasswordNewRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await restService.PostJsonAsync<ResetPasswordOtpResponse, ResetPasswordNewRequest>(ResetPassworOtpUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<ResetPasswordNewResponse> ResetPasswordNewAsync(string accessToken, ResetPasswordNewRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await restService.PostJsonAsync<ResetPasswordNewResponse, ResetPasswordNewRequest>(ResetPassworNewUrl, request, headers).ConfigureAwait(false);

            return response;
        }
    }
}
