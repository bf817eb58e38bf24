/*
 * Customer lookup, registration and update, each given an access token first. The lookup takes no
 * other argument.
 */
using System.Threading.Tasks;
using Renroren.Models;

namespace Renroren.Services
{
    public interface ICustomerService
    {
        Task<CustomerResponse> GetCustomerDetailsAsync(string accessToken);

        Task<CustomerResponse> RegisterAsync(string accessToken, RegisterCustomerRequest request);

        Task<CustomerResponse> UpdateCustomerAsync(string accessToken, UpdateCustomerRequest request);
    }
}
