/*
 * Loads the signed-in customer's profile through ICustomerManager, copies it into bindable
 * properties and lets each section of the screen be opened for editing by its own command. Setters
 * pass change notifications on to the derived summaries and check single fields once the input is
 * long enough to check, while ConfigureValidation holds the full rule set that SaveAsync runs
 * before sending anything. SaveAsync builds an update request through UpdateUserAsync, turns known
 * 400 messages from the server into field errors, and UpdateFieldEditing then opens the sections
 * that hold errors. _updateProfileDataFlag is shared by loading and saving and decides whether the
 * contact summaries return a stored string or compute one from the consent flags. If the user
 * turns out not to be logged in during a load or a save, they are logged out and sent to
 * StartViewModel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Validators;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Takes an object navigation parameter, which Prepare ignores; validation, IsBusy, Errors and
    /// the error popups come from BaseValidationViewModel.
    /// </summary>
    public class MyProfileViewModel : BaseValidationViewModel<object>
    {
        private readonly ICustomerManager _customerManager;
        /// <summary>
        /// Filled from the response's Gender on load and sent back as Gender on update; no bound
        /// property exposes it, so the screen cannot change it.
        /// </summary>
        private bool _isMale;
        /// <summary>
        /// Loyalty card number from the last load; UpdateUserAsync sends it as MemberId and sets
        /// HasClubCard on the request from whether it is non-empty.
        /// </summary>
        private string _clubCardNumber;
        /// <summary>
        /// The email address as loaded; the EmailAddress setter compares against it to decide
        /// whether a password is needed.
        /// </summary>
        private string _originalEmailAddress;
        /// <summary>
        /// Kept from the last response that carried a non-null id and sent back as CustomerId.
        /// </summary>
        private string _customerId;
        /// <summary>
        /// False from Start until a load gets a non-null response or an update is sent; while false
        /// and user settings hold a summary, the contact summary getters return their backing
        /// fields instead of computing.
        /// </summary>
        private bool _updateProfileDataFlag;
        private readonly IMvxNavigationService _navigationService;

        public MyProfileViewModel(
            IMvxLogProvider logProvider,
            ICustomerManager customerManager,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService
        ) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // The date-of-birth section starts closed; EditDateOfBirthCommand opens it.
            Heading = "My profile";
            IsEditingDateOfBirth = false;
            _customerManager = customerManager;
            _navigationService = navigationService;
        }

        public override void Prepare(object parameter)
        {
            // no initialisation required
        }

        public override string AnalyticsPageTitle => "Ellipsis My Profile";

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                // SetProperty returns true only on a real change, so NameSummary is re-raised only
                // then.
                if (SetProperty(ref _firstName, value))
                    RaisePropertyChanged(() => NameSummary);
            }
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                if (SetProperty(ref _lastName, value))
                    RaisePropertyChanged(() => NameSummary);
            }
        }

        /// <summary>
        /// Null parts print as empty, so FirstName "Ann" with a null LastName gives "Ann " with a
        /// trailing space.
        /// </summary>
        public string NameSummary => $"{FirstName} {LastName}";

        private bool _isSouthAfricanResident;
        public bool IsSouthAfricanResident
        {
            get => _isSouthAfricanResident;
            set
            {
                // Residency decides whether the date of birth can be edited by hand, so the
                // command's CanExecute and both visibility flags that read it must be refreshed
                // together.
                if (SetProperty(ref _isSouthAfricanResident, value))
                {
                    EditDateOfBirthCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(() => CanEditButIsNotEditingDateOfBirth);
                    RaisePropertyChanged(() => CanEditAndIsEditingDateOfBirth);
                }
            }
        }
        private string _idNumber;
        public string IdNumber
        {
            get => _idNumber;
            set
            {
                if (SetProperty(ref _idNumber, value))
                {
                    // Checking and prefill wait until exactly 13 characters are entered, so a
                    // half-typed number shows no error.
                    if (!string.IsNullOrWhiteSpace(_idNumber) && _idNumber.Length == 13)
                    {
                        Validate(() => IdNumber);

                        // prefill date of birth if the id number is valid (doesn't fire if the date is invalid)
                        var dateOfBirth = IdNumberValidator.GetDateOfBirth(_idNumber);
                        // The date goes through the DateOfBirth setter, so a prefilled date is
                        // validated there as well.
                        if (dateOfBirth.HasValue)
                            DateOfBirth = dateOfBirth;
                    }
                }
            }
        }

        private DateTime? _dateOfBirth;
        public DateTime? DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                // Clearing the date to null skips validation here; the empty date is only reported
                // when Validate runs on save, where the rule fails for non-residents.
                if (SetProperty(ref _dateOfBirth, value))
                {
                    if (_dateOfBirth != null) // date is valid (not out of range)
                    {
                        Validate(() => DateOfBirth);
                    }
                }
            }
        }

        private string _emailAddress;
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (SetProperty(ref _emailAddress, value))
                {
                    // The comparison is ordinal, so changing only the letter case also asks for a
                    // password, and typing the loaded address back in clears the request.
                    RequiresPassword = _originalEmailAddress != value;
                }
            }
        }

        private bool _requiresPassword;
        public bool RequiresPassword
        {
            get => _requiresPassword;
            set
            {
                // Unlike most setters here, the dependent flag is raised even when the value did
                // not change.
                SetProperty(ref _requiresPassword, value);
                RaisePropertyChanged(() => EmailInputShouldBeAtBottomOfEmailView);
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private string _cellNumber;
        public string CellNumber
        {
            get => _cellNumber;
            set
            {
                if (SetProperty(ref _cellNumber, value))
                {
                    // Checked only at exactly 10 characters, so partial input is not flagged while
                    // typing.
                    if (!string.IsNullOrEmpty(_cellNumber) && _cellNumber.Length == 10)
                    {
                        Validate(() => CellNumber);
                    }
                }
            }
        }

        private AddressViewModel _physicalAddress;
        public AddressViewModel PhysicalAddress
        {
            get => _physicalAddress;
            set
            {
                // Only replacing the whole object re-raises AddressSummary; edits to its fields do
                // not, which is why the load raises it itself after filling them in.
                if (SetProperty(ref _physicalAddress, value))
                    RaisePropertyChanged(() => AddressSummary);
            }
        }

        private bool _areCountriesLoaded;
        public bool AreCountriesLoaded
        {
            get => _areCountriesLoaded;
            set => SetProperty(ref _areCountriesLoaded, value);
        }

        public string AddressSummary
        {
            get
            {
                if (PhysicalAddress == null)
                    return string.Empty;

                var address = new List<string> { PhysicalAddress.AddressLine1 };

                if (!string.IsNullOrEmpty(PhysicalAddress.AddressLine2))
                    address.Add(PhysicalAddress.AddressLine2);

                address.Add(PhysicalAddress.Suburb);
                address.Add(PhysicalAddress.Postcode);

                if (PhysicalAddress.SelectedCountry != null)
                    address.Add(PhysicalAddress.SelectedCountry.Title);

                return string.Join("\n", address);
            }
        }

        /// <summary>
        /// Every address rule in ConfigureValidation passes when this is false, so the address is
        /// only checked when HasClubCard is true.
        /// </summary>
        public bool IsAddressVisible => HasClubCard; // If the member doesn't already have a physical cart - don't show the address fields

        private bool _isEditingIdNumber;
        public bool IsEditingIdNumber
        {
            get => _isEditingIdNumber;
            set => SetProperty(ref _isEditingIdNumber, value);
        }

        private bool _isEditingDateOfBirth;
        public bool IsEditingDateOfBirth
        {
            get => _isEditingDateOfBirth;
            set
            {
                if (SetProperty(ref _isEditingDateOfBirth, value))
                {
                    RaisePropertyChanged(() => CanEditButIsNotEditingDateOfBirth);
                    RaisePropertyChanged(() => CanEditAndIsEditingDateOfBirth);
                }
            }
        }

        /// <summary>
        /// The two flags never both hold; both are false for residents, whose date of birth comes
        /// from the ID number.
        /// </summary>
        public bool CanEditButIsNotEditingDateOfBirth => !IsSouthAfricanResident && !IsEditingDateOfBirth;
        public bool CanEditAndIsEditingDateOfBirth => !IsSouthAfricanResident && IsEditingDateOfBirth;

        private bool _isEditingName;
        public bool IsEditingName
        {
            get => _isEditingName;
            set => SetProperty(ref _isEditingName, value);
        }

        private bool _isEditingEmailAddress;
        public bool IsEditingEmailAddress
        {
            get => _isEditingEmailAddress;
            set
            {
                // Raised on every set, as in RequiresPassword, since the dependent flag reads both
                // values.
                SetProperty(ref _isEditingEmailAddress, value);
                RaisePropertyChanged(() => EmailInputShouldBeAtBottomOfEmailView);
            }
        }

        /// <summary>
        /// Returns true in one case only: the email section is open and no password is required.
        /// </summary>
        public bool EmailInputShouldBeAtBottomOfEmailView
        {
            get
            {
                // email address is always hidden when it isn't being edited
                if (!IsEditingEmailAddress)
                    return false;

                // email address and password are both visible when the email is being edited and requires a password
                if (IsEditingEmailAddress && RequiresPassword)
                    return false;

                // only email address is visible when the email is being edited and doesn't require a password
                if (IsEditingEmailAddress && !RequiresPassword)
                    return true;

                return false;
            }
        }

        private bool _isEditingCellNumber;
        public bool IsEditingCellNumber
        {
            get => _isEditingCellNumber;
            set => SetProperty(ref _isEditingCellNumber, value);
        }

        private bool _isEditingAddress;
        public bool IsEditingAddress
        {
            get => _isEditingAddress;
            set => SetProperty(ref _isEditingAddress, value);
        }

        private bool _allowBenefitsContactViaEmail;
        public bool AllowBenefitsContactViaEmail
        {
            get => _allowBenefitsContactViaEmail;
            set
            {
                // The single "at least one option" rule is registered under
                // AllowBenefitsContactViaSms, so changing the email flag must re-check that name
                // too.
                if (SetProperty(ref _allowBenefitsContactViaEmail, value))
                {
                    Validate(() => AllowBenefitsContactViaSms);
                    RaisePropertyChanged(() => ContactCashbackSummary);
                }
            }
        }

        /// <summary>
        /// Both flags compare ClubCardType with None; only the view reads them.
        /// </summary>
        public bool AddressViewHidden => ClubCardType == ClubCardType.None;
        public bool ContactViewHidden => ClubCardType == ClubCardType.None;

        private bool _allowBenefitsContactViaSms;
        public bool AllowBenefitsContactViaSms
        {
            get => _allowBenefitsContactViaSms;
            set
            {
                if (SetProperty(ref _allowBenefitsContactViaSms, value))
                {
                    Validate(() => AllowBenefitsContactViaSms);
                    RaisePropertyChanged(() => ContactCashbackSummary);
                }
            }
        }

        private bool _allowMarketingContactViaEmail;
        public bool AllowMarketingContactViaEmail
        {
            get => _allowMarketingContactViaEmail;
            set
            {
                if (SetProperty(ref _allowMarketingContactViaEmail, value))
                    RaisePropertyChanged(() => ContactMarketingSummary);
            }
        }

        private bool _allowMarketingContactViaSms;
        public bool AllowMarketingContactViaSms
        {
            get => _allowMarketingContactViaSms;
            set
            {
                if (SetProperty(ref _allowMarketingContactViaSms, value))
                    RaisePropertyChanged(() => ContactMarketingSummary);
            }
        }

        private bool _isEditingContactSettings;
        public bool IsEditingContactSettings
        {
            get => _isEditingContactSettings;
            set => SetProperty(ref _isEditingContactSettings, value);
        }

        private string _contactCashbackSummary;
        public string ContactCashbackSummary
        {
            get
            {
                // While the stored-summary mode holds, the getter returns the backing field, which
                // only the setter writes. Otherwise it is computed: both flags give "Email and
                // SMS", SMS only gives "SMS", email only gives "Email", and neither gives an empty
                // string.
                if (_userSettings.CashbackSummary != null && !_updateProfileDataFlag)
                {
                    return _contactCashbackSummary;
                }

                if (AllowBenefitsContactViaSms)
                {
                    return AllowBenefitsContactViaEmail ? "Email and SMS" : "SMS";
                }

                return AllowBenefitsContactViaEmail ? "Email" : string.Empty;
            }
            set => SetProperty(ref _contactCashbackSummary, value);
        }

        private string _contactMarketingSummary;
        public string ContactMarketingSummary
        {
            get
            {
                // Same rules as ContactCashbackSummary, built from the marketing flags and the
                // stored MarketingSummary.
                if (_userSettings.MarketingSummary != null && !_updateProfileDataFlag)
                {
                    return _contactMarketingSummary;
                }

                if (AllowMarketingContactViaSms)
                {
                    return AllowMarketingContactViaEmail ? "Email and SMS" : "SMS";
                }

                return AllowMarketingContactViaEmail ? "Email" : string.Empty;
            }

            set => SetProperty(ref _contactMarketingSummary, value);
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        private IMvxCommand _editNameCommand;
        /// <summary>
        /// Each edit command is created on first access and then cached, so every binding gets the
        /// same instance; each one only opens its section.
        /// </summary>
        public IMvxCommand EditNameCommand => _editNameCommand ?? (_editNameCommand = new MvxCommand(() => IsEditingName = true));

        private IMvxCommand _editIdNumberCommand;
        public IMvxCommand EditIdNumberCommand => _editIdNumberCommand ?? (_editIdNumberCommand = new MvxCommand(() => IsEditingIdNumber = true));

        private IMvxCommand _editDateOfBirthCommand;
        /// <summary>
        /// CanExecute stops residents from editing the date; IsSouthAfricanResident's setter raises
        /// CanExecuteChanged so buttons update.
        /// </summary>
        public IMvxCommand EditDateOfBirthCommand => _editDateOfBirthCommand ?? (_editDateOfBirthCommand = new MvxCommand(() => IsEditingDateOfBirth = true, () => !IsSouthAfricanResident));

        private IMvxCommand _editEmailAddressCommand;
        public IMvxCommand EditEmailAddressCommand => _editEmailAddressCommand ?? (_editEmailAddressCommand = new MvxCommand(() => IsEditingEmailAddress = true));

        private IMvxCommand _editCellNumberCommand;
        public IMvxCommand EditCellNumberCommand => _editCellNumberCommand ?? (_editCellNumberCommand = new MvxCommand(() => IsEditingCellNumber = true));

        private IMvxCommand _editAddressCommand;
        public IMvxCommand EditAddressCommand => _editAddressCommand ?? (_editAddressCommand = new MvxCommand(() => IsEditingAddress = true));

        private IMvxCommand _editContactSettingsCommand;
        public IMvxCommand EditContactSettingsCommand => _editContactSettingsCommand ?? (_editContactSettingsCommand = new MvxCommand(() => IsEditingContactSettings = true));

        private IMvxCommand _saveCommand;
        /// <summary>
        /// MvxCommand starts the async lambda without awaiting it, so Execute returns before the
        /// save ends; progress shows through BusyMessage and IsBusy.
        /// </summary>
        public IMvxCommand SaveCommand => _saveCommand ?? (_saveCommand = new MvxCommand(async () => await SaveAsync().ConfigureAwait(false)));

        /// <summary>
        /// Constant flags the view uses to mark fields as required; the real checks are the rules
        /// in ConfigureValidation.
        /// </summary>
        public bool FirstNameIsRequired => true;
        public bool LastNameIsRequired => true;
        public bool IdNumberIsRequired => true;
        public bool DateOfBirthIsRequired => true;
        public bool EmailIsRequired => true;
        public bool PasswordIsRequired => true;
        public bool CellNumberIsRequired => true;

        private IMvxCommand _scrollToRefreshCommand;
        public IMvxCommand ScrollToRefreshCommand => _scrollToRefreshCommand ?? (_scrollToRefreshCommand = new MvxCommand(async () =>
        {
            // Passing false keeps IsBusy off during the reload, so only the pull-to-refresh
            // indicator shows.
            ShowScrollToRefresh = true;
            await GetCustomerDetailsAsync(false).ConfigureAwait(false);
            ShowScrollToRefresh = false;
        }));

        private bool _showScrollToRefresh;
        public bool ShowScrollToRefresh
        {
            get => _showScrollToRefresh;
            set => SetProperty(ref _showScrollToRefresh, value);
        }

        /// <summary>
        /// async void, so Start returns before loading ends. The flag is reset first so the
        /// summaries use stored values until a response arrives.
        /// </summary>
        public override async void Start()
        {
            base.Start();

            _updateProfileDataFlag = false;
            await GetCustomerDetailsAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Rules that depend on residency, IsAddressVisible, RequiresPassword or HasClubCard pass
        /// when that condition is off. AddressLine1 and Suburb each have two rules, one for being
        /// present and one for length, each with its own message.
        /// </summary>
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => FirstName, "First name can't be empty");
            Validator.AddRequiredRule(() => LastName, "Last name can't be empty");
            Validator.AddRequiredRule(() => EmailAddress, "Email address can't be empty");
            Validator.AddRequiredRule(() => CellNumber, "Cell number can't be empty");

            Validator.AddRule(() => FirstName,
                    () => RuleResult.Assert(FirstName.Length <= 30, "First name must be 30 characters or less")
            );

            Validator.AddRule(() => LastName,
                    () => RuleResult.Assert(LastName.Length <= 30, "Last name must be 30 characters or less")
            );

            // Non-residents always pass; residents must pass IdNumberValidator.
            Validator.AddRule(() => IdNumber,
                    () => RuleResult.Assert(!IsSouthAfricanResident || IdNumberValidator.IsValid(IdNumber), "SA ID no. is not valid")
            );

            Validator.AddRule(() => CellNumber,
                    () => RuleResult.Assert(CellNumberValidator.IsValid(CellNumber), "Cell number must be 10 digits")
            );

            // The reverse of the ID rule: residents always pass, since their date comes from the
            // ID, while non-residents need a non-null date that
            // DateOfBirthValidator.IsValidForMember accepts.
            Validator.AddRule(() => DateOfBirth,
                    () => RuleResult.Assert(IsSouthAfricanResident || (DateOfBirth != null && DateOfBirthValidator.IsValidForMember(DateOfBirth.Value)), "Date of birth is not valid")
            );

            Validator.AddRule(() => EmailAddress,
                    () => RuleResult.Assert(EmailValidator.FormatIsValid(EmailAddress), "Email address format is not valid")
            );

            // Address rules target members of PhysicalAddress; UpdateFieldEditing looks their
            // errors up by the bare member name.
            Validator.AddRule(() => PhysicalAddress.SelectedCountry,
                    () => RuleResult.Assert(!IsAddressVisible || PhysicalAddress.SelectedCountry != null, "Country can't be empty")
            );

            Validator.AddRule(() => PhysicalAddress.AddressLine1,
                    () => RuleResult.Assert(!IsAddressVisible || !string.IsNullOrWhiteSpace(PhysicalAddress.AddressLine1), "Address line 1 can't be empty")
            );

            Validator.AddRule(() => PhysicalAddress.AddressLine1,
                    () => RuleResult.Assert(!IsAddressVisible || PhysicalAddress.AddressLine1 != null && PhysicalAddress.AddressLine1.Length <= 30, "Address line 1 must be 30 characters or less")
            );

            Validator.AddRule(() => PhysicalAddress.AddressLine2,
                    () => RuleResult.Assert(!IsAddressVisible || string.IsNullOrWhiteSpace(PhysicalAddress.AddressLine2) || PhysicalAddress.AddressLine2.Length <= 30, "Address line 2 must be 30 characters or less")
            );

            Validator.AddRule(() => PhysicalAddress.Suburb,
                    () => RuleResult.Assert(!IsAddressVisible || !string.IsNullOrWhiteSpace(PhysicalAddress.Suburb), "Suburb can't be empty")
            );

            Validator.AddRule(() => PhysicalAddress.Suburb,
                    () => RuleResult.Assert(!IsAddressVisible || PhysicalAddress.Suburb != null && PhysicalAddress.Suburb.Length <= 30, "Suburb must be 30 characters or less")
            );

            // The postcode is checked against the selected country's Id, or null when no country
            // is chosen.
            Validator.AddRule(() => PhysicalAddress.Postcode,
                    () => RuleResult.Assert(!IsAddressVisible || PostcodeValidator.IsValid(PhysicalAddress.Postcode, PhysicalAddress.SelectedCountry?.Id), "Postcode is not valid")
            );

            // A password is required only when the email differs from the loaded one.
            Validator.AddRule(() => Password,
                    () => RuleResult.Assert(!RequiresPassword || !string.IsNullOrWhiteSpace(Password), "Password can't be empty")
            );

            // Card holders must keep at least one benefits channel; without a card the rule always
            // passes.
            Validator.AddRule(() => AllowBenefitsContactViaSms,
                    () => RuleResult.Assert(!HasClubCard || AllowBenefitsContactViaEmail || AllowBenefitsContactViaSms, "Select at least one option")
            );
        }

        /// <summary>
        /// Both callers in this class pass false, so IsBusy stays off; the outer finally clears it
        /// whatever happens.
        /// </summary>
        public async Task GetCustomerDetailsAsync(bool showLoadingIndicator)
        {
            IsBusy = showLoadingIndicator;

            try
            {
                // Records a not-logged-in failure so the logout and navigation run after the inner
                // try/catch, still inside the finally that clears IsBusy.
                int navToLogin = 0;
                try
                {
                    var response = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
                    // Written before the null check, so a null response sets HybrisId to null.
                    _userSettings.HybrisId = response?.CustomerId;
                    IsBusy = false;

                    // A fresh address object is created before the null check, so a null response
                    // leaves an empty address; assigning it raises AddressSummary.
                    PhysicalAddress = new AddressViewModel();

                    if (response != null)
                    {
                        if (response.CustomerId != null)
                            _customerId = response.CustomerId;

                        if (response.FirstName != null)
                            FirstName = response.FirstName;

                        if (response.LastName != null)
                            LastName = response.LastName;

                        // Parsed with the invariant culture; a string it cannot parse throws into
                        // the general catch, which shows "Connection error", and the names already
                        // assigned stay.
                        if (response.DOB != null)
                            DateOfBirth = DateTime.Parse(response.DOB, CultureInfo.InvariantCulture);

                        // Must come before EmailAddress so the setter compares equal values and
                        // RequiresPassword ends false after a load.
                        if (response.EmailAddress != null)
                            _originalEmailAddress = response.EmailAddress;

                        if (response.EmailAddress != null)
                            EmailAddress = response.EmailAddress;

                        if (response.LoyaltyDetails != null)
                            _clubCardNumber = response.LoyaltyDetails?.ClubCardNumber;

                        // Set before IdNumber because the ID rule that the IdNumber setter runs
                        // reads residency.
                        IsSouthAfricanResident = response.IsSaResident;

                        // A 13-character ID can replace the date parsed above with one derived
                        // from the ID.
                        if (response.IdNumber != null)
                            IdNumber = response.IdNumber;

                        // Any Gender value other than "1" makes this false, and UpdateUserAsync
                        // then sends "2".
                        _isMale = response.Gender == "1";
                        // From here on, the summary getters compute from the consent flags instead
                        // of returning stored strings.
                        _updateProfileDataFlag = true;

                        // Uses the first contact whose TypeId is "2"; with none, or no contact
                        // list, CellNumber becomes null.
                        var cell = response.ContactDetails?.FirstOrDefault(c => c.TypeId == "2");
                        CellNumber = cell?.Number;

                        AreCountriesLoaded = true;

                        if (response.AddressDetails != null)
                        {
                            PhysicalAddress.AddressLine1 = response.AddressDetails.AddressLine1;
                            PhysicalAddress.AddressLine2 = response.AddressDetails.AddressLine2;
                            PhysicalAddress.Suburb = response.AddressDetails.Suburb;
                            PhysicalAddress.Postcode = response.AddressDetails.PostalCode;
                            // Looks the country up by ISO code in the new address's Countries
                            // list; a missing country passes a null code.
                            PhysicalAddress.SelectedCountry = DropDownHelper.LookupDropdownFromId(response.AddressDetails.Country?.IsoCode, _physicalAddress.Countries);
                            // Setting PhysicalAddress's own fields does not notify through this
                            // view model, so the summary is raised by hand.
                            RaisePropertyChanged(() => AddressSummary);
                        }

                        if (response.LoyaltyDetails != null)
                        {
                            // Going through the setters re-checks the benefits rule and refreshes
                            // both summaries.
                            AllowBenefitsContactViaEmail = response.LoyaltyDetails.AccountEmailConsentInfo;
                            AllowBenefitsContactViaSms = response.LoyaltyDetails.AccountSmsConsentInfo;
                            AllowMarketingContactViaEmail = response.LoyaltyDetails.MarketingEmailConsentInfo;
                            AllowMarketingContactViaSms = response.LoyaltyDetails.MarketingSmsConsentInfo;

                            // Only a one-word summary is stored: "Email" when email consent is on,
                            // otherwise "SMS" whatever the SMS flag is.
                            if (AllowBenefitsContactViaEmail)
                            {
                                _userSettings.CashbackSummary = "Email";
                            }
                            else
                            {
                                _userSettings.CashbackSummary = "SMS";
                            }

                            if (AllowMarketingContactViaEmail)
                            {
                                _userSettings.MarketingSummary = "Email";
                            }
                            else
                            {
                                _userSettings.MarketingSummary = "SMS";
                            }
                        }
                    }
                }
                catch (NotLoggedInException)
                {
                    // Only sets the flag; the logout waits until after the catch blocks.
                    navToLogin = 1;
                }
                catch (NotConnectedException)
                {
                    // Unable to connect. We will rely on locally cached data.
                }
                catch (Exception e)
                {
                    // Picks the popup by matching text in the exception message; any other failure
                    // gets the generic connection popup.
                    if (e.Message.Contains("Cannot find user with uid"))
                    {
                        ShowError("Profile Error",
                            "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                    }
                    else
                    {
                        // Show a popup uf the details failed to load
                        ShowError("Connection error", "Please try again");
                    }
                }
                if (navToLogin == 1)
                {
                    IsBusy = false;
                    // Logs out before leaving, then navigates to StartViewModel with a bundle
                    // whose only key is "__CLEAR_STACK__".
                    await _authenticationManager.Logout().ConfigureAwait(false);

                    var bundle = new MvxBundle(new Dictionary<string, string>
                    {
                        { "__CLEAR_STACK__", string.Empty }
                    });

                    await _navigationService.Navigate<StartViewModel>(bundle);
                }

            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task SaveAsync()
        {
            // Invalid input goes straight to UpdateFieldEditing so the failing sections open
            // without a server call.
            if (Validate()) // Call before IsBusy to allow shortcuts to work
            {
                BusyMessage = "Saving profile updates...";
                IsBusy = true;

                try
                {
                    // The request is sent only after local validation passes; IsBusy is cleared
                    // before the response code is checked.
                    var response = await UpdateUserAsync().ConfigureAwait(false);
                    IsBusy = false;

                    // A null Result gives a null code, which goes to the final else and the
                    // generic error.
                    var code = response.Result?.Code;
                    // For example, a 400 whose message contains "cellNumber" and "postalCode" adds
                    // two errors, and UpdateFieldEditing then opens the cell and address sections.
                    if (code == "400")
                    {
                        var message = response.Result?.Message;

                        if (message != null)
                        {
                            // Bad request, bad things happened
                            if (message.Contains("invalidEmail"))
                            {
                                // The error keys match the names UpdateFieldEditing checks;
                                // "Postcode" matches nameof(PhysicalAddress.Postcode).
                                Errors.Add("EmailAddress", new TValidationError { Message = $"Email address is not valid" });
                            }
                            if (message.Contains("cellNumber"))
                            {
                                Errors.Add("CellNumber", new TValidationError { Message = $"Cell number is not valid" });
                            }
                            if (message.Contains("postalCode"))
                            {
                                Errors.Add("Postcode", new TValidationError { Message = $"Postcode is invalid" });
                            }
                            if (message.Contains("Password mismatch"))
                            {
                                Errors.Add("Password", new TValidationError { Message = $"Password mismatch" });
                            }
                        }
                        // If none of the four known fragments matched, no field can be shown and
                        // the generic error is used instead.
                        if (Errors.Any())
                        {
                            UpdateFieldEditing();
                            return;
                        }
                        showGenericError();

                    }
                    else if (code == "200" || code == "0")
                    {
                        // Success
                        await _navigationService.Close(this);

                        ShowSuccess("Success", "Your details have been updated.");
                    }
                    else
                    {
                        showGenericError();
                    }
                }
                catch (NotLoggedInException)
                {
                    // Same logout and navigation as in GetCustomerDetailsAsync.
                    IsBusy = false;
                    await _authenticationManager.Logout().ConfigureAwait(false);

                    var bundle = new MvxBundle(new Dictionary<string, string>
                    {
                        { "__CLEAR_STACK__", string.Empty }
                    });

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
                    // Sections are reset from the current errors before the generic error screen
                    // opens.
                    UpdateFieldEditing();
                    showGenericError();
                }
            }
            else
            {
                UpdateFieldEditing();
            }
        }

        /// <summary>
        /// The ID number is sent only for residents, and the password is sent only when the email
        /// changed, both as Password and as ConfirmPassword; the email is lower-cased with the
        /// invariant culture.
        /// </summary>
        private async Task<CustomerResponse> UpdateUserAsync()
        {
            var request = new UpdateCustomerRequest
            {
                CustomerId = _customerId,
                IsEmailAddressEditable = RequiresPassword,
                FirstName = FirstName,
                LastName = LastName,
                Gender = _isMale ? "1" : "2",
                HasClubCard = !string.IsNullOrEmpty(_clubCardNumber),
                MemberId = _clubCardNumber,
                IsSaResident = IsSouthAfricanResident,
                IdNumber = IsSouthAfricanResident ? IdNumber : null,
                DateOfBirth = DateOfBirth,
                EmailAddress = EmailAddress.ToLowerInvariant(),
                CellNumber = CellNumber,
                Password = RequiresPassword ? Password : null,
                ConfirmPassword = RequiresPassword ? Password : null,
                AddressLine1 = PhysicalAddress.AddressLine1,
                AddressLine2 = PhysicalAddress.AddressLine2,
                Suburb = PhysicalAddress.Suburb,
                PostalCode = PhysicalAddress.Postcode,
                Country = PhysicalAddress.SelectedCountry?.Id,
                AccountEmailConsentInfo = AllowBenefitsContactViaEmail,
                AccountSmsConsentInfo = AllowBenefitsContactViaSms,
                MarketingEmailConsentInfo = AllowMarketingContactViaEmail,
                MarketingSmsConsentInfo = AllowMarketingContactViaSms
            };
            // Set before the call, so the summaries compute from the flags after any save attempt,
            // including one that fails.
            _updateProfileDataFlag = true;
            return await _customerManager.UpdateCustomerAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Tries to make the field being edited the one that has an error. If it is not possible to determine the edited field goes to its current value
        /// </summary>
        private void UpdateFieldEditing()
        {
            // Name, email, cell, address and contact sections are set straight from whether their
            // errors exist, so sections without errors close. ID and date of birth are only ever
            // closed here, never opened.
            IsEditingName = Errors.ContainsKey(nameof(FirstName)) || Errors.ContainsKey(nameof(LastName));

            if (IsEditingIdNumber && !Errors.ContainsKey(nameof(IdNumber)))
                IsEditingIdNumber = false;

            // A password error opens the email section because the password field appears there.
            IsEditingEmailAddress = Errors.ContainsKey(nameof(EmailAddress)) || Errors.ContainsKey(nameof(Password));
            IsEditingCellNumber = Errors.ContainsKey(nameof(CellNumber));

            if (IsEditingDateOfBirth && !Errors.ContainsKey(nameof(DateOfBirth)))
                IsEditingDateOfBirth = false;

            IsEditingAddress = Errors.Keys.Contains(nameof(PhysicalAddress.AddressLine1)) || Errors.Keys.Contains(nameof(PhysicalAddress.AddressLine2))
                      || Errors.Keys.Contains(nameof(PhysicalAddress.Suburb)) || Errors.Keys.Contains(nameof(PhysicalAddress.Postcode))
                               || Errors.Keys.Contains(nameof(PhysicalAddress.SelectedCountry));

            IsEditingContactSettings = Errors.ContainsKey(nameof(AllowBenefitsContactViaSms));
        }
        /// <summary>
        /// Opens PharmacyErrorViewModel with six strings: heading, two body lines, two phone lines
        /// and an empty sixth. The navigation task is not awaited, so this returns at once.
        /// </summary>
        private void showGenericError()
        {
            string header = "Error";

            string body1 = "Please try again later \n";
            string body2 = "or call us on \n\n";

            string tollFree = "0800 000 000";
            string outSA = "+27 00 000 0000 (outside SA)";
            string nonAndriod = string.Empty;

            var info = new Tuple<string, string, string, string, string, string>(header, body1, body2, tollFree, outSA, nonAndriod);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(info);
        }
    }
}
