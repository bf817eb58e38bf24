/*
 * Fetches two lookup lists, contact-us topics and titles, with plain GET calls that carry no query
 * parameters and no authorization header. Each method returns whatever RestService deserializes,
 * which is null when the body is blank.
 */
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models;

namespace Renroren.Services
{
    /// <summary>
    /// Lookup lists (contact-us topics, titles): public calls, no token.
    /// </summary>
    public class LookupService : BaseService, ILookupService
    {
        private const string TopicsUrl = BaseServiceUrl + "v2/renroren/topics";
        private const string TitlesUrl = BaseServiceUrl + "v2/renroren/titles";

        private readonly IRestService _restService;

        public LookupService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<TopicsResponse> GetTopicsAsync()
        {
            // Passing null parameters and null headers leaves the URL unchanged, so only the JSON
            // Accept header is added.
            var response = await _restService.GetAsync<TopicsResponse>(TopicsUrl, null, null).ConfigureAwait(false);

            return response;
        }

        public async Task<TitlesResponse> GetTitlesAsync()
        {
            var response = await _restService.GetAsync<TitlesResponse>(TitlesUrl, null, null).ConfigureAwait(false);

            return response;
        }
    }
}
