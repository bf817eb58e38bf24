/*
 * Reads, registers and updates the customer record through authenticated calls. Details come from
 * a GET on the current-user address; an update posts JSON to that same address, and registration
 * posts to the users collection. Each method builds a bearer header and returns the REST service's
 * result unchanged.
 */
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models;

namespace Renroren.Services
{
    public class CustomerService : BaseService, ICustomerService
    {
        private const string CustomerUrl = BaseServiceUrl + "v2/renroren/users";
        /// <summary>
        /// Used both to read and to update, told apart by GET versus POST.
        /// </summary>
        private const string CurrentCustomerUrl = BaseServiceUrl + "v2/renroren/users/current";

        private readonly IRestService restService;

        public CustomerService(IRestService restService)
        {
            this.restService = restService;
        }

        public async Task<CustomerResponse> GetCustomerDetailsAsync(string accessToken)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // The only GET here: no value is passed in the second argument, only the bearer
            // header.
            var response = await restService.GetAsync<CustomerResponse>(CurrentCustomerUrl, null, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<CustomerResponse> RegisterAsync(string accessToken, RegisterCustomerRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // Registration posts to the collection address rather than the current-user one.
            var response = await restService.PostJsonAsync<CustomerResponse, RegisterCustomerRequest>(CustomerUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<CustomerResponse> UpdateCustomerAsync(string accessToken, UpdateCustomerRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await restService.PostJsonAsync<CustomerResponse, UpdateCustomerRequest>(CurrentCustomerUrl, request, headers).ConfigureAwait(false);

            return response;
        }
    }
}
