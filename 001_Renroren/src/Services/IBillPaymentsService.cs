/*
 * Token-taking counterpart of IBillPaymentsManager. Each method takes the access token first, then
 * the same request type, and returns the same response type. No method takes a cache duration or
 * cache key.
 */
using System.Threading.Tasks;
using Renroren.Models.BillPayment;

namespace Renroren.Services
{
	public interface IBillPaymentsService
	{
		Task<GetBillPaymentsResponse> FetchBillPayServicesAsync(string accessToken, GetBillPaymentsRequest request);
		Task<GetServiceByTypeResponse> FetchServiceByTypeAsync(string accessToken, GetServiceRequest request);
		Task<VerifyUtilityDetailsResponse> VerifyUtilityDetailsAsync(string accessToken, VerifyUtilityDetailsRequest request);
		Task<SaveBillDetailsResponse> SaveBillDetailsAsync(string accessToken, SaveBillRequest request);
		Task<GetHistoryResponse> GetHistoryAsync(string accessToken, GetOrderRequest request);
		/// <summary>
		/// Order details and confirmation return the same UtilityOrderDetailsResponse although
		/// their request types differ.
		/// </summary>
		Task<UtilityOrderDetailsResponse> GetUtilityOrderDetailsAsync(string accessToken, UtilityOrderDetailsRequest request);
		Task<UtilityOrderDetailsResponse> GetUtilityOrderConfirmationAsync(string accessToken, UtilityOrderConfirmationRequest request);
		Task<InitiatePaymentResponse> InitiatePaymentAsync(string accessToken, InitiatePaymentRequest request);
	}
}
