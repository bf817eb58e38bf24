/*
 * Wraps a bill-payments service with connectivity and login checks, and puts Akavache's
 * local-machine blob cache in front of the read calls. Each remote call first checks connectivity,
 * then gets an access token from the base class, throws NotLoggedInException if the token is null,
 * and passes the token and request to the service. Read methods go through GetOrFetchObject, so a
 * cached, unexpired entry is returned without touching the network, and a null result is removed
 * from the cache. Saving, confirmation and payment initiation skip the cache.
 */
using System;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Models.BillPayment;
using Renroren.Services;

namespace Renroren.Managers
{
    public class BillPaymentsManager : BaseManager, IBillPaymentsManager
    {
        readonly IBillPaymentsService _billPaymentsService;
        public BillPaymentsManager(IBillPaymentsService billPaymentsService, IUserSettings userSettings) : base(userSettings)
        {
            _billPaymentsService = billPaymentsService;
        }
        /// <summary>
        /// The entry uses one fixed key whatever the request holds, so different requests share it
        /// until it expires; with cachedTimeInHours = 24 it expires 24 hours after this call.
        /// </summary>
        public async Task<GetBillPaymentsResponse> FetchBillPayServicesAsync(GetBillPaymentsRequest request, int cachedTimeInHours)
        {
            var response = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.FetchBillPayServices.ToString(), async () => {
                // These checks sit inside the fetch lambda, so they run only on a cache miss; a
                // cache hit succeeds even when offline or logged out.
                CheckThrowNotConnectedException();
                var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
                if(tokenResult == null)
					throw new NotLoggedInException();
                return await _billPaymentsService.FetchBillPayServicesAsync(tokenResult, request).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            // Removing the null result stops a stored null from being returned until expiry, so
            // the next call fetches again.
            if (response == null) await BlobCache.LocalMachine.InvalidateObject<GetBillPaymentsResponse>(CacheKey.FetchBillPayServices.ToString());

            return response;
        }
        public async Task<GetServiceByTypeResponse> FetchServiceByTypeAsync(GetServiceRequest request, string cacheKey)
        {
			var response = await BlobCache.LocalMachine.GetOrFetchObject(cacheKey, async () => {
				CheckThrowNotConnectedException();
				var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
				if (tokenResult == null) throw new NotLoggedInException();
				return await _billPaymentsService.FetchServiceByTypeAsync(tokenResult, request).ConfigureAwait(false);
			}, DateTimeOffset.Now.AddHours(1));

			// This clears every cached GetServiceByTypeResponse, not just the entry under
			// cacheKey.
			if (response == null) await BlobCache.LocalMachine.InvalidateAllObjects<GetServiceByTypeResponse>();

			return response;
		}

        public async Task<VerifyUtilityDetailsResponse> VerifyUtilityDetailsAsync(VerifyUtilityDetailsRequest request, string cacheKey)
		{
			// Unlike the other cached reads, the caller supplies the key, so the caller decides
			// which requests share an entry.
			var response = await BlobCache.LocalMachine.GetOrFetchObject(cacheKey, async () => {
				CheckThrowNotConnectedException();
				var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
				if (tokenResult == null) throw new NotLoggedInException();
				return await _billPaymentsService.VerifyUtilityDetailsAsync(tokenResult, request).ConfigureAwait(false);
			}, DateTimeOffset.Now.AddHours(0));

			if (response == null) await BlobCache.LocalMachine.InvalidateAllObjects<VerifyUtilityDetailsResponse>();

			return response;
		}

		/// <summary>
		/// Saving is never cached; every call needs a connection and a token.
		/// </summary>
		public async Task<SaveBillDetailsResponse> SaveBillDetailsAsync(SaveBillRequest request)
		{
			CheckThrowNotConnectedException();
			var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
			if (tokenResult == null) throw new NotLoggedInException();
			return await _billPaymentsService.SaveBillDetailsAsync(tokenResult, request).ConfigureAwait(false);
		}

		public async Task<GetHistoryResponse> GetHistoryAsync(GetOrderRequest request)
		{
			// History is cached for one hour under one fixed key, so a different request within
			// that hour gets the earlier result.
			var response = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.FetchBillPaymentHistory.ToString(), async () => {
				CheckThrowNotConnectedException();
				var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
				if (tokenResult == null) throw new NotLoggedInException();
				return await _billPaymentsService.GetHistoryAsync(tokenResult, request).ConfigureAwait(false);
			}, DateTimeOffset.Now.AddHours(1));

			if (response == null) await BlobCache.LocalMachine.InvalidateObject<GetHistoryResponse>(CacheKey.FetchBillPaymentHistory.ToString());

			return response;
		}

        public async Task<UtilityOrderDetailsResponse> GetUtilityOrderDetailsAsync(UtilityOrderDetailsRequest request)
        {
            // The order code itself is the cache key, so each order gets its own one-hour entry.
            var response = await BlobCache.LocalMachine.GetOrFetchObject(request.RenrorenOrderCode, async () => {
                CheckThrowNotConnectedException();
                var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
                if (tokenResult == null) throw new NotLoggedInException();
                return await _billPaymentsService.GetUtilityOrderDetailsAsync(tokenResult, request).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(1));

            if (response == null) await BlobCache.LocalMachine.InvalidateObject<UtilityOrderDetailsResponse>(request.RenrorenOrderCode);

            return response;
        }

		/// <summary>
		/// Confirmation bypasses the cache, so it always reflects the service's current answer.
		/// </summary>
		public async Task<UtilityOrderDetailsResponse> GetUtilityOrderConfirmationAsync(UtilityOrderConfirmationRequest request)
		{
			CheckThrowNotConnectedException();
			var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
			if (tokenResult == null) throw new NotLoggedInException();
			return await _billPaymentsService.GetUtilityOrderConfirmationAsync(tokenResult, request).ConfigureAwait(false);
		}

        /// <summary>
        /// Payment initiation is never cached, so repeating the call sends a new request each time.
        /// </summary>
        public async Task<InitiatePaymentResponse> InitiatePaymentAsync(InitiatePaymentRequest request)
        {
            CheckThrowNotConnectedException();
            var tokenResult = await GetAccessTokenAsync(false).ConfigureAwait(false);
            if (tokenResult == null) 
                throw new NotLoggedInException();
            return await _billPaymentsService.InitiatePaymentAsync(tokenResult, request).ConfigureAwait(false);
        }
    }
}
