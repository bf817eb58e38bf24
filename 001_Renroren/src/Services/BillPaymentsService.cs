/*
 * Sends authenticated JSON posts for utility bill payments: listing services and services by type,
 * order history, verifying and saving biller details, starting a payment, and reading order
 * confirmation and details. Every method follows the same shape: build a bearer header from the
 * caller's token, post the caller's request to a fixed endpoint, and return the deserialized
 * response without checking it. The only field is the injected REST transport, so calls share no
 * state and can be made in any order the server accepts.
 */
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models.BillPayment;
using Renroren.Services;

namespace Renroren.Services
{
    public class BillPaymentsService : BaseService, IBillPaymentsService
    {
        /// <summary>
        /// Injected transport that performs every post in this class.
        /// </summary>
        private readonly IRestService _restService;

        /// <summary>
        /// Each endpoint is the inherited REST base plus a utilityPayment path, joined at compile
        /// time.
        /// </summary>
        private const string FetchBillPayServicesUrl = BaseServiceUrl + "v2/renroren/utilityPayment/fetchBillPayServices";
        private const string FetchServicesByTypeUrl = BaseServiceUrl + "v2/renroren/utilityPayment/fetchServiceByType";
        private const string UserUtilityOrderHistoryUrl = BaseServiceUrl + "v2/renroren/utilityPayment/userUtilityOrderHistory";
        private const string VerifyUtilityDetailsUrl = BaseServiceUrl + "v2/renroren/utilityPayment/verifyUtilityDetails";
        private const string SaveUserBillerDetailsUrl = BaseServiceUrl + "v2/renroren/utilityPayment/saveUserBillerDetails";
        private const string InitiatePaymentUrl = BaseServiceUrl + "v2/renroren/utilityPayment/initiatePayment";
        /// <summary>
        /// The confirmation and details endpoints are read into the same
        /// UtilityOrderDetailsResponse type.
        /// </summary>
        private const string UtilityOrderConfirmationUrl = BaseServiceUrl + "v2/renroren/utilityPayment/utilityOrderConfirmation";
        private const string UtilityOrderDetailsUrl = BaseServiceUrl + "v2/renroren/utilityPayment/utilityOrderDetails";

        /// <summary>
        /// The transport is stored as given; nothing is called until a method runs.
        /// </summary>
        public BillPaymentsService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<GetBillPaymentsResponse> FetchBillPayServicesAsync(string accessToken, GetBillPaymentsRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // Returns whatever the transport produces for this response type, with no status or
            // null check here.
            var response = await _restService.PostJsonAsync<GetBillPaymentsResponse, GetBillPaymentsRequest>(FetchBillPayServicesUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<GetHistoryResponse> GetHistoryAsync(string accessToken, GetOrderRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // History uses the GetOrderRequest type as its body and posts to the
            // userUtilityOrderHistory endpoint.
            var response = await _restService.PostJsonAsync<GetHistoryResponse, GetOrderRequest>(UserUtilityOrderHistoryUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<VerifyUtilityDetailsResponse> VerifyUtilityDetailsAsync(string accessToken, VerifyUtilityDetailsRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<VerifyUtilityDetailsResponse, VerifyUtilityDetailsRequest>(VerifyUtilityDetailsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<SaveBillDetailsResponse> SaveBillDetailsAsync(string accessToken, SaveBillRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // Posts SaveBillRequest to the saveUserBillerDetails endpoint.
            var response = await _restService.PostJsonAsync<SaveBillDetailsResponse, SaveBillRequest>(SaveUserBillerDetailsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<InitiatePaymentResponse> InitiatePaymentAsync(string accessToken, InitiatePaymentRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // Posts InitiatePaymentRequest to the initiatePayment endpoint and returns the result
            // unchanged.
            var response = await _restService.PostJsonAsync<InitiatePaymentResponse, InitiatePaymentRequest>(InitiatePaymentUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<GetServiceByTypeResponse> FetchServiceByTypeAsync(string accessToken, GetServiceRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<GetServiceByTypeResponse, GetServiceRequest>(FetchServicesByTypeUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<UtilityOrderDetailsResponse> GetUtilityOrderConfirmationAsync(string accessToken, UtilityOrderConfirmationRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // Differs from GetUtilityOrderDetailsAsync only in request type and endpoint; both
            // return UtilityOrderDetailsResponse.
            var response = await _restService.PostJsonAsync<UtilityOrderDetailsResponse, UtilityOrderConfirmationRequest>(UtilityOrderConfirmationUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<UtilityOrderDetailsResponse> GetUtilityOrderDetailsAsync(string accessToken, UtilityOrderDetailsRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<UtilityOrderDetailsResponse, UtilityOrderDetailsRequest>(UtilityOrderDetailsUrl, request, headers).ConfigureAwait(false);

            return response;
        }
    }
}
