/*
 * Push subscribe, unsubscribe and notification history. Only the history call adds a cache
 * duration in hours, which IPushNotificationService lacks.
 */
using System.Threading.Tasks;
using Renroren.Models.PushNotifications;

namespace Renroren.Managers
{
	public interface IPushNotificationManager
	{
        Task<SubscribeResponse> SubscribeUserForPushAsync(SubscribeRequest subscribeRequest);

        Task<UnSubscribeResponse> UnSubscribeUserForPushAsync(UnSubscribeRequest unSubscribeRequest);

        Task<HistoryResponse> NotificationHistoryAsync(HistoryRequest historyRequest, int cachedTimeInHours);
    }
}
