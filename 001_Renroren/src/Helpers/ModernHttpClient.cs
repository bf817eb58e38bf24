/*
 * Sends HTTP requests through one HttpClient built over ModernHttpClient's native message handler,
 * behind IModernHttpClient. Each instance owns its client, so every request sent through the same
 * instance shares it.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Renroren.Interfaces;

namespace Renroren.Helpers
{
    /// <summary>
    /// HttpClient over ModernHttpClient's NativeMessageHandler (the native network stack).
    /// </summary>
    public class ModernHttpClient : IModernHttpClient
    {
        private readonly HttpClient _client;

        public ModernHttpClient()
        {
            // Requests running past 60 seconds are cancelled, and HttpClient reports that as a
            // TaskCanceledException.
            _client = new HttpClient(new NativeMessageHandler())
            {
                Timeout = TimeSpan.FromSeconds(60)
            };
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            return _client.SendAsync(request, cancellationToken);
        }
    }
}
