/*
 * Wraps the store endpoints as three GET calls through the shared IRestService: a text search, a
 * search by coordinates and one store's details. Every call passes null headers, so no token is
 * sent, and each returns the deserialized reply as it came back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models;

namespace Renroren.Services
{
    /// <summary>
    /// Store search and store details: public calls, no token.
    /// </summary>
    public class StoreLocatorService : BaseService, IStoreLocatorService
    {
        /// <summary>
        /// The detail call appends a store id to this same path, e.g. id 42 gives .../stores/42.
        /// </summary>
        private const string StoresUrl = BaseServiceUrl + "v2/renroren/stores";

        private readonly IRestService _restService;

        public StoreLocatorService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<StoreListResult> SearchAsync(string query, int pageNumber, int pageSize)
        {
            // Both searches use the same paging keys, and pageNumber goes out under the name
            // currentPage.
            var parameters = new Dictionary<string, object>
            {
                { "query", query },
                { "currentPage", pageNumber },
                { "pageSize", pageSize }
            };

            var response = await _restService.GetAsync<StoreListResult>(StoresUrl, parameters, null).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Same path as the text search, with the query key swapped for latitude and longitude.
        /// </summary>
        public async Task<StoreListResult> SearchAsync(double latitude, double longitude, int pageNumber, int pageSize)
        {
            var parameters = new Dictionary<string, object>
            {
                { "latitude", latitude },
                { "longitude", longitude },
                { "currentPage", pageNumber },
                { "pageSize", pageSize }
            };

            var response = await _restService.GetAsync<StoreListResult>(StoresUrl, parameters, null).ConfigureAwait(false);

            return response;
        }

        public async Task<StoreResult> GetStoreDetailAsync(int id)
        {
            var url = $"{StoresUrl}/{id}";

            var response = await _restService.GetAsync<StoreResult>(url, null, null).ConfigureAwait(false);

            return response;
        }
    }
}
