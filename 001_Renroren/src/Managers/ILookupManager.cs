/*
 * Returns topics and titles as DropDownItem lists, whereas ILookupService returns TopicsResponse
 * and TitlesResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Renroren.Models;

namespace Renroren.Managers
{
    public interface ILookupManager
	{
		Task<IList<DropDownItem>> GetTopicsAsync(bool isPharmacyRelated);

        Task<IList<DropDownItem>> GetTitlesAsync();
    }
}
