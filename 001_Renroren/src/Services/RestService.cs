/*
 * Turns typed service calls into HTTP requests: a GET with a query string, a JSON POST, or
 * form-encoded POSTs, all sent through SendAsync. SendAsync adds the headers, sends through the
 * injected client and maps the answer. A success body is deserialized into the response type, and
 * a blank one gives the default. An error body that is a JSON object is mapped too, unless it
 * holds an errors array the response type has no property for; then its messages are thrown as an
 * HttpRequestException, and any other error body throws with the status and text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Renroren.Interfaces;

namespace Renroren.Services
{
    /// <summary>
    /// Sends the services' calls through the app's HTTP client and reads the JSON answers.
    /// </summary>
    public class RestService : IRestService
    {
        /// <summary>
        /// DateParseHandling.None keeps date-like text as plain strings when it is read into string
        /// properties or JTokens, rather than converting it.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        };

        /// <summary>
        /// Shared by every call, and this class never disposes it.
        /// </summary>
        private readonly IModernHttpClient _httpClient;

        public RestService(IModernHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<TResponse> GetAsync<TResponse>(string url, IDictionary<string, object> parameters, IDictionary<string, string> headers)
        {
            // Parameters go into the query string, and a GET sends no body.
            var request = new HttpRequestMessage(HttpMethod.Get, AppendQuery(url, parameters));

            return await SendAsync<TResponse>(request, headers).ConfigureAwait(false);
        }

        public async Task<TResponse> PostJsonAsync<TResponse, TRequest>(string url, TRequest request, IDictionary<string, string> headers)
        {
            // Serialized with the shared settings, so null properties are written as null unless
            // the model marks them NullValueHandling.Ignore.
            var message = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(request, SerializerSettings), Encoding.UTF8, "application/json")
            };

            return await SendAsync<TResponse>(message, headers).ConfigureAwait(false);
        }

        public async Task<TResponse> PostParametersAsync<TResponse>(string url, IDictionary<string, object> parameters, IDictionary<string, string> headers)
        {
            // Parameters become an x-www-form-urlencoded body, with values formatted in the
            // invariant culture, so 1.5 stays "1.5" whatever the device locale.
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(ToPairs(parameters))
            };

            return await SendAsync<TResponse>(request, headers).ConfigureAwait(false);
        }

        public async Task<TResponse> PostFormAndParametersAsync<TResponse>(string url, IDictionary<string, object> formData, IDictionary<string, object> parameters, IDictionary<string, string> headers)
        {
            // Parameters go on the URL and formData becomes the encoded body; either may be null,
            // which yields no query or an empty form.
            var request = new HttpRequestMessage(HttpMethod.Post, AppendQuery(url, parameters))
            {
                Content = new FormUrlEncodedContent(ToPairs(formData))
            };

            return await SendAsync<TResponse>(request, headers).ConfigureAwait(false);
        }

        private async Task<TResponse> SendAsync<TResponse>(HttpRequestMessage request, IDictionary<string, string> headers)
        {
            // Every request asks for JSON, whatever headers the caller adds.
            request.Headers.Accept.ParseAdd("application/json");

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Values such as a bearer token pass without parsing. The result is ignored,
                    // so a header this collection refuses, such as Content-Type, is skipped
                    // without error.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            // The using blocks dispose the request and the response after the body is read, on the
            // returning and throwing paths alike.
            using (request)
            using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                // A response with no content object is handled like an empty body.
                var body = response.Content == null
                    ? string.Empty
                    : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // A success with a blank body, for example a 204, gives null for class types
                    // and the type's default for value types.
                    return string.IsNullOrWhiteSpace(body)
                        ? default(TResponse)
                        : JsonConvert.DeserializeObject<TResponse>(body, SerializerSettings);
                }

                // An error body that is not a JSON object, such as HTML, plain text, a JSON array
                // or a blank body, gives null here.
                var error = ParseObject(body);

                if (error == null)
                {
                    // For example, a 502 with body "oops" throws "502 Bad Gateway: oops", while a
                    // blank body gives "502 Bad Gateway:" after Trim.
                    throw new HttpRequestException(
                        $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}".Trim(),
                        null,
                        response.StatusCode);
                }

                // An error list the response type has no place for becomes an exception with the server's message.
                if (error["errors"] is JArray errors && !CanCarryErrors(typeof(TResponse)))
                {
                    // Entries with a missing or empty message are skipped, so
                    // [{message:"A"},{},{message:"B"}] yields "A; B".
                    var messages = errors.Select(e => (string)e["message"]).Where(m => !string.IsNullOrEmpty(m));

                    throw new HttpRequestException(
                        string.Join("; ", messages),
                        null,
                        response.StatusCode);
                }

                // Reached when the body has no errors array or the type has a property for it, so
                // the error status is reported only through the object's own fields, such as a
                // code.
                return error.ToObject<TResponse>(JsonSerializer.Create(SerializerSettings));
            }
        }

        private static JObject ParseObject(string body)
        {
            // A blank body has no object to inspect.
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(body)) { DateParseHandling = DateParseHandling.None })
                {
                    // Valid JSON that is not an object, such as an array or a bare string, becomes
                    // null through the as cast.
                    return JToken.ReadFrom(reader) as JObject;
                }
            }
            catch (JsonReaderException)
            {
                // Malformed JSON is treated like any other non-JSON error body instead of being
                // thrown.
                return null;
            }
        }

        private static bool CanCarryErrors(Type responseType)
        {
            // Asks Json.NET's contract resolver how it would map the type. Arrays, primitives and
            // dictionaries resolve to other contract kinds, give null, and count as unable to
            // carry errors.
            var contract = JsonSerializer.Create(SerializerSettings).ContractResolver.ResolveContract(responseType) as JsonObjectContract;

            // GetClosestMatchProperty falls back to a case-insensitive match, so a property mapped
            // to "Errors" also counts.
            return contract?.Properties.GetClosestMatchProperty("errors") != null;
        }

        private static IEnumerable<KeyValuePair<string, string>> ToPairs(IDictionary<string, object> values)
        {
            if (values == null)
            {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }

            // A null value becomes an empty string, because Convert.ToString returns string.Empty
            // for null; 2.5m becomes "2.5".
            return values.Select(v => new KeyValuePair<string, string>(v.Key, Convert.ToString(v.Value, CultureInfo.InvariantCulture)));
        }

        private static string AppendQuery(string url, IDictionary<string, object> parameters)
        {
            // A null or empty map leaves the URL unchanged, so no stray "?" is added.
            if (parameters == null || parameters.Count == 0)
            {
                return url;
            }

            // Keys and values are percent-escaped, so { q: "a b", n: 2 } becomes "q=a%20b&n=2".
            var query = string.Join("&", ToPairs(parameters).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));

            // Joins with "&" when the URL already has a query, and with "?" otherwise.
            return url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
