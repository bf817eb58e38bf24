// Stand-in for the retailer's REST API: OAuth tokens (password, client_credentials, refresh_token grants), the app version
// check, reset password by OTP and the forgotten-password / forgotten-details mails.
using System;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class AuthEndpoints
    {
        private const string Rest = "/rest/v2/renroren/";

        public static void Map(WebApplication app)
        {
            app.MapPost("/authorizationserver/oauth/token", Token);
            app.MapPost(Rest + "users/{uid}/login/version", (HttpContext c, ApiState s, string uid) => Auth.Handle(c, s, true, (state, caller, body) => Version(state, body, uid)));
            app.MapPost(Rest + "forgottenotptokens/sendOTP", (HttpContext c, ApiState s) => Auth.Handle(c, s, false, SendOtp));
            app.MapPost(Rest + "forgottenotptokens/validateOTP", (HttpContext c, ApiState s) => Auth.Handle(c, s, false, ValidateOtp));
            app.MapPost(Rest + "forgottenotptokens/resetPassword", (HttpContext c, ApiState s) => Auth.Handle(c, s, false, ResetPassword));
            app.MapPost(Rest + "forgottenpasswordtokens", (HttpContext c, ApiState s) => Auth.Handle(c, s, false, ForgottenPassword));
            app.MapPost(Rest + "forgottendetails", (HttpContext c, ApiState s) => Auth.Handle(c, s, false, ForgottenDetails));
        }

        private static IResult OAuthError(int status, string error, string description)
        {
            return Http.Json(new
            {
                error,
                error_description = description,
                errors = new[] { new { type = ErrorType(error), message = description } }
            }, status);
        }

        /// <summary>
        /// invalid_grant -> InvalidGrantError, as the API names its error types.
        /// </summary>
        private static string ErrorType(string error)
        {
            return string.Concat(error.Split('_').Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1))) + "Error";
        }

        private static object TokenAnswer(Token access, Token refresh)
        {
            return new
            {
                access_token = access.Value,
                token_type = "bearer",
                refresh_token = refresh?.Value,
                expires_in = (int)Math.Max(0, (access.ExpiresAt - DateTime.UtcNow).TotalSeconds),
                scope = access.CustomerId == null ? "basic" : "basic openid"
            };
        }

        private static async System.Threading.Tasks.Task<IResult> Token(HttpContext context, ApiState state)
        {
            var values = await Http.ReadParametersAsync(context);

            lock (state.Sync)
            {
                var clientId = values.Get("client_id");
                var client = state.Clients.FirstOrDefault(c => c.Id == clientId && c.Secret == values.Get("client_secret"));
                if (client == null)
                {
                    return OAuthError(StatusCodes.Status401Unauthorized, "invalid_client", "Bad client credentials");
                }

                switch (values.Get("grant_type"))
                {
                    case "password":
                    {
                        var user = state.FindUserByLogin(values.Get("username"));
                        if (user == null || user.Password != values.Get("password"))
                        {
                            return OAuthError(StatusCodes.Status400BadRequest, "invalid_grant", "Bad credentials");
                        }

                        var (access, refresh) = Auth.Issue(state, client.Id, user.CustomerId);
                        return Http.Json(TokenAnswer(access, refresh));
                    }

                    case "client_credentials":
                    {
                        var (access, _) = Auth.Issue(state, client.Id, null);
                        return Http.Json(TokenAnswer(access, null));
                    }

                    case "refresh_token":
                    {
                        var value = values.Get("refresh_token");
                        var refresh = state.Tokens.FirstOrDefault(t => t.Kind == "refresh" && t.Value == value);
                        if (refresh == null || refresh.ExpiresAt <= DateTime.UtcNow || state.FindUserByCustomerId(refresh.CustomerId) == null)
                        {
                            return OAuthError(StatusCodes.Status400BadRequest, "invalid_grant", "Invalid refresh token: " + value);
                        }

                        var (access, _) = Auth.Issue(state, client.Id, refresh.CustomerId, withRefresh: false);
                        return Http.Json(TokenAnswer(access, refresh));
                    }

                    default:
                        return OAuthError(StatusCodes.Status400BadRequest, "unsupported_grant_type", "Unsupported grant type: " + values.Get("grant_type"));
                }
            }
        }

        private static IResult Version(ApiState state, JObject body, string uid)
        {
            var user = state.FindUserByEmail(uid) ?? state.FindUserByCustomerId(uid);
            if (user == null)
            {
                return Http.Errors(StatusCodes.Status400BadRequest, "UnknownIdentifierError", $"Cannot find user with uid '{uid}'");
            }

            user.AppVersion = body.Str("appVersion");
            user.DeviceToken = body.Str("deviceToken") ?? user.DeviceToken;

            if (IsOlder(user.AppVersion, state.Settings.LatestAppVersion))
            {
                return Http.Json(new
                {
                    result = new
                    {
                        code = "101",
                        message = $"A new version of the app ({state.Settings.LatestAppVersion}) is available. Please update to keep using all features."
                    }
                });
            }

            return Http.Json(new { result = new { code = "0", message = "The app is up to date." } });
        }

        private static bool IsOlder(string version, string latest)
        {
            return System.Version.TryParse(version, out var current)
                && System.Version.TryParse(latest, out var newest)
                && Normalise(current) < Normalise(newest);
        }

        private static Version Normalise(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
        }

        private static object OtpAnswer(string code, string title, string message, object data = null)
        {
            return new { responseCode = code, errorTitle = title, message, data };
        }

        private static IResult AccountNotFound()
        {
            return Http.Json(OtpAnswer("999", "Account not found", "We could not find an account with these details."));
        }

        private static IResult TooManyAttempts()
        {
            return Http.Json(OtpAnswer("333", "Too many attempts", "Too many incorrect attempts. Please request a new OTP."));
        }

        private static string MaskCell(string cell)
        {
            var digits = Http.Digits(cell);
            return digits.Length <= 3 ? digits : new string('*', digits.Length - 3) + digits.Substring(digits.Length - 3);
        }

        /// <summary>
        /// sendOTP: "0" sent; "999" no account for these details; "555" ClubCard/ID known but not registered online;
        /// "444" no cell number on the account; "333" too many OTPs for this session.
        /// </summary>
        private static IResult SendOtp(ApiState state, Caller caller, JObject body)
        {
            var input = body.Str("id")?.Trim();
            var sessionId = body.Str("sessionId");
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(sessionId))
            {
                return Http.Json(OtpAnswer("999", "Reset password", "Please provide your email address, ClubCard number or ID number."));
            }

            var user = state.FindUserByLogin(input);
            if (user == null)
            {
                var digits = Http.Digits(input);
                var knownCard = digits.Length > 0 && state.ClubCards.Any(c => c.Number == digits || c.HolderIdNumber == digits);
                return knownCard
                    ? Http.Json(OtpAnswer("555", "Not registered", "These details are not linked to an online account. Please register first."))
                    : AccountNotFound();
            }

            if (string.IsNullOrWhiteSpace(user.CellNumber))
            {
                return Http.Json(OtpAnswer("444", "No cell number", "There is no cell number on your account. Please contact us to reset your password."));
            }

            var otp = state.Otps.FirstOrDefault(o => o.SessionId == sessionId);
            if (otp != null && otp.CustomerId != user.CustomerId)
            {
                return Http.Json(OtpAnswer("999", "Reset password", "This reset session belongs to other details. Please start again."));
            }

            if (otp != null && otp.Sends >= state.Settings.OtpMaxSends)
            {
                return Http.Json(OtpAnswer("333", "Too many requests", "You have requested too many OTPs. Please try again later."));
            }

            if (otp == null)
            {
                otp = new Otp { SessionId = sessionId, Input = input, CustomerId = user.CustomerId };
                state.Otps.Add(otp);
            }

            otp.Code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            otp.ExpiresAt = DateTime.UtcNow.AddSeconds(state.Settings.OtpSeconds);
            otp.Sends++;
            otp.FailedAttempts = 0;
            otp.Validated = false;

            state.Outbox.Add(new OutboxMessage
            {
                Channel = "sms",
                To = user.CellNumber,
                Text = $"Your Renroren password reset OTP is {otp.Code}. It expires in {state.Settings.OtpSeconds / 60} minutes.",
                Code = otp.Code
            });

            return Http.Json(OtpAnswer("0", null, "An OTP has been sent to your cell number.", new { id = user.Email, mobile = MaskCell(user.CellNumber) }));
        }

        /// <summary>
        /// validateOTP: "0" valid; "111" wrong OTP; "222" expired; "333" too many wrong attempts; "444" no OTP for these
        /// details; "999" unknown account.
        /// </summary>
        private static IResult ValidateOtp(ApiState state, Caller caller, JObject body)
        {
            var user = state.FindUserByLogin(body.Str("id"));
            if (user == null)
            {
                return AccountNotFound();
            }

            var otp = state.Otps.FirstOrDefault(o => o.SessionId == body.Str("sessionId") && o.CustomerId == user.CustomerId && !o.Used);
            if (otp == null)
            {
                return Http.Json(OtpAnswer("444", "No OTP", "No OTP was requested for these details. Please request a new OTP."));
            }

            if (otp.FailedAttempts >= state.Settings.OtpMaxAttempts)
            {
                return TooManyAttempts();
            }

            if (otp.ExpiresAt <= DateTime.UtcNow)
            {
                return Http.Json(OtpAnswer("222", "OTP expired", "The OTP has expired. Please request a new OTP."));
            }

            if (otp.Code != body.Str("otp")?.Trim())
            {
                otp.FailedAttempts++;
                return otp.FailedAttempts >= state.Settings.OtpMaxAttempts
                    ? TooManyAttempts()
                    : Http.Json(OtpAnswer("111", "Incorrect OTP", "The OTP you entered is incorrect."));
            }

            otp.Validated = true;
            return Http.Json(OtpAnswer("0", null, "OTP verified."));
        }

        /// <summary>
        /// resetPassword: "0" password set; "333" the OTP session is no longer valid (start again); "444" the password
        /// does not meet the rules; "999" unknown account.
        /// </summary>
        private static IResult ResetPassword(ApiState state, Caller caller, JObject body)
        {
            var user = state.FindUserByLogin(body.Str("id"));
            if (user == null)
            {
                return AccountNotFound();
            }

            var otp = state.Otps.FirstOrDefault(o => o.SessionId == body.Str("sessionId") && o.CustomerId == user.CustomerId);
            if (otp == null || otp.Used || !otp.Validated || otp.Code != body.Str("otp")?.Trim()
                || otp.ExpiresAt.AddSeconds(state.Settings.OtpSeconds) <= DateTime.UtcNow)
            {
                return Http.Json(OtpAnswer("333", "Session expired", "Your reset session has expired. Please start again."));
            }

            var password = body.Str("password") ?? string.Empty;
            if (password.Length < 8 || !password.Any(char.IsUpper) || !password.Any(char.IsLower) || !password.Any(char.IsDigit)
                || !password.All(char.IsLetterOrDigit))
            {
                return Http.Json(OtpAnswer("444", "Invalid password", "The password must have 8 or more letters and digits, with an upper-case letter, a lower-case letter and a digit."));
            }

            user.Password = password;
            otp.Used = true;
            Auth.Revoke(state, user.CustomerId);

            return Http.Json(OtpAnswer("0", null, "Your password has been reset. You can now sign in with your new password."));
        }

        private static IResult ForgottenPassword(ApiState state, Caller caller, JObject body)
        {
            var user = state.FindUserByLogin(body.Str("userId"));
            if (user == null)
            {
                return Http.Errors(StatusCodes.Status400BadRequest, "UnknownIdentifierError", $"Cannot find user with uid '{body.Str("userId")}'");
            }

            var link = "https://retailer.example/login/pw/change?token=" + ApiState.NewGuid();
            // No mail is sent here: the message goes only to the in-memory outbox, with the link
            // in Code.
            state.Outbox.Add(new OutboxMessage { Channel = "email", To = user.Email, Text = "Reset your password: " + link, Code = link });

            return Results.Accepted();
        }

        private static IResult ForgottenDetails(ApiState state, Caller caller, JObject body)
        {
            var user = state.FindUserByLogin(body.Str("emailAddress"))
                ?? state.FindUserByLogin(body.Str("clubCardNumber"))
                ?? state.FindUserByLogin(body.Str("residentNumber"));

            if (user != null)
            {
                // No mail is sent here either; the username goes only to the outbox, with the
                // address in Code.
                state.Outbox.Add(new OutboxMessage { Channel = "email", To = user.Email, Text = "Your Renroren username is " + user.Email, Code = user.Email });
            }

            return Http.Json(new { });
        }
    }
}
