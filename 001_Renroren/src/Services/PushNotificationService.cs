/*
 * Posts push subscription, unsubscription and history requests as JSON without any authorization
 * header, unlike PharmacyService, and returns each deserialized answer unchanged. The three
 * methods are independent, and nothing is kept between calls. Whether a server error comes back as
 * an exception or as a filled response object depends on whether each response type has an errors
 * property, as RestService decides.
 */
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models.PushNotifications;

namespace Renroren.Services
{
    /// <summary>
    /// Push subscriptions and notification history, keyed by the contact: public calls, no token.
    /// </summary>
    public class PushNotificationService : BaseService, IPushNotificationService
    {
        private const string SubscribeUrl = BaseServiceUrl + "v2/renroren/push/subscriptions";
        /// <summary>
        /// Unsubscribing is a POST to a separate remove path rather than a DELETE on the
        /// subscriptions path.
        /// </summary>
        private const string UnSubscribeUrl = BaseServiceUrl + "v2/renroren/push/subscriptions/remove";
        private const string HistoryUrl = BaseServiceUrl + "v2/renroren/push/history";

        private readonly IRestService _restService;

        public PushNotificationService(IRestService restService)
        {
            _restService = restService;
        }

        /// <summary>
        /// With null headers, RestService adds only the JSON Accept header.
        /// </summary>
        public async Task<SubscribeResponse> SubscribeUserForPushAsync(SubscribeRequest subscribeRequest)
        {
            var response = await _restService.PostJsonAsync<SubscribeResponse, SubscribeRequest>(SubscribeUrl, subscribeRequest, null).ConfigureAwait(false);

            return response;
        }

        public async Task<UnSubscribeResponse> UnSubscribeUserForPushAsync(UnSubscribeRequest unSubscribeRequest)
        {
            var response = await _restService.PostJsonAsync<UnSubscribeResponse, UnSubscribeRequest>(UnSubscribeUrl, unSubscribeRequest, null).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// History is read with a POST so that HistoryRequest can travel as a JSON body, because
        /// RestService's GetAsync only takes query parameters.
        /// </summary>
        public async Task<HistoryResponse> NotificationHistoryAsync(HistoryRequest historyRequest)
        {
            var response = await _restService.PostJsonAsync<HistoryResponse, HistoryRequest>(HistoryUrl, historyRequest, null).ConfigureAwait(false);

            return response;
        }
    }
}
