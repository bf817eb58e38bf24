/*
 * Provides static helpers over Akavache's LocalMachine blob cache and Xamarin.Essentials
 * Preferences. They read fields from a notification payload dictionary, store and fetch a
 * per-email message list with an expiry, and wipe cached customer and bill-payment data. The class
 * keeps no state of its own; the shared state is the device cache and preferences. The async
 * clearing methods end with Flush so their invalidations are written to storage.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Models;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.BillPayment;
using Renroren.Models.DonateCashback;
using Renroren.Models.PushNotifications;
using Renroren.Models.Pharmacy;
using Renroren.Models.ShoppingLists;
using Xamarin.Essentials;
namespace Renroren.Helpers
{
    public class PushNotificationTempDatabase
    {
        /// <summary>
        /// Scans the pairs for the exact, case-sensitive key "Category" and returns at the first
        /// match. A null or empty value becomes "General", and an absent key gives null. For
        /// example, {"Category":""} gives "General" and {} gives null.
        /// </summary>
        public static string SetCategoryValues(IDictionary<string, string> categoryDict)
        {
            foreach (var d in categoryDict)
            {
                if (d.Key.Equals("Category"))
                {
                    return String.IsNullOrEmpty(d.Value) ? "General" : d.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same scan as SetCategoryValues, but a null or empty value becomes "" while an
        /// absent key gives null. Callers can therefore tell a blank link apart from a missing one.
        /// </summary>
        public static string SetExternalWebLinkValue(IDictionary<string, string> categoryDict)
        {
            foreach (var d in categoryDict)
            {
                if (d.Key.Equals("ExternalWebLink"))
                {
                    return String.IsNullOrEmpty(d.Value) ? "" : d.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same rules as SetExternalWebLinkValue for the "InternalScreenLink" key: a
        /// blank value gives "" and a missing key gives null.
        /// </summary>
        public static string SetInternalScreenLinkValue(IDictionary<string, string> categoryDict)
        {
            foreach (var d in categoryDict)
            {
                if (d.Key.Equals("InternalScreenLink"))
                {
                    return String.IsNullOrEmpty(d.Value) ? "" : d.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new random GUID in its default 36-character hyphenated form.
        /// </summary>
        public static string GenerateUUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The email address is the cache key, so each address has one list and a later insert
        /// replaces it. The expiry is now plus cachedTime hours; for example, 24 expires the list a
        /// day later, after which reads fail. The method returns false only if the call itself
        /// throws.
        /// </summary>
        public static bool InsertMessageListInDatabase(string emailAddress, List<MessageListItem> messageList, int cachedTime)
        {
            try
            {
                BlobCache.LocalMachine.InsertObject(emailAddress, messageList, DateTimeOffset.Now.AddHours(cachedTime));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any exception, including a missing or expired key, is swallowed and gives null. Callers
        /// must handle null rather than expect an empty list.
        /// </summary>
        public static async Task<List<MessageListItem>> GetMessageListFromDatabase(string keyString)
        {
            try
            {
                return await BlobCache.LocalMachine.GetObject<List<MessageListItem>>(keyString);

            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Removes each per-user entry by its CacheKey name, then every entry of three bill-payment
        /// types under any key, then flushes. The awaits run one after another, so an exception
        /// stops the remaining steps.
        /// </summary>
        public static async Task ClearCachedCustomerDetailsAsync()
        {
            await BlobCache.LocalMachine.InvalidateObject<CustomerResponse>(CacheKey.CustomerDetails.ToString());
            await BlobCache.LocalMachine.InvalidateObject<PatientDetailsResponse>(CacheKey.PatientDetails.ToString());
            await BlobCache.LocalMachine.InvalidateObject<ScriptHistoryResponse>(CacheKey.ScriptHistory.ToString());
            await BlobCache.LocalMachine.InvalidateObject<PromotionalBannerResponse>(CacheKey.ClubCardBanner.ToString());
            await BlobCache.LocalMachine.InvalidateObject<PromotionalBannerResponse>(CacheKey.ShoppingBanner.ToString());
            await BlobCache.LocalMachine.InvalidateObject<ShoppingCategoryResponse>(CacheKey.ShoppingCategory.ToString());
            await BlobCache.LocalMachine.InvalidateObject<ShoppingListRequest>(CacheKey.UserShoppingList.ToString());
            await BlobCache.LocalMachine.InvalidateObject<ShoppingListDetailResponse>(CacheKey.ProductsList.ToString());
            await BlobCache.LocalMachine.InvalidateObject<AppOnlyDealsResponse>(CacheKey.AppOnlyDeals.ToString());
            await BlobCache.LocalMachine.InvalidateObject<PromotionDetailsForSelectedPromoResponse>(CacheKey.AppOnlyPromotionDetails.ToString());
            await BlobCache.LocalMachine.InvalidateObject<HistoryResponse>(CacheKey.NotificationHistory.ToString());
            await BlobCache.LocalMachine.InvalidateObject<CharityListResponse>(CacheKey.CharityList.ToString());
            await BlobCache.LocalMachine.InvalidateObject<CharityHistoryResponse>(CacheKey.DonationHistoryDetails.ToString());
            await BlobCache.LocalMachine.InvalidateObject<GetBillPaymentsResponse>(CacheKey.FetchBillPayServices.ToString());
            await BlobCache.LocalMachine.InvalidateObject<GetHistoryResponse>(CacheKey.FetchBillPaymentHistory.ToString());
            // These types are removed whatever key they were stored under, which covers entries
            // whose keys vary.
            await BlobCache.LocalMachine.InvalidateAllObjects<GetServiceByTypeResponse>();
            await BlobCache.LocalMachine.InvalidateAllObjects<VerifyUtilityDetailsResponse>();
            await BlobCache.LocalMachine.InvalidateAllObjects<UtilityOrderDetailsRequest>();
            await BlobCache.LocalMachine.Flush();
        }

        /// <summary>
        /// Repeats only the bill-payment part of ClearCachedCustomerDetailsAsync, so the customer,
        /// shopping and charity caches stay intact.
        /// </summary>
        public static async Task ClearBillPaymentCachedAsync()
        {
            await BlobCache.LocalMachine.InvalidateObject<GetBillPaymentsResponse>(CacheKey.FetchBillPayServices.ToString());
            await BlobCache.LocalMachine.InvalidateObject<GetHistoryResponse>(CacheKey.FetchBillPaymentHistory.ToString());
            await BlobCache.LocalMachine.InvalidateAllObjects<GetServiceByTypeResponse>();
            await BlobCache.LocalMachine.InvalidateAllObjects<VerifyUtilityDetailsResponse>();
            await BlobCache.LocalMachine.InvalidateAllObjects<UtilityOrderDetailsRequest>();
            await BlobCache.LocalMachine.Flush();
        }

        /// <summary>
        /// Sets each key to an empty string instead of removing it, so a later Preferences.Get
        /// returns "" and not the caller's default value.
        /// </summary>
        public static void ClearBillPaymentData()
        {
            Preferences.Set("billpaymenttype", string.Empty);
            Preferences.Set("billername", string.Empty);
            Preferences.Set("billnumber", string.Empty);
            Preferences.Set("uireferencenumber", string.Empty);
            Preferences.Set("noticeNumber", string.Empty);
            Preferences.Set("uid", string.Empty);
            Preferences.Set("guid", string.Empty);
            Preferences.Set("meternumber", string.Empty);
            Preferences.Set("receiverID", string.Empty);
            Preferences.Set("customerNumber", string.Empty);
        }

       /// <summary>
       /// Clears only the biller name, bill number and meter number; keys such as uid, guid and
       /// customerNumber keep their values.
       /// </summary>
       public static void ClearBillerNameAndNumber()
        {
            Preferences.Set("billername", string.Empty);
            Preferences.Set("billnumber", string.Empty);
            Preferences.Set("meternumber", string.Empty);
        }
    }

}
