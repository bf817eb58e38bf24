/*
 * Builds an inbox screen's message list for one category and persists read state. Prepare takes a
 * category title and message id, fetches page 1 of notification history for the stored email, and
 * merges the returned items with those already in PushNotificationTempDatabase. It writes the
 * merged set back, then filters it into MessageList. AllMessages holds the full merged set and
 * MessageList the sorted, filtered view the screen binds to, and MessageReadAtAndSaved relies on
 * both being filled first. ReceivedDate acts as a message's identity when merging and updating,
 * and the commands navigate to a web view or to app screens chosen by an integer code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.PushNotifications;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Receives a Tuple whose Item1 is the category title used for filtering and whose Item2 is
    /// stored as MessageId.
    /// </summary>
    public class MessageInboxDetailViewModel : BaseViewModel<Tuple<string, int>>
    {
        private readonly IWishListManager _wishlistManager;
        private readonly IUserSettings _storedUserDetails;
        private readonly IPushNotificationManager _pushNotificationManager;
        private readonly IMvxNavigationService _navigationService;
        private bool _isDataLoaded;
        private MvxCommand<string> _webViewPageCommand;
        private string _categoryTitle;
        private int _messageId;
        private List<MessageListItem> _messageList;
        /// <summary>
        /// Backing field for AllMessages; it is null until SaveNotificationMessagesLocallyAsync
        /// assigns it.
        /// </summary>
        public List<MessageListItem> _allMessages;

        public MessageInboxDetailViewModel(IMvxLogProvider logProvider,
                                 IUserSettings userSettings,
                                 IEventLogger eventLogger,
                                 IAuthenticationManager authenticationManager, 
                                 IWishListManager wishlistManager,
                                 IPushNotificationManager pushNotificationManager,
                                 IMvxNavigationService navigationService)
        : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _wishlistManager = wishlistManager;
            _storedUserDetails = userSettings;
            _pushNotificationManager = pushNotificationManager;
            _navigationService = navigationService;
            Heading = "Inbox";
        }

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Message Inbox";
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public bool IsDataLoaded
        {
            get
            {
                return _isDataLoaded;
            }
            set
            {
                SetProperty(ref _isDataLoaded, value);
            }
        }

        private IMvxCommand _clubCardRewardsCommand;
        public MvxCommand<string> WebViewPageCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance.
                _webViewPageCommand =
                    _webViewPageCommand ?? new MvxCommand<string>(OpenWebView);
                return _webViewPageCommand;
            }
        }

        private async void OpenWebView(string webViewLink)
        {
            // A null or empty link does nothing; otherwise the link is handed to
            // ShopOnlineViewModel together with true.
            if (!string.IsNullOrEmpty(webViewLink))
            {
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>
                            (new Tuple<string, bool>(webViewLink, true));

            }

        }

        /// <summary>
        /// Being async void, Prepare returns before the history arrives; MessageList and
        /// IsDataLoaded change later and reach the view through property change notification.
        /// </summary>
        public override async void Prepare(Tuple<string, int> parameter)
        {
            CategoryTitle = parameter.Item1;
            MessageId = parameter.Item2;

            await GetNotificationHistory(CategoryTitle);
        }

        public async Task GetNotificationHistory(string categoryName)
        {
            // Only the first page of history is requested.
            int page = 1;

             IsBusy = true;

            // Storing the inbox messages in database locally
            try
            {
                HistoryRequest _historyRequest = new HistoryRequest()
                {
                    Contact = new Contact()
                    {
                        Email = _userSettings.EverlyticEmailAddress
                    }
                };

                var response = await _pushNotificationManager.NotificationHistoryAsync(_historyRequest, page);

                // Only the exact status "success" with a non-empty Messages list updates the
                // lists; any other outcome leaves MessageList and IsDataLoaded unchanged but still
                // clears IsBusy.
                if (response.Status == "success")
                {
                    if (response.Data.Messages != null && response.Data.Messages.Count > 0)
                    {
                        // Must run before FilterMessageList, because the filter reads AllMessages,
                        // which is assigned here.
                        await SaveNotificationMessagesLocallyAsync(response.Data.Messages);

                        // Filter the messages based on categories
                        FilterMessageList(categoryName);

                        IsDataLoaded = true;
                    }
                }

                IsBusy = false;

            }
            catch (Exception ex)
            {
                // Any exception, such as a null response, Data, or Additional_Data list further
                // down, ends here; the busy flag is cleared, the message stays in a local, and the
                // lists keep their previous values.
                IsBusy = false;
                string dada = ex.Message;
            }

        }

        /// <summary>
        /// Converts each API item into a new MessageListItem, then either merges it with the stored
        /// messages or replaces them when none are stored, and writes the whole result back for the
        /// same email.
        /// </summary>
        private async Task SaveNotificationMessagesLocallyAsync(List<MessageListItem> result)
        {

            // The stored list decides which branch runs: null or empty means a plain replace,
            // anything else means a date-based merge.
            AllMessages = await PushNotificationTempDatabase.GetMessageListFromDatabase(
                                                            _userSettings.EverlyticEmailAddress);

            if (AllMessages != null && AllMessages.Count > 0)
            {
                // Append new messages in the available messages
                // Remove duplicate messages if any.

                var tempList = new List<MessageListItem>();
                foreach (var item in result)
                {
                    MessageListItem _obj = new MessageListItem();
                    _obj.Title = item.Title;
                    _obj.Body = item.Body;
                    // ReceivedDate is the only key later used to match messages, so two items at
                    // the same instant count as one message.
                    _obj.ReceivedDate = item.Date.ToUniversalTime();

                    // Reading Count on a null Additional_Data throws, and the exception propagates
                    // to the catch in GetNotificationHistory.
                    if (item.Additional_Data.Count > 0)
                    {
                        foreach (var addItem in item.Additional_Data)
                        {
                            // Each name/value pair is wrapped in its own one-entry dictionary;
                            // each link field keeps the first non-empty value any pair yields, and
                            // later pairs do not overwrite it.
                            Dictionary<string, string> _additionalObj = new Dictionary<string, string>();
                            _additionalObj.Add(addItem.Name, addItem.Value);

                            // Get the external and internal links and
                            // assign value to the class
                            if (string.IsNullOrEmpty(_obj.ExternalWeblink))
                            {
                                _obj.ExternalWeblink = PushNotificationTempDatabase
                                                     .SetExternalWebLinkValue(_additionalObj);
                            }

                            if (string.IsNullOrEmpty(_obj.InternalScreenLink))
                            {
                                _obj.InternalScreenLink = PushNotificationTempDatabase
                                                     .SetInternalScreenLinkValue(_additionalObj);
                            }

                            if (string.IsNullOrEmpty(_obj.CategoryTitle))
                            {
                                // An empty category result falls back to "General". Because
                                // "General" is not empty, the category is settled by the first
                                // pair alone: if pair one yields nothing and pair two names a
                                // category, the title stays "General".
                                _obj.CategoryTitle =
                                       string.IsNullOrEmpty(PushNotificationTempDatabase
                                                        .SetCategoryValues(_additionalObj)) ? "General" :
                                        PushNotificationTempDatabase.SetCategoryValues(_additionalObj);
                            }

                        }
                    }
                    tempList.Add(_obj);
                }

                // define array index
                int j = 0;
                while (j < tempList.Count)
                {
                    // New items are appended only when no message already in AllMessages has the
                    // same ReceivedDate. AllMessages grows inside this loop, so repeats within the
                    // new batch are dropped too. For example, stored {10:00} and new {10:00,
                    // 11:00, 11:00} add a single 11:00 item.
                    bool IsMatchingElement = AllMessages.Any(itemObj => itemObj.ReceivedDate == tempList[j].ReceivedDate);
                    if (!IsMatchingElement)
                    {
                        AllMessages.Add(tempList[j]);
                    }
                    j++;
                }

                // Store all locally available messages to the MessageList
                MessageList = AllMessages.OrderByDescending(x => x.ReceivedDate).ToList();

            }
            else
            {
                // Append new messages in the available messages
                var tempList = new List<MessageListItem>();
                // With nothing stored, every converted item is kept, and no duplicate check runs
                // on this path.
                foreach (var item in result)
                {
                    MessageListItem _obj = new MessageListItem();
                    _obj.Title = item.Title;
                    _obj.Body = item.Body;
                    _obj.ReceivedDate = item.Date.ToUniversalTime();

                    if (item.Additional_Data.Count > 0)
                    {
                        foreach (var addItem in item.Additional_Data)
                        {
                            Dictionary<string, string> _additionalObj = new Dictionary<string, string>();
                            _additionalObj.Add(addItem.Name, addItem.Value);

                            // Get the external and internal links and
                            // assign value to the class
                            if (string.IsNullOrEmpty(_obj.ExternalWeblink))
                            {
                                _obj.ExternalWeblink = PushNotificationTempDatabase
                                                     .SetExternalWebLinkValue(_additionalObj);
                            }

                            if (string.IsNullOrEmpty(_obj.InternalScreenLink))
                            {
                                _obj.InternalScreenLink = PushNotificationTempDatabase
                                                     .SetInternalScreenLinkValue(_additionalObj);
                            }

                            if (string.IsNullOrEmpty(_obj.CategoryTitle))
                            {
                                _obj.CategoryTitle =
                                       string.IsNullOrEmpty(PushNotificationTempDatabase
                                                        .SetCategoryValues(_additionalObj)) ? "General" :
                                        PushNotificationTempDatabase.SetCategoryValues(_additionalObj);
                            }

                        }
                    }
                    tempList.Add(_obj);
                }
                // no messages previously
                AllMessages = tempList;

                // Store all locally available messages to the MessageList
                MessageList = AllMessages.OrderByDescending(x => x.ReceivedDate).ToList();

            }

            // The full merged set, not only the new items, is written back on both paths.
            PushNotificationTempDatabase.InsertMessageListInDatabase(_userSettings.EverlyticEmailAddress, AllMessages, 1);


        }

        /// <summary>
        /// Persists a read flag. It takes the first MessageList entry whose MessageReadAt is true,
        /// which is the newest one because the list is sorted newest first, and saves the full
        /// list.
        /// </summary>
        public void MessageReadAtAndSaved()
        {
            // Find the message that has been read
            var messageObject = (from i in MessageList
                                 where i.MessageReadAt
                                 select i).First();

            // The index is computed but not used in the rest of the method.
            int Id = MessageList.IndexOf(messageObject);

            // Update the property in the main list also
            var objectMatching = (from item in AllMessages
                                  where item.ReceivedDate == messageObject.ReceivedDate
                                  select item).First();

            int indexId = AllMessages.IndexOf(objectMatching);

            if(indexId != -1)
            {
                // Replaces the matching entry so the saved list carries the read flag of the
                // MessageList entry.
                AllMessages[indexId] = messageObject;
            }

            // store in the database
            PushNotificationTempDatabase.InsertMessageListInDatabase(_userSettings.EverlyticEmailAddress, AllMessages, 1);


        }

        /// <summary>
        /// A null or empty category shows every message. Otherwise string.Contains matches
        /// case-sensitively on part of the title, so "Promo" matches "Promotions" but not
        /// "promotions". Items with a null CategoryTitle are excluded, and the result is sorted
        /// newest first.
        /// </summary>
        public void FilterMessageList(string categoryName)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                MessageList = AllMessages
                              .OrderByDescending(x => x.ReceivedDate)
                              .ToList();
            }
            else
            {
                var filteredCategoryList = AllMessages
                                             .Where(items => items.CategoryTitle != null && items.CategoryTitle.Contains(categoryName))
                                             .OrderByDescending(x => x.ReceivedDate)
                                             .ToList();
                MessageList = filteredCategoryList;
            }
        }

        /// <summary>
        /// Builds a relative time label from whole units truncated toward zero. For example, 30
        /// minutes gives "30 minutes ago", 90 minutes gives TotalHours 1.5, which becomes 1 and "1
        /// hour ago", and 24.9 hours gives "24 hours ago". Anything past 24 whole hours is shown as
        /// a "dd MMMM yyyy" date.
        /// </summary>
        string CalculateTimeBetweenTwoDates(DateTime? date)
        {
            int hoursDifference = 1;
            // Casting a null date throws InvalidOperationException, so callers must pass a value.
            var timeOpened = (DateTime)date;
            TimeSpan ts = DateTime.Now - timeOpened;

            // A future date makes this 0 or negative, so it takes the minutes branch below.
            hoursDifference = (int)ts.TotalHours;

            if (hoursDifference <= 24)
            {
                if (hoursDifference < 1)
                {
                    int minutesDifference = (int)(DateTime.Now - timeOpened).TotalMinutes;
                    // Exactly one whole minute takes the singular form; zero whole minutes gives
                    // "Just Now".
                    if (minutesDifference < 2 && minutesDifference >= 1)
                    {
                        return $"{minutesDifference.ToString()} minute ago";
                    }
                    else if (minutesDifference == 0)
                    {
                        return $"Just Now";
                    }
                    else
                    {
                        return $"{minutesDifference.ToString()} minutes ago";
                    }
                }
                if (hoursDifference >= 1 && hoursDifference < 2)
                {
                    return $"{hoursDifference.ToString()} hour ago"
                        ;
                }
                if (hoursDifference >= 2 && hoursDifference <= 24)
                {
                    return $"{hoursDifference.ToString()} hours ago"
                        ;
                }
            }
            else
            {
                return $"{timeOpened.ToString("dd MMMM yyyy")}";
            }

            return $"{timeOpened.ToString("dd MMMM yyyy")}";
        }

        public string CategoryTitle
        {
            get
            {
                return _categoryTitle;
            }
            set
            {
                SetProperty(ref _categoryTitle, value);
            }
        }

        public int MessageId
        {
            get
            {
                return _messageId;
            }
            set
            {
                SetProperty(ref _messageId, value);
            }
        }

        public List<MessageListItem> MessageList
        {
            get
            {
                return _messageList;
            }
            set
            {
                SetProperty(ref _messageList, value);
            }
        }

        public List<MessageListItem> AllMessages
        {
            get
            {
                return _allMessages;
            }
            set
            {
                SetProperty(ref _allMessages, value);
            }
        }

        public IMvxCommand ClubCardRewardsCommand
        {
            get
            {
                _clubCardRewardsCommand =
                    _clubCardRewardsCommand ?? new MvxCommand(() =>
                    {
                        // The assignment runs first, so NavigateToClubCardScreen is stored as
                        // "Club Card" and that same string is the navigation parameter; the
                        // Navigate task is not awaited.
                        _navigationService.Navigate<HomeViewModel, string>(_userSettings.NavigateToClubCardScreen = "Club Card");
                    });
                return _clubCardRewardsCommand;
            }
        }

        private IMvxCommand _shopOnlineScreen;
        public IMvxCommand ShopOnlineScreen
        {
            get
            {
                _shopOnlineScreen =
                    _shopOnlineScreen ?? new MvxCommand(() =>
                    {
                        // Writes the same NavigateToClubCardScreen setting as
                        // ClubCardRewardsCommand but with "Shop Online", so whichever command ran
                        // last decides the stored value.
                        _navigationService.Navigate<HomeViewModel, string>(_userSettings.NavigateToClubCardScreen = "Shop Online");
                    });
                return _shopOnlineScreen;
            }
        }

        private MvxCommand<InboxMessageLinkItem> _clickableLinkCommand;
        public MvxCommand<InboxMessageLinkItem> ClickableLinkCommand
        {
            get
            {
                _clickableLinkCommand =
                    _clickableLinkCommand ?? new MvxCommand<InboxMessageLinkItem>(OpenInternalAppScreens);
                return _clickableLinkCommand;
            }
        }

        private void OpenInternalAppScreens(InboxMessageLinkItem obj)
        {
            
            // A null argument throws here. Codes 2 and 9, and any code without a case, lead to no
            // navigation.
            switch (obj.AppInternalLinkCode)
            {
                case 1: // navigate to shop online page
                    _navigationService.Navigate<HomeViewModel>();
                    break;
                case 2:
                    break;
                case 3: // navigate to Club Card Rewards screen
                    _navigationService.Navigate<PartnerPointsViewModel>();
                    break;
                case 4: // navigate to Speak Up
                    bool IsScriptType = false;
                    // SubmitScriptViewModel receives false as its bool parameter.
                    _navigationService.Navigate<SubmitScriptViewModel, bool>(IsScriptType);
                    break;
                case 5: // navigate to Your Speak Ups
                    _navigationService.Navigate<YourScriptsViewModel>();
                    break;
                case 6: // navigate to the shop online categories
                    _navigationService.Navigate<ShopOnilneCategoryViewModel>();
                    break;
                case 7: // navigate to store locator     
                    // The store locator receives (false, false), while the medical profile screen
                    // below receives (true, false).
                    _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(new Tuple<bool, bool>(false, false));
                    break;
                case 8: // navigate to medical profile screen   
                    _navigationService.Navigate<RegisterMedicalProfileViewModel, Tuple<bool, bool>>(new Tuple<bool, bool>(true, false));
                    break;
                case 9:
                    break;
                case 10: // navigate to shopping list
                    _navigationService.Navigate<ShoppingListsViewModel>();
                    break;
                case 11: // navigate to the account settings screen
                    _navigationService.Navigate<MyProfileViewModel>();
                    break;
            }
        }

    }

    /// <summary>
    /// Carries the argument for ClickableLinkCommand; only AppInternalLinkCode is read in this
    /// class.
    /// </summary>
    public class InboxMessageLinkItem
    {
        public int AppInternalLinkCode { get; set; }

        public string ExternalWebLink { get; set; }
    }
}
