/*
 * Push subscription, unsubscription and notification history. Unlike IPushNotificationManager,
 * history takes no cache duration, and no method takes an access token.
 */
using System.Threading.Tasks;
using Renroren.Models.PushNotifications;

namespace Renroren.Services
{
	public interface IPushNotificationService
	{
        Task<SubscribeResponse> SubscribeUserForPushAsync(SubscribeRequest subscribeRequest);

        Task<UnSubscribeResponse> UnSubscribeUserForPushAsync(UnSubscribeRequest unSubscribeRequest);

        Task<HistoryResponse> NotificationHistoryAsync(HistoryRequest historyRequest);
    }
}
