// Stand-in for the retailer's REST API: reading requests and writing JSON answers the way the real API shapes them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenrorenApi
{
    public static class Http
    {
        public static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public const string MediaUrl = "https://retailer.example/media/";

        /// <summary>
        /// The base address (scheme://host:port) the current request came to; set for each request by MediaEndpoints.
        /// </summary>
        public static readonly AsyncLocal<string> RequestBase = new AsyncLocal<string>();

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// A JSON answer; null fields are left out, as the API does, and media URLs point at the address the request came to.
        /// </summary>
        public static IResult Json(object value, int status = StatusCodes.Status200OK)
        {
            var json = JsonConvert.SerializeObject(value, Settings);
            if (RequestBase.Value != null)
            {
                json = json.Replace(MediaUrl, RequestBase.Value + "/media/");
            }

            return Results.Content(json, "application/json", Encoding.UTF8, status);
        }

        /// <summary>
        /// The API's error shape: {"errors":[{"type":..,"message":..}]}.
        /// </summary>
        public static IResult Errors(int status, string type, string message)
        {
            return Json(new { errors = new[] { new { type, message } } }, status);
        }

        public static IResult InvalidToken(string token)
        {
            return Errors(StatusCodes.Status401Unauthorized, "InvalidTokenError", "Invalid access token: " + token);
        }

        /// <summary>
        /// The JSON body of the request (an empty object when there is none).
        /// </summary>
        public static async Task<JObject> ReadJsonAsync(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                var text = await reader.ReadToEndAsync();
                if (string.IsNullOrWhiteSpace(text))
                {
                    return new JObject();
                }

                using (var json = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    return JToken.ReadFrom(json) as JObject ?? new JObject();
                }
            }
        }

        /// <summary>
        /// Query string and form fields of the request, merged.
        /// </summary>
        public static async Task<Dictionary<string, string>> ReadParametersAsync(HttpContext context)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var pair in context.Request.Query)
            {
                values[pair.Key] = pair.Value.ToString();
            }

            if (context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync();
                foreach (var pair in form)
                {
                    values[pair.Key] = pair.Value.ToString();
                }
            }

            return values;
        }

        public static string Str(this JToken token, string path)
        {
            var value = token?.SelectToken(path);
            return value == null || value.Type == JTokenType.Null ? null : value.ToString();
        }

        public static bool Bool(this JToken token, string path)
        {
            var value = token?.SelectToken(path);
            if (value == null || value.Type == JTokenType.Null)
            {
                return false;
            }

            return value.Type == JTokenType.Boolean ? value.Value<bool>() : bool.TryParse(value.ToString(), out var result) && result;
        }

        public static string Get(this IDictionary<string, string> values, string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// The digits of a text, in order (empty for null).
        /// </summary>
        public static string Digits(string text)
        {
            return new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        public static bool TryParseAmount(string text, out decimal amount)
        {
            return decimal.TryParse((text ?? string.Empty).Replace(",", ".").Trim(), NumberStyles.Number, Invariant, out amount);
        }

        public static string Money(decimal amount)
        {
            return amount.ToString("0.00", Invariant);
        }

        public static string Rand(decimal amount)
        {
            return "R" + Money(amount);
        }

        public static string Date(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", Invariant);
        }

        public static string DateTimeText(DateTime date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:ss", Invariant);
        }
    }
}
