/*
 * Serves store details through the local Akavache cache, with one entry per store id. Text and
 * coordinate searches go straight to the store service after a connectivity check.
 */
using Akavache;
using Renroren.Enumerations;
using Renroren.Helpers;
using Renroren.Services;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Renroren.Models;

namespace Renroren.Managers
{
    public class StoreLocatorManager : BaseManager, IStoreLocatorManager
    {
        private readonly IStoreLocatorService _service;

        public StoreLocatorManager(IUserSettings userSettings, IStoreLocatorService service) : base(userSettings)
        {
            _service = service;
        }

        public async Task<StoreResult> GetStoreDetailAsync(int id)
        {
            const string cacheKeyFormatString = "{0}-{1}";
            // For id 42 the key is "StoreDetail-42", so each store has its own cache entry.
            var cacheKey = string.Format(cacheKeyFormatString, CacheKey.StoreDetail.ToString(), id);
            var result = await BlobCache.LocalMachine.GetOrFetchObject(cacheKey,
                async () =>
                {
                    // This is checked only on a cache miss, and no expiration is passed, so a
                    // cached store is still returned while offline.
                    CheckThrowNotConnectedException();

                    return await _service.GetStoreDetailAsync(id).ConfigureAwait(false);
                }).GetAwaiter();

            // A null result is evicted, so a later call asks the service again.
            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<StoreResult>(cacheKey).GetAwaiter();
            }

            return result;
        }

        public Task<StoreListResult> SearchAsync(string query, int pageNumber, int pageSize)
        {
            // Searches are not cached, so they throw when disconnected, even for a query that was
            // already run.
            CheckThrowNotConnectedException();

            return _service.SearchAsync(query, pageNumber, pageSize);
        }

        public Task<StoreListResult> SearchAsync(double latitude, double longitude, int pageNumber, int pageSize)
        {
            CheckThrowNotConnectedException();

            return _service.SearchAsync(latitude, longitude, pageNumber, pageSize);
        }
    }
}
