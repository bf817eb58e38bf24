/*
 * Fetches topics and titles with neither an access token nor any filter argument.
 */
using System.Threading.Tasks;
using Renroren.Models;

namespace Renroren.Services
{
    public interface ILookupService
    {
        Task<TopicsResponse> GetTopicsAsync();

        Task<TitlesResponse> GetTitlesAsync();
    }
}
