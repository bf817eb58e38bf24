using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Renroren.Interfaces
{
    /// <summary>
    /// The app's HTTP client (over the platform's native network stack).
    /// </summary>
    public interface IModernHttpClient
    {
        /// <summary>
        /// The token defaults to none, so a call made without one cannot be cancelled.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default);
    }
}
