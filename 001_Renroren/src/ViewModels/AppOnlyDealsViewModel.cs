/*
 * Loads the signed-in user's app-only ClubCard deals, sorts and deduplicates them for display, and
 * loads a chosen deal onto the card. Start sets the header and calls GetAppOnlyDealsDataAsync,
 * which builds a request from the stored email and card number and passes a successful reply to
 * FilterLoadedAndUnloadedDeals. That method fills AppOnlyPromotionItemsList, works out the date
 * and message texts, points UnregisteredDealsList at the sorted list and, after a one-second
 * delay, publishes a refresh message. Tapping a row fetches that deal's details by its index in
 * UnregisteredDealsList, and the load command sends SelectedDealObject and feeds the reply through
 * the same filtering.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Exceptions;
using Renroren.Models.AppOnlyDeals;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Renroren.ViewModels.AppOnlyPromo;

namespace Renroren.ViewModels
{
    public class AppOnlyDealsViewModel : BaseViewModel<object>
    {
        /// <summary>
        /// The same settings object the constructor passes to the base class, so it reads the same
        /// email, card number and first name as _userSettings.
        /// </summary>
        readonly IUserSettings _storedUserDetails;

        readonly IWishListManager _wishlistManager;

        IMvxMessenger _messenger;

        /// <summary>
        /// Must be set by the view before LoadDealToClubCardCommand runs. If it is null, reading
        /// PromotionID throws, the general catch handles it, and the user sees the technical error.
        /// </summary>
        public PromotionsListItem SelectedDealObject;

        string AppOnlyImageUrl;

        IMvxNavigationService _navigationService;

        /// <summary>
        /// Replaced with a new, empty collection on every filtering pass. Nothing in this class
        /// adds items to it.
        /// </summary>
        public ObservableCollection<PromotionsListItem> RegisteredDealsList;

        /// <summary>
        /// After filtering, this is the same collection instance as AppOnlyPromotionItemsList, not
        /// a copy. Row indexes from the view are looked up here.
        /// </summary>
        public ObservableCollection<PromotionsListItem> UnregisteredDealsList;

        ObservableCollection<PromotionsListItem> _appOnlyPromotionItemsList;

        /// <summary>
        /// Holds the exact strings "SUCCESS" or "ERROR" from the last load attempt. It stays null
        /// until the first load attempt.
        /// </summary>
        string _isDealLoadedToUserClubCard;

        MvxCommand<int> _dealsDetailViewCommand;

        IMvxAsyncCommand _loadDealToClubCardCommand;

        string _promotionsValidUntil;

        string _newDealsComing;

        string _promotionsIntroMessage;

        string _promotionDescriptionMessage;

        byte[] _appOnlyDealsImageData;

        IMvxCommand _howItWorksCommand;

        public AppOnlyDealsViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IWishListManager wishlistManager,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _storedUserDetails = userSettings;
            _wishlistManager = wishlistManager;
            _messenger = messenger;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "App Only Deals";

        public ObservableCollection<PromotionsListItem> AppOnlyPromotionItemsList
        {
            get => _appOnlyPromotionItemsList;
            set => this.SetProperty(ref _appOnlyPromotionItemsList, value);
        }

        public string IsDealLoadedToUserClubCard
        {
            get => _isDealLoadedToUserClubCard;
            set => this.SetProperty(ref _isDealLoadedToUserClubCard, value);
        }

        /// <summary>
        /// The int argument is the tapped row's index into UnregisteredDealsList, not a promotion
        /// id.
        /// </summary>
        public MvxCommand<int> DealsDetailViewCommand =>
            _dealsDetailViewCommand ?? (_dealsDetailViewCommand = new MvxCommand<int>(OnClickingPromotion) );
       
        /// <summary>
        /// Created once on first access and reused after that.
        /// </summary>
        public IMvxAsyncCommand LoadDealToClubCardCommand =>
        _loadDealToClubCardCommand ?? (_loadDealToClubCardCommand = new MvxAsyncCommand(SendLoadedDealsDetailToServer));

        public string PromotionsValidUntil
        {
            get => _promotionsValidUntil;
            set => this.SetProperty(ref _promotionsValidUntil, value);
        }

        public string NewDealsComing
        {
            get => _newDealsComing;
            set => this.SetProperty(ref _newDealsComing, value, "NewDealsComing");
        }

        public string PromotionsIntroMessage
        {
            get => _promotionsIntroMessage;
            set => this.SetProperty(ref _promotionsIntroMessage, value);
        }

        public string PromotionDescriptionMessage
        {
            get => _promotionDescriptionMessage;
            set => this.SetProperty(ref _promotionDescriptionMessage, value);
        }

        public byte[] AppOnlyDealsImageData
        {
            get => _appOnlyDealsImageData;
            set => this.SetProperty(ref _appOnlyDealsImageData, value);
        }

        public IMvxCommand HowItWorksCommand =>
            _howItWorksCommand ?? (_howItWorksCommand = new MvxCommand(() =>
            {
                _navigationService.Navigate<AppOnlyPromoTutorialViewModel>();
            }));

        public override void Prepare(object parameter)
        {

        }

        /// <summary>
        /// The header must be set before the fetch starts. The fetch is fired without waiting, so
        /// Start returns while the request is still running.
        /// </summary>
        public override void Start()
        {
            base.Start();

            SetTitleForHeader();

            GetPromotionData();
        }

        /// <summary>
        /// Always asks for the loading indicator (true). Any exception escaping here could not be
        /// observed by the caller.
        /// </summary>
        public async void GetPromotionData()
        {
            await GetAppOnlyDealsDataAsync(true).ConfigureAwait(false);
        }

        void SetTitleForHeader()
        {
            // A first name of up to 9 characters is used in the heading. For example, a 3-letter
            // name gives "<name>'s Deals!", while a 10-letter name falls back to the generic
            // heading, as a missing name does.
            if (!String.IsNullOrEmpty(_userSettings.FirstName))
            {
                if (_userSettings.FirstName.Length > 9)
                {
                    Heading = "My ClubCard deals";
                }
                else
                {
                    Heading = _userSettings.FirstName + "'s Deals!";
                }
            }
            else
            {
                Heading = "My ClubCard deals";
            }
        }

        async Task GetAppOnlyDealsDataAsync(bool showLoadingIndicator)
        {
            // With showLoadingIndicator true, this sets busy. Each exit path below sets IsBusy to
            // !showLoadingIndicator, which is false in that case.
            IsBusy = showLoadingIndicator;

            var _hybrisCallOne = 1;

            try
            {
                var appOnlyDealsRequest = new AppOnlyDealsRequest();

                // Empty or null email and card number are left off the request rather than sent as
                // empty values.
                if (!string.IsNullOrEmpty(_storedUserDetails.EmailAddress))
                {
                    appOnlyDealsRequest.EmailAddress = _storedUserDetails.EmailAddress;
                }

                if (!string.IsNullOrEmpty(_storedUserDetails.ClubCardNumber))
                {
                    appOnlyDealsRequest.ClubCardNumber = _storedUserDetails.ClubCardNumber;
                }

                var _appOnlyDealsResponse = await _wishlistManager?.GetAppOnlyDealsResponseAync(appOnlyDealsRequest, _hybrisCallOne);
                
                if (_appOnlyDealsResponse != null)
                {
                    // The comparison is ordinal and case-sensitive. A code other than "SUCCESS" or
                    // "ERROR" shows nothing to the user.
                    if (_appOnlyDealsResponse.ResponseCode == "SUCCESS")
                    {
                        if (_appOnlyDealsResponse.PromotionsListItem != null)
                        {
                            await FilterLoadedAndUnloadedDeals(_appOnlyDealsResponse);
                        }
                        else
                        {
                            // With no items, only this exact message produces the info dialog. Any
                            // other message leaves the screen unchanged.
                            if (_appOnlyDealsResponse.PromotionLoadedMessage == "NO PROMOTION FOUND FOR THE USER")
                            {
                                ShowInfoMessage("Info", "We are busy building deals that are just for you! Please check back later.");
                            }
                        }
                    }
                    else if (_appOnlyDealsResponse.ResponseCode == "ERROR")
                    {
                        ShowError("Technical error", "Please try again later.");
                    }
                }
                else
                {
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotLoggedInException)
            {
                // A login failure clears the indicator silently, with no error dialog.
                IsBusy = !showLoadingIndicator;
                return;
            }
            catch (Exception)
            {
                IsBusy = !showLoadingIndicator;
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                // Runs after either catch as well, so the busy flag ends up the same on every
                // path.
                IsBusy = !showLoadingIndicator;
            }
        }

        /// <summary>
        /// Registers SelectedDealObject on the user's ClubCard and then reruns the filtering on the
        /// reply, so the list reflects the new registration state.
        /// </summary>
        async Task SendLoadedDealsDetailToServer()
        {
            IsBusy = true;

            var _hybrisCallOne = 1;

            try
            {
                var loadDealToClubCardRequest = new LoadDealToClubCardRequest();

                if (!String.IsNullOrEmpty(_storedUserDetails.EmailAddress))
                {
                    loadDealToClubCardRequest.EmailId = _storedUserDetails.EmailAddress;
                }

                if (!string.IsNullOrEmpty(_storedUserDetails.ClubCardNumber))
                {
                    loadDealToClubCardRequest.ClubCardNumber = _storedUserDetails.ClubCardNumber;
                }

                loadDealToClubCardRequest.PromotionId = SelectedDealObject.PromotionID;
                loadDealToClubCardRequest.PromotionCorrelationId = SelectedDealObject.PromotionCorrelationId;

                var loadDealToClubCardResponse = await _wishlistManager?.LoadDealToClubCard(loadDealToClubCardRequest, _hybrisCallOne);

                // The busy flag is cleared before the reply is examined, so any dialogs shown
                // below appear without the loading indicator.
                IsBusy = false;

                if (loadDealToClubCardResponse != null)
                {
                    // Both codes must be "SUCCESS". If IsPromoRegistered is "ERROR", the list is
                    // still refreshed but the status becomes "ERROR". Any other combination only
                    // shows the technical error.
                    if (loadDealToClubCardResponse.ResponseCode == "SUCCESS" && loadDealToClubCardResponse.IsPromoRegistered == "SUCCESS")
                    {
                        IsDealLoadedToUserClubCard = "SUCCESS";
                        await FilterLoadedAndUnloadedDeals(loadDealToClubCardResponse);
                    }
                    else if(loadDealToClubCardResponse.IsPromoRegistered == "ERROR")
                    {
                        IsDealLoadedToUserClubCard = "ERROR";
                        await FilterLoadedAndUnloadedDeals(loadDealToClubCardResponse);
                    }
                    else if (loadDealToClubCardResponse.ResponseCode == "ERROR")
                    {
                        ShowError("Technical error", "Please try again later.");
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
                    }
                }
                else
                {
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
            }
            catch(Exception)
            {
                IsBusy = false;
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches details for the tapped row and opens the detail screen. All failures, including
        /// an index outside UnregisteredDealsList, end silently with the busy flag cleared.
        /// </summary>
        async void OnClickingPromotion(int selectedIndexId)
        {
            IsBusy = true;

            var _hybrisCallOne = 1;

            try
            {
                var promotionDetailsForSelectedPromoRequest = new PromotionDetailsForSelectedPromoRequest();
                // Relies on UnregisteredDealsList having the same order as the list the view
                // shows, which holds because both refer to the same collection.
                promotionDetailsForSelectedPromoRequest.SelectedPromotionId = UnregisteredDealsList[selectedIndexId].PromotionID;
                var promotionDetailResponse = await _wishlistManager?.LoadPromotionDetails(promotionDetailsForSelectedPromoRequest, _hybrisCallOne);

                if(promotionDetailResponse != null)
                {
                    // This check expects "Success" in mixed case, unlike the upper-case codes used
                    // by the other calls.
                    if(promotionDetailResponse.ResponseStatusCode == "Success")
                    {
                        navigateToPromotionDetailView(promotionDetailResponse, selectedIndexId);

                        IsBusy = false;
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
                    }
                }
                else
                {
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Combines the server's detail text with the id, correlation id and registration flag from
        /// the list row at the same index. It then navigates with that bundle as the typed
        /// parameter.
        /// </summary>
        void navigateToPromotionDetailView(PromotionDetailsForSelectedPromoResponse promotionDetailResponse, int selectedRowIndex)
        {
            // A response with no product list does not navigate. It only writes to the console.
            if (promotionDetailResponse.PromotionProductsList != null)
            {
                var _navigateAppOnlyDealsDetailViewModel = new AppOnlyDealsDetailNavigateViewModel
                {
                    PromotionName = promotionDetailResponse.PromotionName,
                    PromotionDescription = promotionDetailResponse.PromotionDescription,
                    PromotionId = UnregisteredDealsList[selectedRowIndex].PromotionID,
                    PromotionCorrelationId = UnregisteredDealsList[selectedRowIndex].PromotionCorrelationId,
                    PromotionDisclaimerText = promotionDetailResponse.PromotionDisclaimerText,
                    PromotionImageUrl = promotionDetailResponse.PromotionImageUrl,
                    PromotionProductsList = promotionDetailResponse.PromotionProductsList,
                    IsPromotionLoaded = UnregisteredDealsList[selectedRowIndex].IsPromotionRegistered
                };

                _navigationService.Navigate<AppOnlyDealsDetailViewModel, AppOnlyDealsDetailNavigateViewModel>(_navigateAppOnlyDealsDetailViewModel);
            }
            else
            {
                Console.WriteLine("No Products");
            }
        }

        /// <summary>
        /// Rebuilds a display date from space-separated tokens of the server string and writes it
        /// to one of two properties, chosen by the flag.
        /// </summary>
        void SplitPromotionValidDateIntoParts(string dateObj, bool promotionValidUntilFlag)
        {
            if (dateObj != null)
            {
                string mDateStr = "";
                string dateStr = "";
                string yearIndex = "";
                int tempIndexPos = 0;

                // The split yields at most 6 parts, so the sixth part keeps any remaining spaces.
                // For the input "a b c d e f g", parts 1, 2 and 5 are "b", "c" and "f g", giving
                // "Valid until c b f g". Parts that are missing stay empty strings.
                string[] tempDateArray = dateObj.Split(new[] { ' ' }, 6);

                if(tempDateArray.Count() > 0)
                {
                    foreach (string item in tempDateArray)
                    {
                        if (tempIndexPos == 1)
                        {
                            dateStr = item;
                        }
                        if (tempIndexPos == 2)
                        {
                            mDateStr = item;
                        }
                        if (tempIndexPos == 5)
                        {
                            yearIndex = item;
                        }
                        tempIndexPos++;
                    }
                } 

                // True writes the valid-until text. False writes the next-deals text.
                if (promotionValidUntilFlag)
                {
                    PromotionsValidUntil = "Valid until " + mDateStr + " " + dateStr + " " + yearIndex;
                }
                else
                {
                    NewDealsComing = "New deals coming " + mDateStr + " " + dateStr + " " + yearIndex;
                }
            }
        }

        /// <summary>
        /// Waits one second before publishing, so subscribers receive the refresh after the
        /// collections and texts above have been updated.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await DelayActionAsync(1000);
        }

        /// <summary>
        /// Publishes RefreshAppOnlyDealsView with this view model as the sender through the
        /// messenger injected in the constructor.
        /// </summary>
        public async Task DelayActionAsync(int delay)
        {
            await Task.Delay(delay);
            _messenger.Publish(new RefreshAppOnlyDealsView(this));
        }

        void SortListArray(AppOnlyDealsResponse response)
        {
            if (response.PromotionsListItem != null)
            {
                // LINQ OrderBy is stable, so sorting by threshold first and then by registration
                // gives registered deals first, with threshold deals leading within each group.
                // For example, A(unregistered), B(threshold, unregistered) and C(registered)
                // become B, A, C after this line and C, B, A after the next.
                var OrderedPromoList = response.PromotionsListItem.OrderBy(o => o.IsOrderThreshold ? 0 : 1).ToList();

                if(OrderedPromoList != null)
                {
                    var UnRegisteredAndRegisteredList = OrderedPromoList.OrderBy(o => o.IsPromotionRegistered ? 0 : 1).ToList();

                    if (UnRegisteredAndRegisteredList != null)
                    {
                        var tempOrderList = new ObservableCollection<PromotionsListItem>();

                        foreach (var item in UnRegisteredAndRegisteredList)
                        {
                            tempOrderList.Add(item);
                        }

                        // Keeps the first item for each PromotionID, taking the sort order above
                        // into account.
                        var tempGroupsceneraioPromoList = UnRegisteredAndRegisteredList.GroupBy(x => x.PromotionID).Select(y => y.First()).ToList();

                        if (tempGroupsceneraioPromoList != null)
                        {
                            var _templistArray = new ObservableCollection<PromotionsListItem>();

                            foreach (var item in tempGroupsceneraioPromoList)
                            {
                                _templistArray.Add(item);
                            }

                            // If the reply's list is empty, AppOnlyPromotionItemsList and the
                            // image URL keep their previous values.
                            if (_templistArray != null && _templistArray.Count > 0)
                            {
                                AppOnlyImageUrl = response.AppOnlyPromotionImageUrl;

                                // The counts differ only when a PromotionID repeats. In that case
                                // the deduplicated list is shown, otherwise the fully sorted list.
                                // For example, items with ids 7, 7 and 9 give counts 3 and 2, so
                                // the 2-item list is used.
                                if (tempOrderList.Count != _templistArray.Count)
                                {
                                    AppOnlyPromotionItemsList = _templistArray;
                                }
                                else
                                {
                                    AppOnlyPromotionItemsList = tempOrderList;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a deals reply to the screen state. Every step after the null check runs even
        /// when the reply has no items, in which case the previous list is reused.
        /// </summary>
        async Task FilterLoadedAndUnloadedDeals(AppOnlyDealsResponse response)
        {
            if(response.PromotionsListItem != null)
            {
                SortListArray(response);

                if (!string.IsNullOrEmpty(response.PromotionValidUntil))
                {
                    // Each date text is only overwritten when the reply carries that date.
                    // Otherwise the earlier text stays.
                    SplitPromotionValidDateIntoParts(response.PromotionValidUntil, true);
                }

                if (!string.IsNullOrEmpty(response.NextPromotionStartDate))
                {
                    SplitPromotionValidDateIntoParts(response.NextPromotionStartDate, false);
                }

                if (!string.IsNullOrEmpty(response.CustomizedPromotionMessage))
                {
                    PromotionsIntroMessage = response.CustomizedPromotionMessage;
                }
            }
            
            RegisteredDealsList = new ObservableCollection<PromotionsListItem>();
            UnregisteredDealsList = new ObservableCollection<PromotionsListItem>();

            // Shares the sorted collection instead of filtering out registered deals, so
            // registered and unregistered deals both appear here.
            UnregisteredDealsList = AppOnlyPromotionItemsList;

            // Splits a "intro|description" message into the two properties. After this,
            // PromotionsIntroMessage no longer contains the '|', so a later reply without a
            // customized message will not split it again.
            SplitString(PromotionsIntroMessage);

            // The defaults apply only after the split, so text from the server always takes
            // priority.
            if (string.IsNullOrEmpty(PromotionsIntroMessage))
            {
                PromotionsIntroMessage = "Personalised deals selected JUST FOR YOU.";
            }

            if (string.IsNullOrEmpty(PromotionDescriptionMessage))
            {
                PromotionDescriptionMessage = "Load these deals to your ClubCard and the savings will be applied when you shop in-store or online.";
            }

            //refresh the view
            await RefreshViewAsync();
        }

        void SplitString(string promoMessage)
        {
            if (string.IsNullOrEmpty(promoMessage))
            {
                return;
            }

            // For example, "Deals for you|Load them now" gives two parts, setting the intro to
            // "Deals for you" and the description to "Load them now".
            var temp = promoMessage.Split('|');

            foreach(string item in temp)
            {
                // Only exactly two parts are used. With no '|' or with several, both properties
                // keep their current values. The loop applies the same two assignments once for
                // each part, so repeating them has no further effect.
                if(temp.Count() == 2)
                {
                    if (!string.IsNullOrEmpty(temp[0]))
                    {
                        PromotionsIntroMessage = temp[0];
                    }

                    if(!string.IsNullOrEmpty(temp[1]))
                    {
                        PromotionDescriptionMessage = temp[1];
                    }
                }
            }
        }
    }
}
