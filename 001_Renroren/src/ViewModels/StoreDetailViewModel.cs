/*
 * Shows the details of one store. Prepare takes a tuple of a store id and a pharmacy-selection
 * flag, keeps the id, and calls Start, which loads the store through the store locator manager.
 * Start fills the name, address, clinic and pharmacy flags and coordinates, then builds
 * StoreDetails as an ordered list of spacer, heading, opening-hours and phone lines.
 * ViewMapCommand hands the coordinates and a label to the navigation service.
 * SelectPharmacyCommand publishes a PharmacySelectedMessage naming this store and then closes the
 * screen, so both commands depend on Prepare and Start having run first.
 */
using System;
using System.Globalization;
using System.Linq;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using Renroren.PresentationHints;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using System.Collections.ObjectModel;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class StoreDetailViewModel : BaseViewModel<Tuple<int, bool>>
    {
        /// <summary>
        /// Store id taken from Item1 of the Prepare tuple; it is used for the detail request and,
        /// as text, in the selection message.
        /// </summary>
        private int _id;
        private readonly IStoreLocatorManager _storeLocatorManager;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private string _storeName;
        private string _addressSummary;
        private bool _hasPharmacy;
        private bool _hasClinic;
        private bool _isSelectingPharmacy;
        private bool _isSelectingPharmacyHidden;
        private IMvxCommand _viewMapCommand;
        private IMvxCommand _selectPharmacyCommand;

        public override string AnalyticsPageTitle => "Store Detail";

        public string StoreName
        {
            get => _storeName;
            set => SetProperty(ref _storeName, value);
        }

        public string AddressSummary
        {
            get => _addressSummary;
            set => SetProperty(ref _addressSummary, value);
        }
        public bool HasPharmacy
        {
            get => _hasPharmacy;
            set
            {
                // SetProperty returns true only when the value really changed;
                // IsSelectingPharmacy's getter reads HasPharmacy, so its binding is refreshed here
                // too.
                if (SetProperty(ref _hasPharmacy, value))
                {
                    RaisePropertyChanged(() => IsSelectingPharmacy);
                }
            }
        }

        public bool HasClinic
        {
            get => _hasClinic;
            set => SetProperty(ref _hasClinic, value);
        }

        public bool IsSelectingPharmacy
        {
            // True only when selection was requested and the loaded store has a pharmacy; until
            // Start has loaded the store, HasPharmacy is false, so this reads false.
            get => _isSelectingPharmacy && HasPharmacy;
            set
            {
                SetProperty(ref _isSelectingPharmacy, value);
                // The hidden flag follows the raw requested value, not the combined getter. With
                // selection requested for a store without a pharmacy, both IsSelectingPharmacy and
                // IsSelectingPharmacyHidden read false.
                IsSelectingPharmacyHidden = !value;
            }
        }

        public bool IsSelectingPharmacyHidden
        {
            get => _isSelectingPharmacyHidden;
            set => SetProperty(ref _isSelectingPharmacyHidden, value);
        }

        /// <summary>
        /// Display lines in on-screen order. Start only appends to this list and never clears it.
        /// </summary>
        public ObservableCollection<StoreDetailLineBase> StoreDetails { get; private set; }
        public GeoPoint GeoPoint { get; set; }

        public StoreDetailViewModel(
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
            _storeLocatorManager = manager;
            _messenger = messenger;
            StoreDetails = new ObservableCollection<StoreDetailLineBase>();
            _navigationService = navigationService;
        }

        public IMvxCommand ViewMapCommand
        {
            get
            {
                // Created once and cached. GeoPoint, StoreName and AddressSummary are read when
                // the command runs, so the label reflects the loaded store.
                return _viewMapCommand ?? (_viewMapCommand = new MvxCommand(() => _navigationService.ChangePresentation(
                    new MapPresentationHint(GeoPoint, $"Northwind {StoreName}, {AddressSummary}")
                )));
            }
        }

        public IMvxCommand SelectPharmacyCommand
        {
            get
            {
                return _selectPharmacyCommand ?? (_selectPharmacyCommand = new MvxCommand(() =>
                {
                    // The id is formatted with the invariant culture, so the text is the same on
                    // every device locale. The message is published before Close so subscribers
                    // hear of the selection while this screen still exists.
                    var selected = new PharmacySelectedMessage(this, _id.ToString(CultureInfo.InvariantCulture), StoreName, AddressSummary);
                    _messenger.Publish(selected);
                    _navigationService.Close(this);
                }));
            }
        }

        /// <summary>
        /// Item1 is the store id and Item2 asks for pharmacy-selection mode. Loading starts here
        /// rather than later in the lifecycle.
        /// </summary>
        public override void Prepare(Tuple<int, bool> parameter)
        {
            _id = parameter.Item1;
            IsSelectingPharmacy = parameter.Item2;
            Start();
        }

        public async void Start()
        {
            try
            {
                IsBusy = true;
                // If the manager returns null, every field keeps its default and StoreDetails
                // stays empty.
                var detail = await _storeLocatorManager.GetStoreDetailAsync(_id);
                if (detail != null)
                {
                    StoreName = detail.DisplayName;
                    // The null-conditional leaves AddressSummary null when the store has no
                    // address.
                    AddressSummary = detail.Address?.FormattedAddress.Trim();
                    // Without feature attributes both flags stay false, so the heading reads
                    // "Store" and no clinic section is added.
                    if (detail.FeatureAttributes != null)
                    {
                        HasClinic = detail.FeatureAttributes.Any(f => f.IsClinic);
                        HasPharmacy = detail.FeatureAttributes.Any(f => f.IsPharmacy);
                    }

                    // Copied into a new GeoPoint, which ViewMapCommand reads.
                    GeoPoint = new GeoPoint
                    {
                        Latitude = detail.GeoPoint.Latitude,
                        Longitude = detail.GeoPoint.Longitude
                    };

                    StoreDetails.Add(new StoreDetailSpace());
                    // Chosen from HasPharmacy, which was set just above.
                    StoreDetails.Add(new StoreDetailHeading { Description = HasPharmacy ? "Store & pharmacy" : "Store" });

                    // "Str" selects the store's opening-hours group. Lines come in this order:
                    // spacer, heading, store hours, phones, then the clinic section.
                    AddOpeningHours(detail, "Str");

                    if (detail.PhoneNumbers != null)
                    {
                        StoreDetails.Add(new StoreDetailSpace());
                        // Each key picks one phone group. Store and pharmacy telephones are
                        // callable; the fax is not.
                        AddPhoneNumber(detail, "StrTel", "Store telelphone", true);
                        AddPhoneNumber(detail, "PhTel", "Pharmacy tel", true);
                        AddPhoneNumber(detail, "PhFax", "Pharmacy fax", false);
                    }

                    if (HasClinic)
                    {
                        StoreDetails.Add(new StoreDetailSpace());
                        StoreDetails.Add(new StoreDetailHeading { Description = "Clinic" });
                        AddOpeningHours(detail, "Cl");
                    }
                }
            }
            catch (NotConnectedException)
            {
                IsBusy = false;
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                // Any other failure shows a generic error. The finally block clears IsBusy on
                // every path.
                ShowError("Unexpected error", "Unable to retrieve store details.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void AddOpeningHours(StoreResult detail, string key)
        {
            if (detail.OpeningHours != null)
            {
                // Uses the first group whose Name equals the key; an absent key adds no lines.
                var openingHours = detail.OpeningHours.FirstOrDefault(o => o.Name == key);
                if (openingHours != null)
                {
                    foreach (var day in openingHours.WeekdayOpenings)
                    {
                        // A day shows "Closed" when flagged closed or when both opening and
                        // closing hours are 0. For example 08:30 to 17:00 becomes "08:30 - 17:00",
                        // while 00:15 to 00:45 shows "Closed" because only the hours are compared.
                        StoreDetails.Add(new StoreDetailOpeningHours
                        {
                            Description = day.Weekday,
                            Value = day.IsClosed || (day.OpeningTime.Hour == 0 && day.ClosingTime.Hour == 0)
                                ? "Closed"
                                : $"{day.OpeningTime.Hour:D2}:{day.OpeningTime.Minute:D2} - {day.ClosingTime.Hour:D2}:{day.ClosingTime.Minute:D2}"
                        });
                    }

                    // Special days are appended after the weekdays, labelled by their name and
                    // formatted by the same rule.
                    foreach (var day in openingHours.SpecialDayOpenings)
                    {
                        StoreDetails.Add(new StoreDetailOpeningHours
                        {
                            Description = day.Name,
                            Value = day.IsClosed || (day.OpeningTime.Hour == 0 && day.ClosingTime.Hour == 0)
                                ? "Closed"
                                : $"{day.OpeningTime.Hour:D2}:{day.OpeningTime.Minute:D2} - {day.ClosingTime.Hour:D2}:{day.ClosingTime.Minute:D2}"
                        });
                    }
                }
            }
        }

        void AddPhoneNumber(StoreResult detail, string key, string description, bool canCall)
        {
            // The caller has already checked PhoneNumbers for null. Only the first group with a
            // matching Name is used.
            var phoneNumbers = detail.PhoneNumbers.FirstOrDefault(p => p.Name == key);
            if (phoneNumbers != null)
            {
                var num = 1;
                // Numbers are suffixed only when a group has more than one. Two pharmacy numbers
                // become "Pharmacy tel 1" and "Pharmacy tel 2", while a single number keeps the
                // plain description.
                var multiple = phoneNumbers.Numbers.Length > 1;
                foreach (var n in phoneNumbers.Numbers)
                {
                    StoreDetails.Add(new StoreDetailPhoneNumber
                    {
                        Description = multiple ? $"{description} {num++}" : description,
                        Value = n,
                        CanCall = canCall
                    });
                }
            }
        }
    }
}
