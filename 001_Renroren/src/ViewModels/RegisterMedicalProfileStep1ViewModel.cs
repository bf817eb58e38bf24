/*
 * Runs the first screen of pharmacy script-profile registration. It collects a title, gender,
 * physical address, preferred pharmacy, payment method and terms acceptance, and pre-fills them
 * from the customer's stored details. Prepare takes the navigation tuple, and Start loads the
 * customer details and the list of titles. A pharmacy chosen in the store locator comes back
 * through a messenger subscription. SaveCommand validates the form, then either registers the
 * patient remotely or caches the details with Akavache, and in both cases moves on to step 2 with
 * the same tuple. Medical aid details live in user settings: they are read when the request is
 * built and cleared whenever the payment method changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Interfaces;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using Renroren.Validators;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using Renroren.Helpers;
using Renroren.Managers;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    /// <summary>
    /// The navigation parameter is a tuple: whether the user came from the script profile, whether
    /// a script is being submitted, and the heading text. Prepare unpacks it, and the save paths
    /// pass it unchanged to step 2.
    /// </summary>
    public class RegisterMedicalProfileStep1ViewModel : BaseValidationViewModel<Tuple<bool, bool, string>>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly ICustomerManager _customerManager;
        private readonly ILookupManager _lookupManager;
        /// <summary>
        /// The token is kept in a field because an MvvmCross messenger subscription only lasts as
        /// long as its token is referenced. If the token were dropped, OnPharmacySelected could
        /// stop receiving messages.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        /// <summary>
        /// This stays null until GetCustomerDetailsAsync completes. The save paths and
        /// showMedicalAidView dereference it directly, so they depend on that load having
        /// succeeded.
        /// </summary>
        private CustomerResponse _customerDetails;
        private bool _isSubmittingAScript;
        private bool _isFromScriptProfile;
        /// <summary>
        /// Copied from the loaded customer's CustomerId. It is used as the patient identifier in
        /// the cached details and in the medical aid screen's data.
        /// </summary>
        private string _hybrisId;
        private MedicalAidDetails _medicalAidDetails;
        readonly IMvxNavigationService _navigationService;

        public RegisterMedicalProfileStep1ViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IPharmacyManager pharmacyManager, ICustomerManager customerManager, ILookupManager lookupManager, IMvxMessenger messenger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Address = new AddressViewModel();
            BusyMessage = "Checking pharmacy status...";
            // Setting this to false also sets IsPaymentMethodInStore to true through the mirrored
            // setters. That setter calls clearMedicalAidData, so building this view model wipes
            // any medical aid details left in user settings.
            IsPaymentMethodMedicalAid = false;
            // None of the commands in this class change this value. SaveMedicalProfileAsync
            // therefore takes the remote registration path unless a binding sets it to false.
            JoinMyMedicines = true;
            _pharmacyManager = pharmacyManager;
            _customerManager = customerManager;
            _lookupManager = lookupManager;
            _navigationService = navigationService;
            // Selections published as PharmacySelectedMessage are routed to OnPharmacySelected for
            // as long as _token is held.
            _token = messenger.Subscribe<PharmacySelectedMessage>(OnPharmacySelected);
        }

        #region presentation model properties

        public override string AnalyticsPageTitle => "Pharmacy Registration Step 1";

        private IList<DropDownItem> _titles;
        public IList<DropDownItem> Titles
        {
            get => _titles;
            set => SetProperty(ref _titles, value);
        }

        private bool _isSouthAfricanResident;
        public bool IsSouthAfricanResident
        {
            get => _isSouthAfricanResident;
            set => SetProperty(ref _isSouthAfricanResident, value);
        }

        private DropDownItem _selectedTitle;
        public DropDownItem SelectedTitle
        {
            get => _selectedTitle;
            set => SetProperty(ref _selectedTitle, value);
        }

        public bool TitleIsRequired => true;

        private bool _areTitlesLoaded;
        public bool AreTitlesLoaded
        {
            get => _areTitlesLoaded;
            set => SetProperty(ref _areTitlesLoaded, value);
        }

        /// <summary>
        /// IsMale and IsFemale are kept as opposites. For example, setting IsMale to true sets
        /// IsFemale to false; the second setter then finds IsMale already equals !false and stops.
        /// A null value mirrors as null, because !null is null for bool?.
        /// </summary>
        private bool? _isMale;
        public bool? IsMale
        {
            get => _isMale;
            set
            {
                SetProperty(ref _isMale, value);
                if (IsFemale != !value)
                    IsFemale = !value;
            }
        }

        private bool? _isFemale;
        public bool? IsFemale
        {
            get => _isFemale;
            set
            {
                SetProperty(ref _isFemale, value);
                if (IsMale != !value)
                    IsMale = !value;
            }
        }

        private bool _isGenderVisible;
        public bool IsGenderVisible
        {
            get => _isGenderVisible;
            set => SetProperty(ref _isGenderVisible, value);
        }

        private AddressViewModel _address;
        public AddressViewModel Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        /// <summary>
        /// Mirrored with IsPaymentMethodInStore. Any change here flips the in-store flag, and that
        /// flag's setter clears the stored medical aid settings.
        /// </summary>
        private bool _isPaymentMethodMedicalAid;
        public bool IsPaymentMethodMedicalAid
        {
            get => _isPaymentMethodMedicalAid;
            set
            {
                SetProperty(ref _isPaymentMethodMedicalAid, value);
                if (IsPaymentMethodInStore != !value)
                    IsPaymentMethodInStore = !value;
            }
        }

        private bool _isPaymentMethodInStore;
        public bool IsPaymentMethodInStore
        {
            get => _isPaymentMethodInStore;
            set
            {
                // Runs on every assignment, before the new value is stored, and also when the
                // mirror from IsPaymentMethodMedicalAid triggers it. Switching the payment method
                // in either direction therefore discards the saved medical aid name, number and
                // dependant code.
                clearMedicalAidData();
                SetProperty(ref _isPaymentMethodInStore, value);
                if (IsPaymentMethodMedicalAid != !value)
                    IsPaymentMethodMedicalAid = !value;
            }
        }

        private IMvxCommand _setPaymentMethodMedicalAid;
        /// <summary>
        /// Unlike SetMedicalAidAsYesCommand, this command also opens the medical aid details screen
        /// through showMedicalAidView.
        /// </summary>
        public IMvxCommand SetPaymentMethodMedicalAid => _setPaymentMethodMedicalAid ?? (_setPaymentMethodMedicalAid = new MvxCommand(() =>
        {
            showMedicalAidView();
        }));

        private string _medicalAidName;
        public string MedicalAidName
        {
            get => _medicalAidName;
            set => SetProperty(ref _medicalAidName, value);
        }

        /// <summary>
        /// Evaluated on every read from the current payment choice, so it is true only while
        /// medical aid is selected.
        /// </summary>
        public bool MedicalAidNameIsRequired => IsPaymentMethodMedicalAid;

        private string _medicalAidNumber;
        public string MedicalAidNumber
        {
            get => _medicalAidNumber;
            set => SetProperty(ref _medicalAidNumber, value);
        }

        public bool MedicalAidNumberIsRequired => IsPaymentMethodMedicalAid;

        /// <summary>
        /// Nullable so that "no dependant code" stays distinct from zero. DependantCodeIsRequired
        /// is always false, so leaving it empty is allowed.
        /// </summary>
        private int? _dependantCode;
        public int? DependantCode
        {
            get => _dependantCode;
            set => SetProperty(ref _dependantCode, value);
        }

        public bool DependantCodeIsRequired => false;

        /// <summary>
        /// The label changes once a pharmacy is chosen. The PreferredPharmacy setter raises the
        /// change for this derived property.
        /// </summary>
        public string SelectPharmacy => (PreferredPharmacy == null) ? "Select your pharmacy" : "Select a different pharmacy";

        private PharmacySummary _preferredPharmacy;
        public PharmacySummary PreferredPharmacy
        {
            get => _preferredPharmacy;
            set
            {
                // SetProperty returns false when the same reference is assigned again, so
                // SelectPharmacy is only re-announced on a real change.
                if (SetProperty(ref _preferredPharmacy, value))
                {
                    RaisePropertyChanged(() => SelectPharmacy);
                }
            }
        }

        private bool _joinMyMedicines;
        public bool JoinMyMedicines
        {
            get => _joinMyMedicines;
            set => SetProperty(ref _joinMyMedicines, value);
        }

        public string MedicalSchemeTooltip => "Which medical aid do you belong to?";

        public string DependantCodeTooltip => "Check your medical aid card for a two digit dependant code. If printed on the card, please provide it here.";

        public string PharmacyTooltip => "You can select your preferred Medora Pharmacy for collection.";

        /// <summary>
        /// Each tooltip has a Visible/Hidden pair that mirrors the same way as the gender pair, so
        /// a view can bind to either form.
        /// </summary>
        private bool _isMedicalSchemeTooltipVisible;
        public bool IsMedicalSchemeTooltipVisible
        {
            get => _isMedicalSchemeTooltipVisible;
            set
            {
                SetProperty(ref _isMedicalSchemeTooltipVisible, value);

                if (IsMedicalSchemeTooltipHidden != !value)
                    IsMedicalSchemeTooltipHidden = !value;
            }
        }

        private bool _isMedicalSchemeTooltipHidden;
        public bool IsMedicalSchemeTooltipHidden
        {
            get => _isMedicalSchemeTooltipHidden;
            set
            {
                SetProperty(ref _isMedicalSchemeTooltipHidden, value);

                if (IsMedicalSchemeTooltipVisible != !value)
                    IsMedicalSchemeTooltipVisible = !value;
            }
        }

        private bool _isDependantCodeTooltipVisible;
        public bool IsDependantCodeTooltipVisible
        {
            get => _isDependantCodeTooltipVisible;
            set
            {
                SetProperty(ref _isDependantCodeTooltipVisible, value);

                if (IsDependantCodeTooltipHidden != !value)
                    IsDependantCodeTooltipHidden = !value;
            }
        }

        private bool _isDependantCodeTooltipHidden;
        public bool IsDependantCodeTooltipHidden
        {
            get => _isDependantCodeTooltipHidden;
            set
            {
                SetProperty(ref _isDependantCodeTooltipHidden, value);

                if (IsDependantCodeTooltipVisible != !value)
                    IsDependantCodeTooltipVisible = !value;
            }
        }

        private bool _isPharmacyTooltipVisible;
        public bool IsPharmacyTooltipVisible
        {
            get => _isPharmacyTooltipVisible;
            set
            {
                SetProperty(ref _isPharmacyTooltipVisible, value);
                // This link is one-way: IsPharmacyTooltipHidden's setter does not write
                // IsPharmacyTooltipVisible back, so the two stay opposite only when changed
                // through this property.
                IsPharmacyTooltipHidden = !value;
            }
        }

        private bool _isPharmacyTooltipHidden;
        public bool IsPharmacyTooltipHidden
        {
            get => _isPharmacyTooltipHidden;
            set => SetProperty(ref _isPharmacyTooltipHidden, value);
        }

        private bool _hasAcceptedTermsAndConditions;
        public bool HasAcceptedTermsAndConditions
        {
            get => _hasAcceptedTermsAndConditions;
            set => SetProperty(ref _hasAcceptedTermsAndConditions, value);
        }

        public bool IsFromScriptProfile
        {
            get => _isFromScriptProfile;
            set => SetProperty(ref _isFromScriptProfile, value);
        }

        public bool IsSubmittingAScript
        {
            get => _isSubmittingAScript;
            set => SetProperty(ref _isSubmittingAScript, value);
        }

        /// <summary>
        /// Evaluated on read from IsSubmittingAScript. Prepare writes the backing field directly,
        /// so no change notification is raised for this text.
        /// </summary>
        public string SubheadingCopy => IsSubmittingAScript
            ? "Before we can process your scripts, we require additional information"
            : "Let's create your Script Management service account";

        private string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        #endregion

        #region commands

        private IMvxCommand _setGenderAsMaleCommand;

        /// <summary>
        /// Only IsMale is assigned; IsFemale follows through the mirrored setter.
        /// </summary>
        public IMvxCommand SetGenderAsMaleCommand => _setGenderAsMaleCommand ?? (_setGenderAsMaleCommand = new MvxCommand(() =>
        {
            IsMale = true;
        }));

        private IMvxCommand _setGenderAsFemaleCommand;

        public IMvxCommand SetGenderAsFemaleCommand => _setGenderAsFemaleCommand ?? (_setGenderAsFemaleCommand = new MvxCommand(() =>
        {
            IsMale = false;
        }));

        private IMvxCommand _setMedicalAidAsYesCommand;

        /// <summary>
        /// Sets the flag without opening the medical aid screen. The mirror still flips the
        /// in-store flag, which clears the saved medical aid settings.
        /// </summary>
        public IMvxCommand SetMedicalAidAsYesCommand => _setMedicalAidAsYesCommand ?? (_setMedicalAidAsYesCommand = new MvxCommand(() =>
        {
            IsPaymentMethodMedicalAid = true;
        }));

        private IMvxCommand _setMedicalAidAsNoCommand;

        public IMvxCommand SetMedicalAidAsNoCommand => _setMedicalAidAsNoCommand ?? (_setMedicalAidAsNoCommand = new MvxCommand(() =>
        {
            IsPaymentMethodMedicalAid = false;
        }));

        private IMvxAsyncCommand _saveCommand;

        /// <summary>
        /// Created lazily once and cached, so repeated bindings share one async command instance.
        /// </summary>
        public IMvxAsyncCommand SaveCommand => _saveCommand ?? (_saveCommand = new MvxAsyncCommand(SaveMedicalProfileAsync));

        private IMvxCommand _selectPharmacyCommand;

        public IMvxCommand SelectPharmacyCommand => _selectPharmacyCommand ?? (_selectPharmacyCommand = new MvxCommand(() =>
        {
            // Both flags are passed to the store locator as true. The chosen pharmacy arrives here
            // when a PharmacySelectedMessage is published and handled by OnPharmacySelected.
            bool _isFromRegistrationStep1 = true;
            bool _isDefaultPreferredPharmacy = true;

            Tuple<bool, bool> parameter = new Tuple<bool, bool>(_isFromRegistrationStep1, _isDefaultPreferredPharmacy);
            _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(parameter); 
        }));

        private IMvxCommand _toggleMedicalSchemeTooltipCommand;

        /// <summary>
        /// Flips this tooltip. Opening it closes the other two, so the toggle commands leave at
        /// most one tooltip open.
        /// </summary>
        public IMvxCommand ToggleMedicalSchemeTooltipCommand => _toggleMedicalSchemeTooltipCommand ?? (_toggleMedicalSchemeTooltipCommand = new MvxCommand(() =>
        {
            IsMedicalSchemeTooltipVisible = !IsMedicalSchemeTooltipVisible;

            if (IsMedicalSchemeTooltipVisible)
            {
                IsPharmacyTooltipVisible = false;
                IsDependantCodeTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleDependantCodeTooltipCommand;

        public IMvxCommand ToggleDependantCodeTooltipCommand => _toggleDependantCodeTooltipCommand ?? (_toggleDependantCodeTooltipCommand = new MvxCommand(()
            =>
        {
            IsDependantCodeTooltipVisible = !IsDependantCodeTooltipVisible;

            if (IsDependantCodeTooltipVisible)
            {
                IsPharmacyTooltipVisible = false;
                IsMedicalSchemeTooltipVisible = false;
            }
        }));

        private IMvxCommand _togglePharmacyTooltipCommand;

        public IMvxCommand TogglePharmacyTooltipCommand => _togglePharmacyTooltipCommand ?? (_togglePharmacyTooltipCommand = new MvxCommand(() =>
        {
            IsPharmacyTooltipVisible = !IsPharmacyTooltipVisible;

            if (IsPharmacyTooltipVisible)
            {
                IsMedicalSchemeTooltipVisible = false;
                IsDependantCodeTooltipVisible = false;
            }
        }));

        public bool AreAnyTooltipsVisible => IsMedicalSchemeTooltipVisible || IsPharmacyTooltipVisible || IsDependantCodeTooltipVisible;

        private IMvxCommand _closeTooltipsCommand;

        /// <summary>
        /// Because the toggle commands keep only one tooltip open, closing the first visible one
        /// found is enough. The toggle turns it off without opening another.
        /// </summary>
        public IMvxCommand CloseTooltipsCommand => _closeTooltipsCommand ?? (_closeTooltipsCommand = new MvxCommand(() =>
        {
            if (IsMedicalSchemeTooltipVisible)
            {
                ToggleMedicalSchemeTooltipCommand.Execute();
            }
            else if (IsDependantCodeTooltipVisible)
            {
                ToggleDependantCodeTooltipCommand.Execute();
            }
            else if (IsPharmacyTooltipVisible)
            {
                TogglePharmacyTooltipCommand.Execute();
            }
        }));

        /// <summary>
        /// Unlike the other commands, this one is not cached: each read of the property builds a
        /// new command.
        /// </summary>
        public IMvxCommand TermsAndConditionsCommand => new MvxCommand(() =>
        {
            OpenWebView("https://pharmacy.example/legalHelp?utm_medium=app&utm_source=app");
        });

        /// <summary>
        /// async void, so callers cannot await the navigation. An empty or null link does nothing.
        /// The second tuple item is passed to the web view screen as true.
        /// </summary>
        private async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                Tuple<string, bool> parameter = new Tuple<string, bool>(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(parameter);
            }
        }

        private IMvxCommand _toggleHasAcceptedTermsAndConditionsCommand;
        public IMvxCommand ToggleHasAcceptedTermsAndConditionsCommand => _toggleHasAcceptedTermsAndConditionsCommand ?? (_toggleHasAcceptedTermsAndConditionsCommand = new MvxCommand(() =>
        {
            HasAcceptedTermsAndConditions = !HasAcceptedTermsAndConditions;
        }));

        private bool _isGenderEnabled;

        public bool IsGenderEnabled
        {
            get
            {
                // The getter recomputes the value from IsSouthAfricanResident on every read,
                // raising a change when it differs. A value written through the setter is replaced
                // by the derived one on the next read.
                SetProperty(ref _isGenderEnabled, !IsSouthAfricanResident);
                return _isGenderEnabled;
            }
            set => _isGenderEnabled = value;
        }
        #endregion

        /// <summary>
        /// These rules are checked together by Validate() in SaveMedicalProfileAsync and one at a
        /// time by Validate(() =&gt; ...) calls such as the one in OnPharmacySelected.
        /// </summary>
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => SelectedTitle, "Title can't be empty");
            Validator.AddRequiredRule(() => Address.AddressLine1, "Physical address line 1 can't be empty");
            Validator.AddRequiredRule(() => PreferredPharmacy, "Pharmacy is required");

            // The gender choice is required only while the gender selector is shown. When gender
            // came from the customer record, the rule always passes.
            Validator.AddRule(() => IsMale, () => RuleResult.Assert(!IsGenderVisible || IsMale.HasValue, "Are you male or female?"));

            Validator.AddRule(() => Address.AddressLine1, () => RuleResult.Assert(Address.AddressLine1.Length <= 30, "Address line 1 must be 30 characters or less"));
            Validator.AddRule(() => Address.AddressLine2, () => RuleResult.Assert(string.IsNullOrWhiteSpace(Address.AddressLine2) || Address.AddressLine2.Length <= 30, "Address line 2 must be 30 characters or less"));
            Validator.AddRule(() => Address.Suburb, () => RuleResult.Assert(string.IsNullOrWhiteSpace(Address.Suburb) || Address.Suburb.Length <= 30, "Suburb must be 30 characters or less"));
            // Postcodes are always checked against the South African format, whatever country the
            // customer record holds.
            Validator.AddRule(() => Address.Postcode, () => RuleResult.Assert(PostcodeValidator.IsValid(Address.Postcode, Country.SouthAfrica.GetCode()), "Postcode is not valid"));

            Validator.AddRule(() => HasAcceptedTermsAndConditions, () => RuleResult.Assert(HasAcceptedTermsAndConditions, "Terms & conditions need to be accepted in order to continue."));
        }

        /// <summary>
        /// Writes the backing fields rather than the properties, so no property-changed events fire
        /// for the two flags.
        /// </summary>
        public override void Prepare(Tuple<bool, bool, string> parameter)
        {
            _isFromScriptProfile = parameter.Item1;
            _isSubmittingAScript = parameter.Item2;
            Heading = parameter.Item3;
        }

        /// <summary>
        /// Starts the customer-detail and title loads. Each loader catches and reports its own
        /// errors.
        /// </summary>
        public override void Start()
        {
            base.Start();

            IsBusy = true;

            try
            {
                GetCustomerDetailsAsync();
                GetTitlesAsync();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a summary from the message's id, name and address, then re-runs only the pharmacy
        /// rule. A "Pharmacy is required" error shown earlier clears without validating the whole
        /// form.
        /// </summary>
        private void OnPharmacySelected(PharmacySelectedMessage message)
        {
            PreferredPharmacy = new PharmacySummary()
            {
                Id = message.Id,
                Name = message.Name,
                Address = message.Address
            };
            Validate(() => PreferredPharmacy);
        }

        /// <summary>
        /// Fills the gender and address fields from the customer record. If the session has
        /// expired, the user is logged out; other failures show a warning or the generic error
        /// screen.
        /// </summary>
        private async Task GetCustomerDetailsAsync()
        {
            try
            {
                _customerDetails = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
                _hybrisId = _customerDetails?.CustomerId;
                // The id is also saved to user settings, so it remains available outside this view
                // model.
                _userSettings.HybrisId = _hybrisId;

                // The gender selector is shown only when the record has no gender.
                IsGenderVisible = string.IsNullOrEmpty(_customerDetails.Gender);
                IsSouthAfricanResident = _customerDetails.IsSaResident;

                if (IsGenderVisible)
                {
                    // For South African residents, a starting choice is derived from the ID
                    // number. Non-residents start with no choice, so the gender rule requires them
                    // to pick one.
                    if (_customerDetails.IsSaResident)
                        IsMale = IdNumberValidator.IsMale(_customerDetails.IdNumber);
                }
                else
                {
                    // A stored gender of "1" means male; any other non-empty value is treated as
                    // female.
                    IsMale = _customerDetails.Gender == "1" ? true : false;
                }

                var address = _customerDetails?.AddressDetails;

                if (address != null)
                {
                    // The address is only pre-filled when it has a first line and its country is
                    // either absent or South Africa, matching the South African postcode rule.
                    if (address?.AddressLine1 != null &&
                        (address.Country == null || address.Country.IsoCode == Country.SouthAfrica.GetCode()))
                    {
                        // Matches postal-style addresses, case-insensitively. For example, "P.O.
                        // Box 12" matches: "P", ".", "O", ".", a space, then "Box". "PO Box",
                        // "posbus", "private bag" and "postnet" also match.
                        var blackList = new System.Text.RegularExpressions.Regex("p\\.?\\s?o\\.?\\s?box|posbus|private bag|postnet", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        // If either line looks like a postal address, no field is copied, so the
                        // form never mixes a postal line with a physical one.
                        if (!blackList.IsMatch(address.AddressLine1) && (address.AddressLine2 == null || !blackList.IsMatch(address.AddressLine2)))
                        {
                            Address.AddressLine1 = address.AddressLine1;
                            Address.AddressLine2 = address.AddressLine2;
                            Address.Suburb = address.Suburb;
                            Address.Postcode = address.PostalCode;
                        }
                    }
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                // The bundle carries the __CLEAR_STACK__ key with an empty value, and the user is
                // sent back to the start screen after logout.
                MvxBundle bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                showGenericError();
            }
        }

        /// <summary>
        /// Does nothing if any validation rule fails. Otherwise it either registers remotely, which
        /// navigates to step 2 only on success, or caches locally and always navigates to step 2.
        /// </summary>
        private async Task SaveMedicalProfileAsync()
        {
            if (Validate())
            {
                if (JoinMyMedicines)
                {
                    await RegisterMyMedicinesUserAsync();
                }
                else
                {
                    //cache locally
                    await CachePatientDetailsAsync();
                    Tuple<bool, bool, string> parameter = new Tuple<bool, bool, string>(_isFromScriptProfile, _isSubmittingAScript, Heading);
                    await _navigationService.Navigate<RegisterMedicalProfileStep2ViewModel, Tuple<bool, bool, string>>(parameter);
                }
            }
        }

        /// <summary>
        /// Builds a RegisterPatientRequest from the form and the loaded customer record and sends
        /// it to the pharmacy manager. On a "Success" code it stores the registration status and
        /// MarconiId, then opens step 2. Each failure path resets IsBusy before reporting.
        /// </summary>
        private async Task RegisterMyMedicinesUserAsync()
        {
            BusyMessage = "Creating your script profile...";
            IsBusy = true;

            MedicalAidDetails medicalAid = new MedicalAidDetails();

            // Medical aid details come from user settings, not from this view model's
            // MedicalAidName or MedicalAidNumber properties. If no name is stored, an empty
            // MedicalAidDetails is used.
            if (IsPaymentMethodMedicalAid)
            {
                medicalAid = UpdateMedicalAidDetails(false);
            }

            try
            {
                // Takes the first contact entry whose TypeId is "2". If there is none, or the list
                // is null, ContactNumber is sent as null.
                var phoneNumber = _customerDetails.ContactDetails?.FirstOrDefault(c => c.TypeId == "2");
                var dob = new DateTime();
                var dobParsed = "";

                // An empty DOB is sent as an empty string. Otherwise it is reformatted; for
                // example, a parsed 1 May 1990 is sent as "1990-05-01".
                if (!string.IsNullOrEmpty(_customerDetails.DOB))
                {
                    dob = Convert.ToDateTime(_customerDetails.DOB);
                    dobParsed = dob.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                }

                var patientDetails = new RegisterPatientRequest
                {
                    Title = SelectedTitle.Id,
                    FirstName = _customerDetails.FirstName,
                    LastName = _customerDetails.LastName,
                    ClubCardId = _customerDetails.LoyaltyDetails?.ClubCardNumber,
                    ContactNumber = phoneNumber?.Number,
                    DateOfBirth = dobParsed,
                    Gender = IsMale == true ? "M" : "F",
                    IdNumber = _customerDetails.IdNumber,
                    MyMedicinePatient = JoinMyMedicines,
                    PhysicalAddress = new PatientPhysicalAddress()
                    {
                        Line1 = Address.AddressLine1,
                        Line2 = Address.AddressLine2 ?? string.Empty,
                        Suburb = Address.Suburb,
                        PostalCode = Address.Postcode,
                    },
                    MedicalAid = IsPaymentMethodMedicalAid ? medicalAid : null,
                    AcceptGeneric = true,
                    PreferredPharmacy = PreferredPharmacy.Id
                };

                // ConfigureAwait(false) means the code after this point, including the navigation
                // to step 2, may run off the calling thread.
                var response = await _pharmacyManager.RegisterPatientAsync(patientDetails).ConfigureAwait(false);

                IsBusy = false;

                // The stored medical aid settings are cleared whether or not registration
                // succeeded.
                clearMedicalAidData();

                if (response.Code == "Success")
                {
                    // The registration is recorded as not yet validated, and the returned
                    // MarconiId is saved for later use, such as the cached patient details and the
                    // medical aid screen.
                    _userSettings.PharmacyRegistrationStatus = PharmacyRegistrationStatus.RegisteredButNotValidated;
                    _userSettings.MarconiId = response.MarconiId;

                    Tuple<bool, bool, string> parameter = new Tuple<bool, bool, string>(_isFromScriptProfile, _isSubmittingAScript, Heading);
                    await _navigationService.Navigate<RegisterMedicalProfileStep2ViewModel, Tuple<bool, bool, string>>(parameter);
                }
                else
                {
                    showGenericError();
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                MvxBundle bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (NotConnectedException)
            {
                IsBusy = false;
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                IsBusy = false;
                showGenericError();
            }
        }

        /// <summary>
        /// Writes a PatientDetailsResponse shaped like a server reply, marked not validated and not
        /// a MyMedicine patient. This keeps the entered details available for the rest of the
        /// registration. This method has no try/catch, so parse or cache errors reach SaveCommand.
        /// </summary>
        private async Task CachePatientDetailsAsync()
        {
            //save the user details to local stores so we don't lose it during the rest of the registration process
            IsBusy = true;
            var phoneNumber = _customerDetails.ContactDetails?.FirstOrDefault(c => c.TypeId == "2");

            var medicalAid = new MedicalAidDetails();

            if (IsPaymentMethodMedicalAid)
            {
                medicalAid = UpdateMedicalAidDetails(false);
            }

            // Parsed with the invariant culture. An empty DOB becomes null and is stored as an
            // empty string.
            var dob = string.IsNullOrEmpty(_customerDetails.DOB) ? (DateTime?)null : DateTime.Parse(_customerDetails.DOB, System.Globalization.CultureInfo.InvariantCulture);

            var response = new PatientDetailsResponse
            {
                Patient = new PatientDetailsResponse.PatientObject
                {
                    IsValidated = false,
                    PatientIdentifier = new PatientId
                    {
                        HybrisId = _hybrisId,
                        MarconiId = _userSettings.MarconiId
                    },
                    PatientDetails = new PatientDetailsResponse.Details
                    {
                        ContactNumber = phoneNumber?.Number,
                        FirstName = _customerDetails.FirstName,
                        LastName = _customerDetails.LastName,
                        DOB = dob?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
                        Gender = IsMale == true ? "M" : "F",
                        IdNumber = _customerDetails.IdNumber,
                        IsMyMedicinePatient = false,
                        Title = SelectedTitle.Id,
                        PreferredPharmacyList = PreferredPharmacy.Id,
                        ClubCardId = _customerDetails.LoyaltyDetails?.ClubCardNumber,
                        PhysicalAddress = new PatientPhysicalAddress
                        {
                            Line1 = Address.AddressLine1,
                            Line2 = Address.AddressLine2 ?? string.Empty,
                            Suburb = Address.Suburb,
                            PostalCode = Address.Postcode
                        },
                        MedicalAid = IsPaymentMethodMedicalAid ? medicalAid : null
                    }
                }
            };

            // Stored in Akavache's LocalMachine cache under the name of the
            // CacheKey.PatientDetails value. A later insert with the same key replaces this entry.
            await Akavache.BlobCache.LocalMachine.InsertObject(CacheKey.PatientDetails.ToString(), response);
            IsBusy = false;
        }

        /// <summary>
        /// Loads the drop-down titles and sets AreTitlesLoaded once they arrive. Without titles the
        /// form cannot pass the required-title rule, so on failure this screen is closed before the
        /// warning or error is shown.
        /// </summary>
        private async Task GetTitlesAsync()
        {
            try
            {
                Titles = await _lookupManager.GetTitlesAsync().ConfigureAwait(false);
                AreTitlesLoaded = true;
            }
            catch (NotConnectedException)
            {
                await _navigationService.Close(this);
                ShowNotConnectedWarning();
            }
            catch (Exception ex)
            {
                await _navigationService.Close(this);
                showGenericError();
            }
        }

        /// <summary>
        /// With isForDependent false and a non-blank name in settings, it copies the name, number
        /// and dependant code into a new MedicalAidDetails and keeps it in _medicalAidDetails. In
        /// every other case it returns an empty object.
        /// </summary>
        private MedicalAidDetails UpdateMedicalAidDetails(bool isForDependent)
        {
            var medicalAidDetails = new MedicalAidDetails();
            if (!isForDependent && !string.IsNullOrWhiteSpace(_userSettings.MedicalAidName))
            {
                medicalAidDetails.Name = _userSettings.MedicalAidName;
                medicalAidDetails.Number = _userSettings.MedicalAidNumber;
                medicalAidDetails.DependantCode = _userSettings.MedicalAidDependentCode;
                _medicalAidDetails = medicalAidDetails;
            }

            return medicalAidDetails;
        }
        private bool _medicalAidPopUpShown;
        private bool _hasMedicalAidData;

        /// <summary>
        /// Nulls the three medical aid values in user settings, which UpdateMedicalAidDetails
        /// reads. It runs whenever the payment method changes and after each registration attempt.
        /// </summary>
        public void clearMedicalAidData()
        {
            _userSettings.MedicalAidName = null;
            _userSettings.MedicalAidNumber = null;
            _userSettings.MedicalAidDependentCode = null;
        }

        /// <summary>
        /// Selects medical aid payment and opens the medical aid details screen. That screen
        /// receives patient identity, contact, pharmacy and address data, with blank medical aid
        /// fields and dependant index 0.
        /// </summary>
        public void showMedicalAidView()
        {
            try
            {

                var phoneNumber = _customerDetails.ContactDetails?.FirstOrDefault(c => c.TypeId == "2");
                // If medical aid was not already selected, this flips the in-store flag, which
                // clears the stored medical aid settings before the details screen opens.
                IsPaymentMethodMedicalAid = true;
                MedicalAidPopUpShown = true;
                var address = PatientAddress();
                MedicalAidData medical = new MedicalAidData()
                {
                    HybrisId = _hybrisId,
                    MarconiId = _userSettings.MarconiId,
                    FirstName = _customerDetails.FirstName,
                    LastName = _customerDetails.LastName,
                    ContactNumber = phoneNumber?.Number,
                    PreferredPharmacy = PreferredPharmacy != null ? PreferredPharmacy.ToString() : "",
                    Line1PhysicalAddress = address.AddressLine1,
                    Line2PhysicalAddress = address.AddressLine2,
                    Suburb = address.Suburb,
                    Postalcode = address.Postcode,

                    MedicalAidName = string.Empty,
                    MedicalAidNumber = string.Empty,
                    MedicalAidCode = string.Empty,
                    MedicalAidDependantCode = 0,
                    DependantIndex = 0,
                    IsForDependent = false
                };

                // The navigation task is not awaited, so only exceptions thrown synchronously
                // before this call reach the catch below.
                _navigationService.Navigate<MedicalAidDetailsViewModel, MedicalAidData>(medical);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// When Address is set, the same instance is returned rather than a copy, so the medical
        /// aid data reads the live form values. Only when Address is null is a blank instance with
        /// empty strings built.
        /// </summary>
        private AddressViewModel PatientAddress()
        {
            AddressViewModel addressViewModel = new AddressViewModel();
            if (Address != null)
            {
                addressViewModel = Address;
            }
            else
            {
                addressViewModel.AddressLine1 = "";
                addressViewModel.AddressLine2 = "";
                addressViewModel.Suburb = "";
                addressViewModel.Postcode = "";
            }
            return addressViewModel;
        }

        public bool MedicalAidPopUpShown
        {
            get => _medicalAidPopUpShown;
            set => SetProperty(ref _medicalAidPopUpShown, value);
        }

        public bool HasMedicalAidData
        {
            get => _hasMedicalAidData;
            set => SetProperty(ref _hasMedicalAidData, value);
        }

        /// <summary>
        /// Opens the pharmacy error screen with a six-string tuple: a header, three body parts, an
        /// alternate contact line and an empty button text.
        /// </summary>
        void showGenericError()
        {
            string header = "Pharmacy Error";
            string body = "Please try again later \n";
            string body1 = "or call us on \n\n";
            string body2 = "0800 000 000";
            string body3 = "+27 00 000 0000 (outside SA)";
            string btnText = string.Empty;
          
            var tuple = new Tuple<string, string, string, string, string, string>
                    (header, body, body1, body2, body3, btnText);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tuple);
        }
    }
}
