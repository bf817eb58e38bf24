/*
 * Customer registration, detail lookup and update, with no access token argument. ICustomerService
 * declares the same three calls, each taking one.
 */
using System.Threading.Tasks;
using Renroren.Models;

namespace Renroren.Managers
{
    public interface ICustomerManager
	{
		Task<CustomerResponse> RegisterAsync(RegisterCustomerRequest request);

        Task<CustomerResponse> GetCustomerDetailsAsync();

        Task<CustomerResponse> UpdateCustomerAsync(UpdateCustomerRequest request);
    }
}
