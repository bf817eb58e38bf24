/*
 * Forwards push subscribe and unsubscribe requests to the push service after a connectivity check.
 * Notification history goes through the local Akavache cache, and the service is called only when
 * the entry is missing or has expired.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Models.PushNotifications;
using Renroren.Services;

namespace Renroren.Managers
{
    public class PushNotificationManager : BaseManager, IPushNotificationManager
    {
        private readonly IPushNotificationService _pushNotificationService;

        public PushNotificationManager(
            IPushNotificationService pushNotificationService,
            IUserSettings userSettings) : base(userSettings)
        {
            _pushNotificationService = pushNotificationService;
        }

        public async Task<SubscribeResponse> SubscribeUserForPushAsync(SubscribeRequest subscribeRequest)
        {
            // Throws before any service call when not connected, so a subscription change is never
            // sent offline.
            CheckThrowNotConnectedException();
            return await _pushNotificationService.SubscribeUserForPushAsync(subscribeRequest).ConfigureAwait(false);
        }


        public async Task<UnSubscribeResponse> UnSubscribeUserForPushAsync(UnSubscribeRequest unSubscribeRequest)
        {
            CheckThrowNotConnectedException();
            return await _pushNotificationService.UnSubscribeUserForPushAsync(unSubscribeRequest).ConfigureAwait(false);
        }

        public async Task<HistoryResponse> NotificationHistoryAsync(HistoryRequest historyRequest,
            int cachedTimeInHours)
        {
            // The key is the same for every historyRequest, so until the entry expires any request
            // gets the first cached response. For example, with cachedTimeInHours 2 the entry
            // expires two hours from now.
            var request = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.NotificationHistory.ToString(),
                    async () =>
                    {
                        // This runs only on a cache miss, so cached history is still returned
                        // while offline.
                        CheckThrowNotConnectedException();

                        if (await GetAccessTokenAsync(false).ConfigureAwait(false) == null)
                        {
                            throw new NotLoggedInException();
                        }

                        return await _pushNotificationService.NotificationHistoryAsync(historyRequest)
                            .ConfigureAwait(false);
                    },
                    DateTimeOffset.Now.AddHours(cachedTimeInHours))
                .GetAwaiter();

            // A null fetch result is evicted, so the next call fetches again instead of reading
            // the stored null back.
            if (request == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<HistoryResponse>(CacheKey.NotificationHistory.ToString())
                    .GetAwaiter();
            }

            return request;
        }
    }
}
