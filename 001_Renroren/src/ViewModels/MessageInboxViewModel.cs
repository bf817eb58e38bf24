/*
 * Loads push-notification history for the stored email over the past 14 days, merges it with the
 * locally cached messages and exposes the result newest first. Start triggers the load; Prepare
 * ignores its parameter. AllMessages holds the full merged set, keyed in practice by ReceivedDate,
 * and MessageList is the displayed view: either all messages or those whose category contains the
 * chosen text. MessageReadAtAndSaved writes a read-flagged displayed item back into AllMessages
 * and persists the list. Selecting a row navigates to the detail view with the current category
 * and the row id.
 */
using Akavache;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.PushNotifications;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Renroren.ViewModels
{
    public class MessageInboxViewModel : BaseViewModel<object>
    {
        readonly IWishListManager _wishlistManager;
        readonly IUserSettings _storedUserDetails;
        private readonly IPushNotificationManager _pushNotificationManager;
        private readonly IMvxNavigationService _navigationService;
        public MessageInboxViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager,
                                    IWishListManager wishlistManager, IPushNotificationManager pushNotificationManager , IMvxNavigationService navigationService)
                : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _wishlistManager = wishlistManager;
            _storedUserDetails = userSettings;
            _pushNotificationManager = pushNotificationManager;
            _navigationService = navigationService;
            // The heading is fixed when the view model is constructed.
            Heading = "Inbox";
        }

        public override string AnalyticsPageTitle => "Message Inbox";
        private bool _isDataLoaded = false;
        private List<MessageListItem> _messageList;
        /// <summary>
        /// Backing field of AllMessages. Writing to it directly skips the change notification that
        /// the property setter raises.
        /// </summary>
        public List<MessageListItem> _allMessages;
        public override void Start()
        {
            base.Start();

            // GetNotificationHistory is async void, so Start returns before the request completes.
            GetNotificationHistory();
        }
        public override void Prepare(object parameter)
        {
        }
        /// <summary>
        /// Passes the constant application id 1. Every exception, including those from the merge
        /// step, lands in the catch below, which clears IsBusy.
        /// </summary>
        public async void GetNotificationHistory()
        {
            int ApplicationId = 1;
            IsBusy = true;
            try
            {
                // The cutoff is the current local time minus 14 days, formatted with the
                // "yyyy-MM-dd hh:mm" pattern.
                var _executeDate = DateTime.Now - TimeSpan.FromDays(14);

                HistoryRequest historyRequest = new HistoryRequest()
                {
                    ExperingDate = _executeDate.ToString("yyyy-MM-dd hh:mm"),
                    Contact = new Contact()
                    {
                        Email = _userSettings.EverlyticEmailAddress
                    }
                };
                var notificationResponse = await _pushNotificationManager.NotificationHistoryAsync(historyRequest, ApplicationId);
                // Only the exact status "success" counts. With a null or empty message list the
                // cache is not read, so AllMessages and MessageList keep their earlier values
                // while IsDataLoaded still becomes true.
                if (notificationResponse.Status == "success")
                {
                    if (notificationResponse.Data.Messages != null && notificationResponse.Data.Messages.Count>0)
                    {
                        await SaveNotificationMessagesLocallyAsync(notificationResponse.Data.Messages);
                    }
                    IsDataLoaded = true;
                }
                else
                {
                    var data = notificationResponse.Data.Messages;
                }

                IsBusy = false;
            }
            catch (Exception e)
            {
                IsBusy = false;
                var error = e.Message;
            }
        }

        /// <summary>
        /// Reads the cached list for the email, converts each server message, merges or replaces,
        /// sorts for display and persists. IsDataLoaded takes the insert's return value.
        /// </summary>
        private async Task SaveNotificationMessagesLocallyAsync(List<MessageListItem> result)
        {
            AllMessages = await PushNotificationTempDatabase.GetMessageListFromDatabase(_userSettings.EverlyticEmailAddress);
            if (AllMessages != null && AllMessages.Count > 0)
            {
                List<MessageListItem> tempList = new List<MessageListItem>();
                foreach(var item in result)
                {
                    MessageListItem messageListItem = new MessageListItem()
                    {
                        Title = item.Title,
                        Body = item.Body,
                        ReceivedDate = item.Date.ToUniversalTime()
                    };
                    // A null Additional_Data list throws here, and the exception is caught by
                    // GetNotificationHistory.
                    if (item.Additional_Data.Count > 0)
                    {
                        foreach (var data in item.Additional_Data)
                        {
                            // Each name/value pair is offered alone to the three helpers. A field
                            // is filled only while it is still empty, so the first pair that
                            // yields a value wins.
                            var _keyValuePair = new Dictionary<string, string>();
                            _keyValuePair.Add(data.Name, data.Value);
                            if (string.IsNullOrEmpty(messageListItem.ExternalWeblink))
                            {
                                messageListItem.ExternalWeblink = PushNotificationTempDatabase.SetExternalWebLinkValue(_keyValuePair);
                            }
                            if (string.IsNullOrEmpty(messageListItem.InternalScreenLink))
                            {
                                messageListItem.InternalScreenLink = PushNotificationTempDatabase.SetInternalScreenLinkValue(_keyValuePair);
                            }
                            if (string.IsNullOrEmpty(messageListItem.CategoryTitle))
                            {
                                // Because the "General" fallback is non-empty, the category is
                                // fixed by the first pair: if the helper returns empty for it,
                                // later pairs are not consulted.
                                var _categoryType = !string.IsNullOrEmpty(PushNotificationTempDatabase.SetCategoryValues(_keyValuePair)) ? PushNotificationTempDatabase.SetCategoryValues(_keyValuePair) : "General";
                                messageListItem.CategoryTitle = _categoryType;
                            }
                        }
                    }
                    tempList.Add(messageListItem);
                }
                // A new item is added only when no item with the same ReceivedDate is already
                // present. The check runs against the growing list, so two new items with equal
                // dates add just the first.
                for (int i = 0; i < tempList.Count; i++)
                {
                    if (!(AllMessages.Any(itemObj => itemObj.ReceivedDate == tempList[i].ReceivedDate)))
                    {
                        AllMessages.Add(tempList[i]);
                    }
                }
                // Only the display copy is sorted. AllMessages stays in order, with cached items
                // first and new items after.
                MessageList = AllMessages.OrderByDescending(x => x.ReceivedDate).ToList();
            }
            else
            {
                // When there is no cache (null or empty), the converted server list becomes
                // AllMessages as it is.
                List<MessageListItem> tempList = new List<MessageListItem>();
                foreach (var item in result)
                {
                    MessageListItem messageListItem = new MessageListItem()
                    {
                        Title = item.Title,
                        Body = item.Body,
                        ReceivedDate = item.Date.ToUniversalTime()
                    };
                    if (item.Additional_Data.Count > 0)
                    {
                        foreach (var data in item.Additional_Data)
                        {
                            var _keyValuePair = new Dictionary<string, string>();
                            _keyValuePair.Add(data.Name, data.Value);
                            if (string.IsNullOrEmpty(messageListItem.ExternalWeblink))
                            {
                                messageListItem.ExternalWeblink = PushNotificationTempDatabase.SetExternalWebLinkValue(_keyValuePair);
                            }
                            if (string.IsNullOrEmpty(messageListItem.InternalScreenLink))
                            {
                                messageListItem.InternalScreenLink = PushNotificationTempDatabase.SetInternalScreenLinkValue(_keyValuePair);
                            }
                            if (string.IsNullOrEmpty(messageListItem.CategoryTitle))
                            {
                                var _categoryType = !string.IsNullOrEmpty(PushNotificationTempDatabase.SetCategoryValues(_keyValuePair)) ? PushNotificationTempDatabase.SetCategoryValues(_keyValuePair) : "General";
                                messageListItem.CategoryTitle = _categoryType;
                            }
                        }
                    }
                    tempList.Add(messageListItem);
                }
                AllMessages = tempList;
                MessageList = AllMessages.OrderByDescending(x => x.ReceivedDate).ToList();
            }
            // Persists the whole merged list under the email with the constant 1.
            IsDataLoaded = PushNotificationTempDatabase.InsertMessageListInDatabase(_userSettings.EverlyticEmailAddress, AllMessages, 1);
        }
        /// <summary>
        /// CategoryName is stored even when AllMessages is null. Matching is a case-sensitive
        /// substring test, so "Pharm" matches "Pharmacy". A null or empty filter shows every
        /// message, newest first.
        /// </summary>
        public void FilterMessageList(string notificationId)
        {
            CategoryName = notificationId;
            if (AllMessages != null)
            {
                if (!string.IsNullOrEmpty(notificationId))
                {

                    var _filteredList = AllMessages.Where(items => items.CategoryTitle != null && items.CategoryTitle.Contains(notificationId)).OrderByDescending(x => x.ReceivedDate).ToList();
                    MessageList = _filteredList;
                }
                else
                {
                    MessageList = AllMessages.OrderByDescending(x => x.ReceivedDate).ToList();
                }

            }

        }

        public void MessageReadAtAndSaved()
        {
            // First throws InvalidOperationException when no displayed item has MessageReadAt set,
            // so callers must flag one first.
            var unreadMessage = MessageList.Where(i => (i.MessageReadAt == true)).First();
            var messageIndex = MessageList.IndexOf(unreadMessage);

            // The displayed item is matched back to AllMessages by ReceivedDate, and that entry is
            // replaced by the displayed instance before the list is saved.
            var allReadMessage = AllMessages.Where(item => item.ReceivedDate == unreadMessage.ReceivedDate).First();
            int index = AllMessages.IndexOf(allReadMessage);
            if (index != -1)
            {
                AllMessages[index] = unreadMessage;
            }
            PushNotificationTempDatabase.InsertMessageListInDatabase(_userSettings.EverlyticEmailAddress, AllMessages, 1);
        }

        public bool IsDataLoaded
        {
            get => _isDataLoaded;
            set => SetProperty(ref _isDataLoaded, value);
        }

        public List<MessageListItem> MessageList
        {
            get { return _messageList; }
            set
            {
                SetProperty(ref _messageList, value);
            }
        }
        public List<MessageListItem> AllMessages
        {
            get { return _allMessages; }
            set
            {
                SetProperty(ref _allMessages, value);
            }
        }
        private MvxCommand<int> _messageInboxDetailViewCommand;
        private string _categoryName;

        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public MvxCommand<int> MessageInboxDetailViewCommand => _messageInboxDetailViewCommand ?? (_messageInboxDetailViewCommand = new MvxCommand<int>(NavigateToMessageDetailView));

        /// <summary>
        /// Sends the current category filter together with the selected row id. The navigation task
        /// is not awaited.
        /// </summary>
        private void NavigateToMessageDetailView(int selectedRowId)
        {
            Tuple<string, int> _paramObject = new Tuple<string, int>(CategoryName, selectedRowId);
            _navigationService.Navigate<MessageInboxDetailViewModel, Tuple<string, int>>(_paramObject);
        }
        public string CategoryName
        {
            get => _categoryName;
            set
            {
                SetProperty(ref _categoryName, value);
            }
        }
    }
}
