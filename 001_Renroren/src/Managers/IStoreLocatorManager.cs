/*
 * Store search by free-text query or by coordinates, both paged by page number and size, plus
 * store detail lookup by integer id. IStoreLocatorService declares identical signatures.
 */
using System.Threading.Tasks;
using Renroren.Models;

namespace Renroren.Managers
{
    public interface IStoreLocatorManager
    {
        Task<StoreListResult> SearchAsync(string query, int pageNumber, int pageSize);

        Task<StoreListResult> SearchAsync(double latitude, double longitude, int pageNumber, int pageSize);

        Task<StoreResult> GetStoreDetailAsync(int id);
    }
}
