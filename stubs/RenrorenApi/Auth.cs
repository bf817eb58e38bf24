// Stand-in for the retailer's REST API: bearer tokens (issued by the OAuth endpoint) checked on every call that needs one.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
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
        /// A call that needs a token: reads the JSON body of a POST (an empty object otherwise), then under the state lock
        /// checks the token (see Check) and answers with the token's error or with what the handler gives for the caller.
        /// </summary>
        public static async Task<IResult> Handle(HttpContext context, ApiState state, bool userRequired, Func<ApiState, Caller, JObject, IResult> handler)
        {
            var body = HttpMethods.IsPost(context.Request.Method) ? await Http.ReadJsonAsync(context) : new JObject();

            lock (state.Sync)
            {
                var caller = Check(context, state, userRequired, out var error);
                return error ?? handler(state, caller, body);
            }
        }

        /// <summary>
        /// A call for the signed-in user (see Handle) answered with the handler's object as JSON.
        /// </summary>
        public static Task<IResult> ForUser(HttpContext context, ApiState state, Func<ApiState, User, JObject, object> handler)
        {
            return Handle(context, state, true, (s, caller, body) => Http.Json(handler(s, caller.User, body)));
        }

        /// <summary>
        /// Issues an access token (and for a user, unless withRefresh is false, a refresh token) for a client.
        /// </summary>
        public static (Token Access, Token Refresh) Issue(ApiState state, string clientId, string customerId, bool withRefresh = true)
        {
            var access = NewToken(state, "access", clientId, customerId, DateTime.UtcNow.AddSeconds(state.Settings.AccessTokenSeconds));
            var refresh = customerId != null && withRefresh
                ? NewToken(state, "refresh", clientId, customerId, DateTime.UtcNow.AddDays(state.Settings.RefreshTokenDays))
                : null;

            return (access, refresh);
        }

        private static Token NewToken(ApiState state, string kind, string clientId, string customerId, DateTime expiresAt)
        {
            var token = new Token { Value = ApiState.NewGuid(), Kind = kind, ClientId = clientId, CustomerId = customerId, ExpiresAt = expiresAt };
            state.Tokens.Add(token);
            return token;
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
