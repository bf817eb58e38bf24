// Stand-in for ModernHttpClient (NativeMessageHandler): the native network stack is the plain .NET HttpClientHandler.
// Setting: when the environment variable RENROREN_API is set (e.g. http://127.0.0.1:5080), requests addressed to
// https://retailer.example/ are sent to that address instead, path and query kept. Nothing leaves this machine: a request
// for any other host than this machine fails as it would with no network.
// It is read on every request, so a test can point the app at an API started in-process.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        private const string ApiSetting = "RENROREN_API";

        private static readonly Uri RetailerBase = new Uri("https://retailer.example/");

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var api = Environment.GetEnvironmentVariable(ApiSetting);

            if (!string.IsNullOrWhiteSpace(api) && request.RequestUri != null && RetailerBase.IsBaseOf(request.RequestUri))
            {
                request.RequestUri = new Uri(api.Trim().TrimEnd('/') + request.RequestUri.PathAndQuery);
            }

            // Unlike ModernHttpClient, a request for any non-loopback host throws here instead of
            // being sent.
            if (request.RequestUri == null || !request.RequestUri.IsLoopback)
            {
                throw new HttpRequestException($"No network route to {request.RequestUri?.Host}.");
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
