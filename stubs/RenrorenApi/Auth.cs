// Stand-in for the retailer's REST API: bearer tokens (issued by the OAuth endpoint) checked on every call that needs one.
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using RenrorenApi.State;

namespace RenrorenApi
{
    public class Caller
    {
        public Token Token { get; set; }

        /// <summary>The signed-in user; null for a client token.</summary>
        public User User { get; set; }
    }

    public static class Auth
    {
        /// <summary>
        /// Checks the bearer token of the request (call under the state lock). With userRequired a client token is refused.
        /// </summary>
        public static Caller Check(HttpContext context, ApiState state, bool userRequired, out IResult error)
        {
            error = null;
            var header = context.Request.Headers.Authorization.ToString();
            var value = header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : string.Empty;

            var token = state.Tokens.FirstOrDefault(t => t.Kind == "access" && t.Value == value);
            if (token == null || token.ExpiresAt <= DateTime.UtcNow)
            {
                error = Http.InvalidToken(value);
                return null;
            }

            var user = token.CustomerId == null ? null : state.FindUserByCustomerId(token.CustomerId);
            if (userRequired && user == null)
            {
                error = Http.Errors(StatusCodes.Status401Unauthorized, "AccessDeniedError", "Access is denied: a signed-in user is required");
                return null;
            }

            return new Caller { Token = token, User = user };
        }

        /// <summary>
        /// Issues an access token (and for a user, unless withRefresh is false, a refresh token) for a client.
        /// </summary>
        public static (Token Access, Token Refresh) Issue(ApiState state, string clientId, string customerId, bool withRefresh = true)
        {
            var access = new Token
            {
                Value = ApiState.NewGuid(),
                Kind = "access",
                ClientId = clientId,
                CustomerId = customerId,
                ExpiresAt = DateTime.UtcNow.AddSeconds(state.Settings.AccessTokenSeconds)
            };
            state.Tokens.Add(access);

            Token refresh = null;
            if (customerId != null && withRefresh)
            {
                refresh = new Token
                {
                    Value = ApiState.NewGuid(),
                    Kind = "refresh",
                    ClientId = clientId,
                    CustomerId = customerId,
                    ExpiresAt = DateTime.UtcNow.AddDays(state.Settings.RefreshTokenDays)
                };
                state.Tokens.Add(refresh);
            }

            return (access, refresh);
        }

        /// <summary>
        /// Ends every token of a user (e.g. after a password reset).
        /// </summary>
        public static void Revoke(ApiState state, string customerId)
        {
            state.Tokens.RemoveAll(t => t.CustomerId == customerId);
        }
    }
}
