/*
 * Finds stores either by the device's location or by typed search text and feeds the matches into
 * three child result lists: all stores, pharmacy stores and clinic stores. Results arrive one page
 * at a time, using CurrentPageNumber and PageSize. Each non-empty page is appended to the lists
 * and also saved as JSON in storesList and the user setting StoreName. When the device is offline
 * or location is off, the location search rebuilds the lists from those saved pages. The messenger
 * drives paging through PageRequestedMessage, and a PharmacySelectedMessage from the detail screen
 * sets ShouldCloseOnVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using Renroren.Models.StoreLocator;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Reactive.Subjects;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class StoreLocatorViewModel : BaseValidationViewModel<Tuple<bool, bool>>
    {
        private readonly IStoreLocatorManager _storeLocatorManager;
        /// <summary>
        /// The subscription tokens are kept in fields for the life of the view model so the
        /// messenger subscriptions stay active.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        private readonly MvxSubscriptionToken _onPharmacySelectedToken;
        
        /// <summary>
        /// Holds one serialized result page per successful search page. A clearing search replaces
        /// it with a new list, and after each page the whole list is written to the user settings.
        /// </summary>
        public List<string> storesList;


        private readonly IMvxNavigationService _navigationService;

        private bool _filterByPharmacy;
        private string _searchCriteria;
        private string _busyMessage;
        /// <summary>
        /// Zero-based page index; the SearchCriteria setter resets it to 0.
        /// </summary>
        private int _currentPageNumber;
        private int _totalResults;
        /// <summary>
        /// Stops IncrementPageNumberAndPerformSearchAsync from starting a second page fetch while
        /// one is still running.
        /// </summary>
        private bool _isSearching;
        private bool _shouldCloseOnVisible;
        private int _pageSize = 10;

        private IMvxCommand _searchCommand;

        public override string AnalyticsPageTitle => "Store Locator";

        public StoreResultsAllViewModel StoreResultsAll { get; private set; }
        public StoreResultsPharmacyViewModel StoreResultsPharmacy { get; private set; }
        public StoreResultsClinicViewModel StoreResultsClinic { get; private set; }

        public bool FilterByPharmacy
        {
            get => _filterByPharmacy;
            set => SetProperty(ref _filterByPharmacy, value);
        }

        public string SearchCriteria
        {
            get => _searchCriteria;
            set
            {
                // The page resets on every assignment, even when the text is unchanged, so a new
                // criteria search starts at page 0.
                CurrentPageNumber = 0;
                // Stored trimmed, so "  abc " becomes "abc"; null stays null.
                SetProperty(ref _searchCriteria, value?.Trim());
            }
        }

        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        public int PageSize
        {
            get => _pageSize;
            set => SetProperty(ref _pageSize, value);
        }

        public int CurrentPageNumber
        {
            get => _currentPageNumber;
            set => SetProperty(ref _currentPageNumber, value);
        }

        public int TotalResults
        {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }

        /// <summary>
        /// With PageSize 10 and TotalResults 25, this is true at pages 0, 1 and 2 (0, 10 and 20 are
        /// below 25) and false at page 3 (30).
        /// </summary>
        public bool IncrementPageNumberEnabled => CurrentPageNumber * PageSize < TotalResults;

        public bool DecrementPageNumberEnabled => CurrentPageNumber > 0;

        public bool ShouldCloseOnVisible
        {
            get => _shouldCloseOnVisible;
            set => SetProperty(ref _shouldCloseOnVisible, value);
        }

        public IMvxCommand SearchCommand
        {
            get
            {
                // Runs a criteria search that clears the previous results.
                return _searchCommand ?? (_searchCommand = new MvxCommand(async () =>
                {
                    await SearchByCriteriaAsync();
                }));
            }
        }

        public StoreLocatorViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IStoreLocatorManager manager,
            IMvxMessenger messenger,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService
        ) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Store locator";
            BusyMessage = "Finding stores...";
            _storeLocatorManager = manager;
            // Page requests and pharmacy selections are received from other view models through
            // the shared messenger.
            _token = messenger.Subscribe<PageRequestedMessage>(OnPageRequested);
            _onPharmacySelectedToken = messenger.Subscribe<PharmacySelectedMessage>(OnPharmacySelected);
            // All three children share this messenger and navigation service. Each search fills
            // all three of them.
            StoreResultsAll = new StoreResultsAllViewModel(messenger, navigationService);
            StoreResultsPharmacy = new StoreResultsPharmacyViewModel(messenger, navigationService);
            StoreResultsClinic = new StoreResultsClinicViewModel(messenger, navigationService);
            storesList = new List<string>();
            _navigationService = navigationService;
        }

        public override void Prepare(Tuple<bool, bool> parameter)
        {
            // Item1 sets the pharmacy filter, and Item2 puts every child list into
            // pharmacy-selection mode.
            FilterByPharmacy = parameter.Item1;
            StoreResultsAll.IsSelectingPharmacy = parameter.Item2;
            StoreResultsPharmacy.IsSelectingPharmacy = parameter.Item2;
            StoreResultsClinic.IsSelectingPharmacy = parameter.Item2;
        }

        public override async void Start()
        {         
            base.Start();
        }

        private bool CheckNetworkConnectivity()
        {
            // Only full Internet access counts as connected; any other access level takes the
            // offline path.
            return Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        }

        public async Task SearchByLocationAsync(bool shouldClear = true)
        {
            var locator = CrossGeolocator.Current;
            // DesiredAccuracy is in metres.
            locator.DesiredAccuracy = 100;

            //If device is offline or location is off
            if (!CheckNetworkConnectivity() || locator.IsGeolocationEnabled == false)
            {
                // When location is off but the network is up, the location warning is shown, and
                // then saved pages are still loaded below.
                if (locator.IsGeolocationEnabled == false && CheckNetworkConnectivity() == true)
                {
                    ShowNoLocationWarning();
                    IsBusy = false;
                }

                //Load stores from local storage
                if (!string.IsNullOrWhiteSpace(_userSettings.StoreName))
                {
                    var savedStores = new List<string>();

                    // Each saved string is itself one serialized StoreListResult page, so pages
                    // are restored in the order they were fetched.
                    savedStores = JsonConvert.DeserializeObject<List<string>>(_userSettings.StoreName);
                    for (int i = 0; i < savedStores.Count(); i++)
                    {
                        var store = JsonConvert.DeserializeObject<StoreListResult>(savedStores[i]);
                        LocallySavedStores(store);
                    }

                }
                else if (!CheckNetworkConnectivity())
                {
                    // The not-connected warning appears only when offline with nothing saved. If
                    // location is off but the network is up and nothing is saved, only the
                    // location warning appears.
                    IsBusy = false;
                    ShowNotConnectedWarning();
                }
            }

            else//Do normal load
            {
                BusyMessage = "Finding stores...";
                IsBusy = false;
                try
                {
                    // Paging passes false, so new pages are appended to the current lists.
                    if (shouldClear)
                    {
                        storesList = new List<string>();
                        ClearSearchResults();
                    }
                    if (!locator.IsGeolocationEnabled)
                    {
                        ShowNoLocationWarning();
                        IsBusy = false;
                        TotalResults = 0;
                        return;
                    }

                    // If location permission is not already granted, it is requested, and the
                    // search stops unless the request grants it.
                    if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        if (results[Permission.Location] != PermissionStatus.Granted)
                        {
                            ShowNoLocationWarning();
                            IsBusy = false;
                            TotalResults = 0;
                            return;
                        }
                    }

                    if (!locator.IsGeolocationAvailable)
                    {
                        ShowNoLocationWarning();
                        IsBusy = false;
                        TotalResults = 0;
                        return;
                    }

                    // Waits up to 30 seconds for a position. A TaskCanceledException from this
                    // call is handled below.
                    var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(30000), null, false);

                    if (position != null)
                    {
                        HideNoLocationWarning();
                        // The position is searched together with the current page index and page
                        // size.
                        var storeList = await _storeLocatorManager.SearchAsync(position.Latitude, position.Longitude, CurrentPageNumber, PageSize);
                        TotalResults = storeList.Pagination.TotalResults;
                        UpdateStoreList(storeList);

                        if (storeList == null ||
                            storeList.Stores == null ||
                            storeList.Stores.Count() == 0)
                        {
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                catch (GeolocationException)
                {
                    ShowNoLocationWarning();
                    IsBusy = false;
                }
                catch (TaskCanceledException)
                {
                    // The message appears only when nothing has been loaded yet, so a failure
                    // while fetching a later page stays silent.
                    if (TotalResults == 0)
                    {
                        ShowInfoMessage("Info", "Unable to detect your current location. Try searching instead.");
                    }
                    IsBusy = false;
                }
                catch (Exception)
                {
                    // Any other failure navigates to the error screen.
                    showGenericError();
                    IsBusy = false;
                }
            }
        }

        public async Task SearchByCriteriaAsync(bool shouldClear = true)
        {
            if (!CheckNetworkConnectivity())
            {
                // Offline, no search is made and the lists are left unchanged.
                ShowNotConnectedWarning();
            }               
            else
            {
                // The heading is set before validation, so it shows the text even when the
                // criteria fail the rule.
                StoreResultsAll.FoundStores = "We found these stores near " + SearchCriteria;
                HideNoLocationWarning();


                // Validate applies the rule from ConfigureValidation, which needs at least three
                // non-space characters.
                if (Validate())
                {
                    this.IsBusy = true;
                    try
                    {
                        if (shouldClear)
                        {
                            //clears all the stores saved
                            storesList = new List<string>();
                            ClearSearchResults();
                        }

                        // The search text is sent together with the current page index and page
                        // size.
                        var storeList = await _storeLocatorManager.SearchAsync(SearchCriteria, CurrentPageNumber, PageSize);
                        TotalResults = storeList.Pagination.TotalResults;
                        UpdateStoreList(storeList);

                        if (storeList == null ||
                            storeList.Stores == null ||
                            storeList.Stores.Count() == 0)
                        {
                            IsBusy = false;
                        }
                    }
                    catch (Exception)
                    {
                        showGenericError();
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
            
        }

        private async void OnPageRequested(PageRequestedMessage message)
        {
            // Page requests that arrive while a search is busy are dropped.
            if (!IsBusy)
            {
                await IncrementPageNumberAndPerformSearchAsync();
            }
        }

        public async Task IncrementPageNumberAndPerformSearchAsync()
        {
            // Moves to the next page and searches in the current mode: empty criteria means a
            // location search, otherwise a text search. Both pass false so the new page is
            // appended.
            if (IncrementPageNumberEnabled)
            {
                if (!_isSearching)
                {
                    _isSearching = true;
                    CurrentPageNumber += 1;

                    if (string.IsNullOrWhiteSpace(SearchCriteria))
                    {
                        await SearchByLocationAsync(false);
                    }
                    else
                    {
                        await SearchByCriteriaAsync(false);
                    }
                    _isSearching = false;
                }
            }
        }

        private void UpdateStoreList(StoreListResult storeList)
        {
            if (storeList != null &&
                storeList.Stores != null &&
                storeList.Stores.Any())
            {
                // At most PageSize stores are taken. Id is parsed from Name, or -1 when Name is
                // empty. " Km" is removed from the distance, so "2.5 Km" becomes "2.5". Missing
                // distance or address fall back to placeholder text.
                var newStores = storeList.Stores.Take(PageSize).Select(s => new RenrorenPharmacyStore
                {
                    Id = !String.IsNullOrEmpty(s.Name) ? int.Parse(s.Name) : -1,
                    StoreName = s.DisplayName,
                    DistanceAway = s.FormattedDistance != null ? s.FormattedDistance.Replace(" Km", null) : "???",
                    AddressSummary = s.Address != null ? s.Address.FormattedAddress.Trim() : "?????",
                    HasClinic = s.FeatureAttributes != null && s.FeatureAttributes.Any(f => f.IsClinic),
                    HasPharmacy = s.FeatureAttributes != null && s.FeatureAttributes.Any(f => f.IsPharmacy)
                });

                //Add stores sequentially since the store order is important for maintaining the page order of the stores list
                foreach (var store in newStores.ToList())
                {
                    // The same store object goes into each list it qualifies for, so a store with
                    // both features appears in all three.
                    StoreResultsAll.StoreList.Add(store);
                    if (store.HasPharmacy)
                    {
                        StoreResultsPharmacy.StoreList.Add(store);
                    }

                    if (store.HasClinic)
                    {
                        StoreResultsClinic.StoreList.Add(store);
                    }
                }

                //Add locally saved location to file
                var strStoreList = JsonConvert.SerializeObject(storeList);
                storesList.Add(strStoreList);
                _userSettings.StoreName = JsonConvert.SerializeObject(storesList);
                
                UpdateHasResults();
            }
            // Runs whether or not stores were added. A list gets NoResultsFound only when it is
            // still empty.
            ShowNoResultsError(true);
        }

        private void LocallySavedStores(StoreListResult storeList)
        {
            if (storeList != null &&
                storeList.Stores != null &&
                storeList.Stores.Any())
            {
  
                // Maps stores the same way as UpdateStoreList but saves nothing, so restoring
                // pages does not add copies to the stored list.
                var newStores = storeList.Stores.Take(PageSize).Select(s => new RenrorenPharmacyStore
                {
                    Id = !String.IsNullOrEmpty(s.Name) ? int.Parse(s.Name) : -1,
                    StoreName = s.DisplayName,
                    DistanceAway = s.FormattedDistance != null ? s.FormattedDistance.Replace(" Km", null) : "???",
                    AddressSummary = s.Address != null ? s.Address.FormattedAddress.Trim() : "?????",
                    HasClinic = s.FeatureAttributes != null && s.FeatureAttributes.Any(f => f.IsClinic),
                    HasPharmacy = s.FeatureAttributes != null && s.FeatureAttributes.Any(f => f.IsPharmacy)
                });

                //Add stores sequentially since the store order is important for maintaining the page order of the stores list
                foreach (var store in newStores.ToList())
                {
                    StoreResultsAll.StoreList.Add(store);
                    if (store.HasPharmacy)
                    {
                        StoreResultsPharmacy.StoreList.Add(store);
                    }

                    if (store.HasClinic)
                    {
                        StoreResultsClinic.StoreList.Add(store);
                    }
                }

                UpdateHasResults();
            }
            ShowNoResultsError(true);
        }

        protected override void ConfigureValidation()
        {

            Validator.AddRule(() => SearchCriteria,
                () =>
                {
                    // "ab" fails the rule and "abc" passes. The setter has already trimmed the
                    // text, so spaces never count toward the three characters.
                    return RuleResult.Assert(!String.IsNullOrWhiteSpace(SearchCriteria) && SearchCriteria.Trim().Length >= 3, "At least 3 characters are required");
                }
            );
        }

        void ShowNoLocationWarning()
        {
            // This shows an info message; it does not set the per-list warning flags.
            ShowInfoMessage("Info", "Enable location access in settings to view stores nearest to you\nor search for one above.");
        }

        void HideNoLocationWarning()
        {
            SetNoLocationWarning(false);
        }

        /// <summary>
        /// Sets the warning flag on all three lists together; in this class it is only called with
        /// false.
        /// </summary>
        void SetNoLocationWarning(bool showWarning)
        {
            StoreResultsAll.ShowNoLocationWarning = showWarning;
            StoreResultsClinic.ShowNoLocationWarning = showWarning;
            StoreResultsPharmacy.ShowNoLocationWarning = showWarning;
        }

        void ClearSearchResults()
        {
            TotalResults = 0;
            StoreResultsAll.StoreList.Clear();
            StoreResultsPharmacy.StoreList.Clear();
            StoreResultsClinic.StoreList.Clear();
            UpdateHasResults();
            // Passes false so freshly cleared lists do not claim "no results" before the new
            // search finishes.
            ShowNoResultsError(false);
        }

        void UpdateHasResults()
        {
            StoreResultsAll.HasResults = StoreResultsAll.StoreList.Any();
            StoreResultsPharmacy.HasResults = StoreResultsPharmacy.StoreList.Any();
            StoreResultsClinic.HasResults = StoreResultsClinic.StoreList.Any();
        }

        /// <summary>
        /// Only when value is true does an empty list report NoResultsFound; false clears the flag
        /// on all three lists.
        /// </summary>
        void ShowNoResultsError(bool value)
        {
            StoreResultsAll.NoResultsFound = value && !StoreResultsAll.StoreList.Any();
            StoreResultsPharmacy.NoResultsFound = value && !StoreResultsPharmacy.StoreList.Any();
            StoreResultsClinic.NoResultsFound = value && !StoreResultsClinic.StoreList.Any();
        }

        void OnPharmacySelected(PharmacySelectedMessage message)
        {
            // Set when the detail screen reports a selected pharmacy. This class never sets it
            // back to false.
            ShouldCloseOnVisible = true;
        }

        private void showGenericError()
        {
            var errorTitle = "Error";
            var errorMessage1 = "Please try again later \n";
            var errorMessage2 = "or call us on \n\n";
            var errorMessage3 = "0800 000 000";
            var errorMessage4 = "+27 00 000 0000 (outside SA)";

            var errorMessage5 = String.Empty;

            // The error screen receives a title and five message parts, the last of them empty.
            var bundle = new Tuple<string, string, string, string, string, string>(errorTitle, errorMessage1, errorMessage2, errorMessage3, errorMessage4, errorMessage5);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(bundle);
        }
    }
}
