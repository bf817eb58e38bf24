/*
 * Declares the bill-payment operations callers use without passing an access token. Service and
 * type lookups and utility verification take a cache duration or cache key. Saving bills, history,
 * order details, confirmation and payment initiation take only a request. Each method matches one
 * on IBillPaymentsService, which adds an access token.
 */
using System.Threading.Tasks;
using Renroren.Models.BillPayment;
namespace Renroren.Managers
{
	public interface IBillPaymentsManager
	{
		Task<GetBillPaymentsResponse> FetchBillPayServicesAsync(GetBillPaymentsRequest request, int cachedTimeInHours);

		Task<GetServiceByTypeResponse> FetchServiceByTypeAsync(GetServiceRequest request, string cacheKey);

		Task<VerifyUtilityDetailsResponse> VerifyUtilityDetailsAsync(VerifyUtilityDetailsRequest request, string cacheKey);

		/// <summary>
		/// From here on, no method takes a cache duration or cache key.
		/// </summary>
		Task<SaveBillDetailsResponse> SaveBillDetailsAsync(SaveBillRequest request);
		Task<GetHistoryResponse> GetHistoryAsync(GetOrderRequest request);
		Task<UtilityOrderDetailsResponse> GetUtilityOrderDetailsAsync(UtilityOrderDetailsRequest request);
		Task<UtilityOrderDetailsResponse> GetUtilityOrderConfirmationAsync(UtilityOrderConfirmationRequest request);
		Task<InitiatePaymentResponse> InitiatePaymentAsync(InitiatePaymentRequest request);
	}
}
