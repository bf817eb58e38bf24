/*
 * Backs a pharmacy script-profile screen. When started, it loads the signed-in patient's details
 * from the pharmacy manager and exposes them as bindable properties, each with an edit flag and a
 * command. It checks them with rules set up in ConfigureValidation and sends them back as a
 * RegisterPatientRequest on save. Start fires GetMedicalDetailsAsync, which fetches titles
 * alongside the patient record, fills the personal, address, medical aid and dependant properties,
 * and then resolves the preferred pharmacy and the selected title. Messenger subscriptions update
 * the pharmacy and the dependant list from outside. UpdateMedicalAidDetails prefers medical aid
 * values held in the shared user settings over those loaded from the server, and
 * clearMedicalAidData empties those settings.
 */
namespace Renroren.ViewModels
{
	using Renroren.Extensions;
	using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
	using Renroren.Helpers;
	using Renroren.Interfaces;
    using MvvmCross.Base;
    using Renroren.Exceptions;
    using Renroren.Managers;
    using Renroren.Models;
	using Renroren.Models.Pharmacy;
    using Renroren.Validators;
    using MvvmCross.Commands;
	using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;
    using MvvmCross.ViewModels;
    using MvvmValidation;
	using System.Linq;
	using Enumerations;
    using System.Threading.Tasks;

	/// <summary>
	/// Validation goes through the inherited Validator and Validate calls, with the rules
	/// registered in ConfigureValidation; busy state, error dialogs and logout handling also come
	/// from the base class.
	/// </summary>
	public class ScriptProfileViewModel
        : BaseValidationViewModel<object>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly ILookupManager _lookupManager;
		private readonly IStoreLocatorManager _storeLocatorManager;
		/// <summary>
		/// The tokens are held in fields because an MvvmCross messenger subscription lasts only
		/// while its token is still referenced.
		/// </summary>
		private readonly MvxSubscriptionToken _tokenPharmacy;
		private readonly MvxSubscriptionToken _tokenDependant;
		/// <summary>
		/// Read from the loaded patient details and sent back unchanged in the save request, like
		/// _clubCardId.
		/// </summary>
		private bool _isMyMedicinePatient;
		/// <summary>
		/// _hybrisId and _marconiId come from the patient identifiers on load and are passed to the
		/// medical aid screens in showMedicalAidView.
		/// </summary>
		private string _hybrisId;
		private string _marconiId;
		private string _medicalAidCode;
		private string _originalMedicalAidName;
		private string _clubCardId;
		/// <summary>
		/// The medical aid record as returned by the server on load; it stays null when the patient
		/// has none. It seeds the saved-details screen and is the fallback in
		/// UpdateMedicalAidDetails when user settings hold no medical aid name.
		/// </summary>
		private Renroren.Models.Pharmacy.MedicalAidDetails _medicalAidDetails;

		private readonly IMvxNavigationService _navigationService;
		private readonly IMvxLogProvider _logProvider;


        public ScriptProfileViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
			IPharmacyManager pharmacyManager,
			ILookupManager lookupManager,
			IStoreLocatorManager storeLocatorManager,
            IMvxMessenger messenger,
            IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger,authenticationManager, navigationService)
        {
            _pharmacyManager = pharmacyManager;
			_lookupManager = lookupManager;
			_storeLocatorManager = storeLocatorManager;
			// A pharmacy choice or a dependant edit made elsewhere arrives through these two
			// messages and updates this profile in place.
			_tokenPharmacy = messenger.Subscribe<Renroren.Models.Pharmacy.PharmacySelectedMessage>(OnPharmacySelected);
			_tokenDependant = messenger.Subscribe<Renroren.Models.Pharmacy.DependantsUpdatedMessage>(OnDependantsUpdated);
			_navigationService = navigationService;
			_logProvider = logProvider;
            Heading = "Script profile";
			// Starts with an empty address so the address validation rules have an object to read
			// before the profile loads; GetMedicalDetailsAsync later replaces it with a new
			// instance.
			Address = new AddressViewModel();
			BusyMessage = "Checking pharmacy status...";

			// _isPaymentMethodMedicalAid is already false, so the only effect is the mirror step:
			// IsPaymentMethodInStore becomes true, and its setter also clears the medical aid user
			// settings.
			IsPaymentMethodMedicalAid = false;
		}

		/// <summary>
		/// The navigation parameter is ignored; all data is fetched once Start runs.
		/// </summary>
		public override void Prepare(object parameter)
        {
	       
        }

        public override string AnalyticsPageTitle
        {
            get { return "Pharmacy Script Profile"; }
        }

        public IList<Models.DropDownItem> Titles
        {
            get
            {
                return _titles;
            }
            set
            {
                SetProperty(ref _titles, value);
            }
        }
        private IList<Models.DropDownItem> _titles;

        public Models.DropDownItem SelectedTitle
        {
            get
            {
                return _selectedTitle;
            }

            set
            {
                // NameSummary is computed from title, first and last name, so each of the three
                // setters raises its change when its own value changes.
                if (SetProperty(ref _selectedTitle, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }
        private Models.DropDownItem _selectedTitle;

        public bool TitleIsRequired
        {
            get
            {
                return true;
            }
        }

        public bool AreTitlesLoaded
        {
            get
            {
                return _areTitlesLoaded;
            }
            set
            {
                SetProperty(ref _areTitlesLoaded, value);
            }
        }
        private bool _areTitlesLoaded;

        public string FirstName
        {
            get
            {
                return _firstName;
            }

            set
            {
                if (SetProperty(ref _firstName, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }
        private string _firstName;

        public bool FirstNameIsRequired
        {
            get
            {
                return true;
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }

            set
            {
                if (SetProperty(ref _lastName, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }
        private string _lastName;

        public bool LastNameIsRequired
        {
            get
            {
                return true;
            }
        }

        public string NameSummary
        {
            get
            {
                // Example: title Mr, first name John, last name Smith gives "Mr John Smith"; with
                // no title selected the result starts with a space.
                return $"{SelectedTitle?.Title} {FirstName} {LastName}";
            }
        }

        public bool IsSouthAfricanResident
        {
            get
            {
                return _isSouthAfricanResident;
            }

            set
            {
                // The resident flag decides whether the date of birth can be edited, so a change
                // refreshes the command's CanExecute and both derived edit flags.
                if (SetProperty(ref _isSouthAfricanResident, value))
                {
                    EditDateOfBirthCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(() => CanEditButIsNotEditingDateOfBirth);
                    RaisePropertyChanged(() => CanEditAndIsEditingDateOfBirth);
                }
            }
        }
        private bool _isSouthAfricanResident;

        public string IdNumber
        {
            get
            {
                return _idNumber;
            }

            set
            {
                // Only a changed, non-blank value of exactly 13 characters triggers validation and
                // derivation; partial input while typing is stored without either.
                if (SetProperty(ref _idNumber, value)
                    && !string.IsNullOrWhiteSpace(_idNumber)
                    && _idNumber.Length == 13)
                {
                    Validate(() => IdNumber);
                    // A date parsed from the ID replaces DateOfBirth; a null result leaves the
                    // current date as it was.
                    DateTime? dateOfBirth = IdNumberValidator.GetDateOfBirth(_idNumber);
                    if (dateOfBirth != null)
                    {
                        DateOfBirth = dateOfBirth;
                    }

                    // Gender from the ID is only a default: it applies when no gender is known
                    // yet, so a gender set before this call is kept and one set after it
                    // overwrites it.
                    if (IsMale == null)
                    {
                        IsMale = IdNumberValidator.IsMale(_idNumber);
                    }
                }
            }
        }
        private string _idNumber;

        public bool IdNumberIsRequired
        {
            get
            {
                return true;
            }
        }

        public DateTime? DateOfBirth
        {
            get
            {
                return _dateOfBirth;
            }
            set
            {
                // Validation runs only on a real change to a non-null date, so clearing the date
                // does not validate it.
                if (SetProperty(ref _dateOfBirth, value) && _dateOfBirth.HasValue)
                {
                    Validate(() => DateOfBirth);
                }

                // The display string is resynced on every set, even when the date itself did not
                // change, because DateOfBirthFormatted can also be set on its own.
                if (DateOfBirthFormatted != GetDateOfBirthFormatted)
                {
                    DateOfBirthFormatted = GetDateOfBirthFormatted;
                }
            }
        }
        private DateTime? _dateOfBirth;

        public bool DateOfBirthIsRequired
        {
            get
            {
                return true;
            }
        }

        private string GetDateOfBirthFormatted
        {
            get
            {
                // The invariant culture keeps month names in English, e.g. 7 March 1990 becomes
                // "07 Mar 1990"; SaveMedicalProfileAsync parses this string back.
                return DateOfBirth?.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
            }
        }

        public string DateOfBirthFormatted
        {
            get
            {
                return _dateOfBirthFormatted;
            }
            set
            {
                SetProperty(ref _dateOfBirthFormatted, value);
            }
        }
        private string _dateOfBirthFormatted;

        public bool? IsMale
        {
            get
            {
                return _isMale;
            }

            set
            {
                // IsMale and IsFemale mirror each other, and the inequality check ends the
                // recursion. Setting IsMale true sets IsFemale false, whose setter finds IsMale
                // already equal to !false and stops. For null, !value is also null, so both become
                // unknown.
                if (SetProperty(ref _isMale, value))
                {
                    RaisePropertyChanged(() => Gender);
                }

                if (IsFemale != !value)
                {
                    IsFemale = !value;
                }
            }
        }
        private bool? _isMale;

        public bool? IsFemale
        {
            get
            {
                return _isFemale;
            }

            set
            {
                if (SetProperty(ref _isFemale, value))
                {
                    RaisePropertyChanged(() => Gender);
                }

                if (IsMale != !value)
                {
                    IsMale = !value;
                }
            }
        }
        private bool? _isFemale;
        
        public string Gender
        {
            get
            {
                // Returns "Unknown" only when IsMale is null; IsFemale is never consulted.
                if (IsMale == null)
                {
                    return "Unknown";
                }
                
                return IsMale.Value ? "Male" : "Female";
            }
        }

        public string CellNumber
        {
            get
            {
                return _cellNumber;
            }

            set
            {
                // Validates only once a changed value reaches exactly 10 characters;
                // CellNumberValidator then decides whether those are digits.
                if (SetProperty(ref _cellNumber, value)
                    && !string.IsNullOrEmpty(_cellNumber)
                    && _cellNumber.Length == 10)
                {
                    Validate(() => CellNumber);
                }
            }
        }
        private string _cellNumber;

        public bool CellNumberIsRequired
        {
            get
            {
                return true;
            }
        }

        public AddressViewModel Address
        {
            get
            {
                return _address;
            }

            set
            {
                SetProperty(ref _address, value);
            }
        }
        private AddressViewModel _address;

        public string AddressSummary
        {
            get
            {
                return _addressSummary;
            }
            set
            {
                SetProperty(ref _addressSummary, value);
            }
        }
        private string _addressSummary;

        public string PaymentMethodSummary
        {
            get
            {
                // Example: with medical aid chosen, name X and number 1234 give "Medical aid: X
                // 1234"; otherwise the summary is fixed.
                if (IsPaymentMethodMedicalAid)
                {
                    return $"Medical aid: {MedicalAidName} {MedicalAidNumber}";
                }

                return "In-store";
            }
        }

		private IMvxCommand _setPaymentMethodMedicalAid;

		public IMvxCommand SetPaymentMethodMedicalAid
		{
			get
			{
				// Every command here is built lazily on first read and cached in its field, so the
				// same instance is returned to every binding.
				return _setPaymentMethodMedicalAid ?? (_setPaymentMethodMedicalAid = new MvxCommand(() =>
				{
					showMedicalAidView();
				}));
			}
		}

		public bool IsPaymentMethodMedicalAid
        {
            get
            {
                return _isPaymentMethodMedicalAid;
            }
            set
            {
                // Paired with IsPaymentMethodInStore in the same way as IsMale and IsFemale; the
                // equality check stops the back-and-forth after one hop.
                if (SetProperty(ref _isPaymentMethodMedicalAid, value))
                {
					RaisePropertyChanged(() => PaymentMethodSummary);
                }

				if (IsPaymentMethodInStore != !value)
                {
                    IsPaymentMethodInStore = !value;
                }
            }
        }
		private bool _isPaymentMethodMedicalAid;
		
        public bool IsPaymentMethodInStore
        {
            get
            {
                return _isPaymentMethodInStore;
            }
            set
            {
                //scenario when member does not have medical aid as selected
                clearMedicalAidData();

                if (SetProperty(ref _isPaymentMethodInStore, value))
                {
                    RaisePropertyChanged(() => PaymentMethodSummary);
                }

                if (IsPaymentMethodMedicalAid != !value)
                {
                    IsPaymentMethodMedicalAid = !value;
                }
            }
        }
        private bool _isPaymentMethodInStore;
		private bool _isGenderEnabled;

		public string MedicalAidName
        {
            get
            {
                return _medicalAidName;
            }
            set
            {
                if (SetProperty(ref _medicalAidName, value))
                {
                    RaisePropertyChanged(() => PaymentMethodSummary);
                }
            }
        }
        private string _medicalAidName;

        public bool MedicalAidNameIsRequired
        {
            get
            {
                // The medical aid name and number count as required only while the medical aid
                // payment method is selected.
                return IsPaymentMethodMedicalAid;
            }
        }

        public string MedicalAidNumber
        {
            get
            {
                return _medicalAidNumber;
            }
            set
            {
                if (SetProperty(ref _medicalAidNumber, value))
                {
                    RaisePropertyChanged(() => PaymentMethodSummary);
                }
            }
        }
        private string _medicalAidNumber;

        public bool MedicalAidNumberIsRequired
        {
            get
            {
                return IsPaymentMethodMedicalAid;
            }
        }

        public int? DependantCode
        {
            get
            {
                return _dependantCode;
            }
            set
            {
                SetProperty(ref _dependantCode, value);
            }
        }
        private int? _dependantCode;

        public bool DependantCodeIsRequired
        {
            get
            {
                return false;
            }
        }

        public ObservableCollection<DependantSummaryViewModel> Dependants
        {
            get
            {
                return _dependants;
            }
            set
            {
                SetProperty(ref _dependants, value);
            }
        }
        private ObservableCollection<DependantSummaryViewModel> _dependants;

        public int NumberOfDependants
        {
            get
            {
                // Reads Count directly, so Dependants must already be assigned, either by a load
                // that returned dependants or by OnDependantsUpdated.
                return Dependants.Count;
            }
        }

		public PharmacySummary PreferredPharmacy
		{
			get { return _preferredPharmacy; }
			// Set by GetPharmacyDetails on load or by a PharmacySelectedMessage. Save and
			// showMedicalAidView both dereference it, so it must be set before either runs.
			set { SetProperty(ref _preferredPharmacy, value); }
		}
		private PharmacySummary _preferredPharmacy;

		#region Flow control

		public bool IsEditingIdNumber
		{
			get { return _isEditingIdNumber; }
			set { SetProperty(ref _isEditingIdNumber, value); }
		}
		private bool _isEditingIdNumber = false;

		public bool IsEditingDateOfBirth
		{
			get { return _isEditingDateOfBirth; }
			set
			{
				if (SetProperty(ref _isEditingDateOfBirth, value))
				{
					RaisePropertyChanged(() => CanEditButIsNotEditingDateOfBirth);
					RaisePropertyChanged(() => CanEditAndIsEditingDateOfBirth);
				}
			}
		}
		private bool _isEditingDateOfBirth;

		public bool CanEditButIsNotEditingDateOfBirth
		{
			get
			{
				// A resident's date comes from the ID number, so both flags are false for
				// residents; for non-residents they split on whether the date editor is open.
				return !IsSouthAfricanResident && !IsEditingDateOfBirth;
			}
		}

		public bool CanEditAndIsEditingDateOfBirth
		{
			get
			{
				return !IsSouthAfricanResident && IsEditingDateOfBirth;
			}
		}

		public bool IsEditingName
		{
			get { return _isEditingName; }
			set { SetProperty(ref _isEditingName, value); }
		}
		private bool _isEditingName;

		public bool IsEditingGender
		{
			get { return _isEditingGender; }
			set { SetProperty(ref _isEditingGender, value); }
		}
		private bool _isEditingGender;

		public bool IsEditingCellNumber
		{
			get { return _isEditingCellNumber; }
			set { SetProperty(ref _isEditingCellNumber, value); }
		}
		private bool _isEditingCellNumber;

		public bool IsEditingAddress
		{
			get { return _isEditingAddress; }
			set { SetProperty(ref _isEditingAddress, value); }
		}
		private bool _isEditingAddress;

		public bool IsEditingPaymentMethod
		{
			get { return _isEditingPaymentMethod; }
			set { SetProperty(ref _isEditingPaymentMethod, value); }
		}
		private bool _isEditingPaymentMethod;

		public string MedicalSchemeTooltip
		{
			get
			{
				return "Which medical aid do you belong to?";
			}
		}

		public string DependantCodeTooltip
		{
			get
			{
				return "Check your medical aid card for a two digit dependant code. If printed on the card, please provide it here.";
			}
		}

		public bool IsMedicalSchemeTooltipVisible
		{
			get { return _isMedicalSchemeTooltipVisible; }
			// The Visible and Hidden pairs are kept as opposites for binding; each setter pushes
			// the inverse to its partner, and the equality check stops the loop after one hop.
			set
			{
				SetProperty(ref _isMedicalSchemeTooltipVisible, value);
				if (IsMedicalSchemeTooltipHidden != !value)
				{
					IsMedicalSchemeTooltipHidden = !value;
				}
			}
		}
		private bool _isMedicalSchemeTooltipVisible;

		public bool IsMedicalSchemeTooltipHidden
		{
			get { return _isMedicalSchemeTooltipHidden; }
			set
			{
				SetProperty(ref _isMedicalSchemeTooltipHidden, value);
				if (IsMedicalSchemeTooltipVisible != !value)
				{
					IsMedicalSchemeTooltipVisible = !value;
				}
			}
		}
		private bool _isMedicalSchemeTooltipHidden;

		public bool IsDependantCodeTooltipVisible
		{
			get { return _isDependantCodeTooltipVisible; }
			set
			{
				SetProperty(ref _isDependantCodeTooltipVisible, value);
				if (IsDependantCodeTooltipHidden != !value)
				{
					IsDependantCodeTooltipHidden = !value;
				}
			}
		}
		private bool _isDependantCodeTooltipVisible;

		public bool IsDependantCodeTooltipHidden
		{
			get { return _isDependantCodeTooltipHidden; }
			set
			{
				SetProperty(ref _isDependantCodeTooltipHidden, value);
				if (IsDependantCodeTooltipVisible != !value)
				{
					IsDependantCodeTooltipVisible = !value;
				}
			}
		}
		private bool _isDependantCodeTooltipHidden;
		public string BusyMessage
		{
			get { return _busyMessage; }
			set { SetProperty(ref _busyMessage, value); }
		}
		private string _busyMessage;

		#endregion Flow control

		#region Commands

		private IMvxCommand _editNameCommand;
		public IMvxCommand EditNameCommand
		{
			get
			{
				return _editNameCommand ?? (_editNameCommand = new MvxCommand(() =>
				{
					// Each Edit command only opens its section's editor by setting a flag; no
					// member here sets these flags back to false.
					IsEditingName = true;
				}));
			}
		}

		private IMvxCommand _editIdNumberCommand;
		public IMvxCommand EditIdNumberCommand
		{
			get
			{
				return _editIdNumberCommand ?? (_editIdNumberCommand = new MvxCommand(() =>
				{
					IsEditingIdNumber = true;
				}));
			}
		}

		private IMvxCommand _editDateOfBirthCommand;
		public IMvxCommand EditDateOfBirthCommand
		{
			get
			{
				return _editDateOfBirthCommand ?? (_editDateOfBirthCommand = new MvxCommand(() =>
				{
					IsEditingDateOfBirth = true;
				},
				() =>
				{
					// Disabled for residents, matching CanEditButIsNotEditingDateOfBirth; the
					// IsSouthAfricanResident setter raises CanExecuteChanged when the flag flips.
					return !IsSouthAfricanResident;
				}));
			}
		}

		private IMvxCommand _editGenderCommand;
		public IMvxCommand EditGenderCommand
		{
			get
			{
				return _editGenderCommand ?? (_editGenderCommand = new MvxCommand(() =>
				{
					IsEditingGender = true;
				}));
			}
		}

		private IMvxCommand _editCellNumberCommand;
		public IMvxCommand EditCellNumberCommand
		{
			get
			{
				return _editCellNumberCommand ?? (_editCellNumberCommand = new MvxCommand(() =>
				{
					IsEditingCellNumber = true;
				}));
			}
		}

		private IMvxCommand _editAddressCommand;
		public IMvxCommand EditAddressCommand
		{
			get
			{
				return _editAddressCommand ?? (_editAddressCommand = new MvxCommand(() =>
				{
					IsEditingAddress = true;
				}));
			}
		}

		private IMvxCommand _editPaymentMethodCommand;
		public IMvxCommand EditPaymentMethodCommand
		{
			get
			{
				return _editPaymentMethodCommand ?? (_editPaymentMethodCommand = new MvxCommand(() =>
				{
					IsEditingPaymentMethod = true;
				}));
			}
		}

		private IMvxCommand _setGenderAsMaleCommand;
		public IMvxCommand SetGenderAsMaleCommand
		{
			get
			{
				return _setGenderAsMaleCommand ?? (_setGenderAsMaleCommand = new MvxCommand(() =>
				{
					// Setting IsMale also updates IsFemale and Gender through the paired setters.
					IsMale = true;
				}));
			}
		}

		private IMvxCommand _setGenderAsFemaleCommand;
		public IMvxCommand SetGenderAsFemaleCommand
		{
			get
			{
				return _setGenderAsFemaleCommand ?? (_setGenderAsFemaleCommand = new MvxCommand(() =>
				{
					IsMale = false;
				}));
			}
		}

		private IMvxCommand setMedicalAidAsYesCommand;
		public IMvxCommand SetMedicalAidAsYesCommand
		{
			get
			{
				return setMedicalAidAsYesCommand ?? (setMedicalAidAsYesCommand = new MvxCommand(() =>
				{
					// Flips the payment pair without opening any screen;
					// SetPaymentMethodMedicalAid is the command that navigates to medical aid
					// entry.
					IsPaymentMethodMedicalAid = true;
				}));
			}
		}

		private IMvxCommand _setMedicalAidAsNoCommand;
		public IMvxCommand SetMedicalAidAsNoCommand
		{
			get
			{
				return _setMedicalAidAsNoCommand ?? (_setMedicalAidAsNoCommand = new MvxCommand(() =>
				{
					IsPaymentMethodMedicalAid = false;
				}));
			}
		}


		private IMvxAsyncCommand _saveCommand;
		public IMvxAsyncCommand SaveCommand
		{
			get
			{
				// An async command, so the whole save, including the server request and
				// navigation, is awaited inside it.
				return _saveCommand ?? (_saveCommand = new MvxAsyncCommand(SaveMedicalProfileAsync));
			}
		}

		private IMvxCommand _addDependantCommand;
		public IMvxCommand AddDependantCommand
		{
			get
			{
				// marconiId is never assigned, so EditDependantViewModel always receives null as
				// its parameter.
				string marconiId = null;
				return _addDependantCommand ?? (_addDependantCommand = new MvxCommand(() =>
				{
					_navigationService.Navigate<EditDependantViewModel, string>(marconiId);
				}));
			}
		}

		private IMvxCommand _selectPharmacyCommand;
		public IMvxCommand SelectPharmacyCommand
		{
			get
			{
				// Both store kinds are requested from the locator. The tuple is rebuilt on every
				// read, but only the one captured when the command was first built is ever passed.
				bool showPnPStores = true;
				bool showPartnerHealthStores = true;
				var flags = new Tuple<bool, bool>(showPnPStores, showPartnerHealthStores);
				return _selectPharmacyCommand ?? (_selectPharmacyCommand = new MvxCommand(() =>
				{
					_navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(flags);
				}));
			}
		}

		private IMvxCommand _toggleMedicalSchemeTooltipCommand;
		public IMvxCommand ToggleMedicalSchemeTooltipCommand
		{
			get
			{
				return _toggleMedicalSchemeTooltipCommand ?? (_toggleMedicalSchemeTooltipCommand = new MvxCommand(() =>
				{
					// Toggling the visible flag also flips the hidden flag through the paired
					// setters.
					IsMedicalSchemeTooltipVisible = !IsMedicalSchemeTooltipVisible;
				}));
			}
		}

		private IMvxCommand _toggleDependantCodeTooltipCommand;
		public IMvxCommand ToggleDependantCodeTooltipCommand
		{
			get
			{
				return _toggleDependantCodeTooltipCommand ?? (_toggleDependantCodeTooltipCommand = new MvxCommand(() =>
				{
					IsDependantCodeTooltipVisible = !IsDependantCodeTooltipVisible;
				}));
			}
		}

		public bool AreAnyTooltipsVisible
		{
			get
			{
				return IsMedicalSchemeTooltipVisible ||
				       IsDependantCodeTooltipVisible;
			}
		}

		private IMvxCommand _closeTooltipsCommand;
		public IMvxCommand CloseTooltipsCommand
		{
			get
			{
				return _closeTooltipsCommand ?? (_closeTooltipsCommand = new MvxCommand(() =>
				{
					// Closes at most one tooltip per call, the medical scheme one first, so a
					// second call is needed when both are open.
					if (IsMedicalSchemeTooltipVisible)
					{
						ToggleMedicalSchemeTooltipCommand.Execute();
						return;
					}
					if (IsDependantCodeTooltipVisible)
					{
						ToggleDependantCodeTooltipCommand.Execute();
					}
				}));
			}
		}

        #endregion Commands
        public bool IsGenderEnabled
        {
            get
            {
                // Each read overwrites the stored value with the opposite of
                // IsSouthAfricanResident and raises a change when it differs, so a value from the
                // setter holds only until the next read.
                SetProperty(ref _isGenderEnabled, !IsSouthAfricanResident);
                return _isGenderEnabled;
            }
            set
            {
                _isGenderEnabled = value;
            }
        }
		public bool HasMedicalAidData
		{
			get { return _hasMedicalAidData; }
			set { SetProperty(ref _hasMedicalAidData, value); }
		}
		private bool _hasMedicalAidData;

		public bool MedicalAidPopUpShown
		{
			// Set to true by showMedicalAidView; nothing here resets it.
			get { return _medicalAidPopUpShown; }
			set { SetProperty(ref _medicalAidPopUpShown, value); }
		}
		private bool _medicalAidPopUpShown = false;

		protected override void ConfigureValidation()
        {
            // Personal

            Validator.AddRequiredRule(() => SelectedTitle, "Title can't be empty");

            Validator.AddRequiredRule(() => FirstName, "First name can't be empty");
            Validator.AddRule(() => FirstName, () => RuleResult.Assert(
                FirstName.Length <= 30,
                "First name must be 30 characters or less"));

            Validator.AddRequiredRule(() => LastName, "Last name can't be empty");
            Validator.AddRule(() => LastName, () => RuleResult.Assert(
                LastName.Length <= 30,
                "Last name must be 30 characters or less"));

            // The SA ID check applies only to residents, while the date-of-birth rule below
            // applies only to non-residents, whose date is not derived in the IdNumber setter.
            Validator.AddRule(() => IdNumber, () => RuleResult.Assert(
                !IsSouthAfricanResident || IdNumberValidator.IsValid(IdNumber),
                "SA ID no. is not valid"));

            Validator.AddRequiredRule(() => CellNumber, "Cell number can't be empty");
            Validator.AddRule(() => CellNumber, () => RuleResult.Assert(
                CellNumberValidator.IsValid(CellNumber),
                "Cell number must be 10 digits"));

            Validator.AddRule(() => DateOfBirth, () => RuleResult.Assert(
                IsSouthAfricanResident || (DateOfBirth != null && DateOfBirthValidator.IsValidForMember(DateOfBirth.Value)),
                "Date of birth is not valid"));


            // Address

            Validator.AddRequiredRule(() => Address.AddressLine1, "Physical address line 1 can't be empty");
            Validator.AddRule(() => Address.AddressLine1, () => RuleResult.Assert(
                Address.AddressLine1.Length <= 30,
                "Address line 1 must be 30 characters or less"));

            Validator.AddRule(() => Address.AddressLine2, () => RuleResult.Assert(
                string.IsNullOrWhiteSpace(Address.AddressLine2) || Address.AddressLine2.Length <= 30,
                "Address line 2 must be 30 characters or less"));

            Validator.AddRule(() => Address.Suburb, () => RuleResult.Assert(
                string.IsNullOrWhiteSpace(Address.Suburb) || Address.Suburb.Length <= 30,
                "Suburb must be 30 characters or less"));

            // Postcodes are always checked against the South Africa country code, whatever the
            // rest of the address says.
            Validator.AddRule(() => Address.Postcode, () => RuleResult.Assert(
                PostcodeValidator.IsValid(Address.Postcode, Country.SouthAfrica.GetCode()),
                "Postcode is not valid"));
        }

        public override void Start()
        {
            base.Start();

            // Resets the payment method, then launches the load without awaiting it;
            // GetMedicalDetailsAsync handles its own errors and busy state, and its result arrives
            // through property changes.
            IsPaymentMethodMedicalAid = false;
            GetMedicalDetailsAsync().ConfigureAwait(false);
        }

		/// <summary>
		/// Builds the medical aid sent on save. For the member, a non-blank name in user settings
		/// makes those three settings win; otherwise the server-loaded _medicalAidDetails is
		/// returned as is, possibly null. For a dependant an empty MedicalAidDetails is returned.
		/// </summary>
		private MedicalAidDetails UpdateMedicalAidDetails(bool isForDependent)
		{

			var medAidDetails = new MedicalAidDetails();

			if (!isForDependent)
			{
				if (!string.IsNullOrWhiteSpace(_userSettings.MedicalAidName))
				{
					medAidDetails.Name = _userSettings.MedicalAidName;
					medAidDetails.Number = _userSettings.MedicalAidNumber;
					medAidDetails.DependantCode = _userSettings.MedicalAidDependentCode;
				}
				else
				{
					medAidDetails = _medicalAidDetails;
				}
			}

			return medAidDetails;
		}
        /// <summary>
        /// Empties the three medical aid values in user settings. It is called on every
        /// IsPaymentMethodInStore set and after each save that gets a server response.
        /// </summary>
        public void clearMedicalAidData()
        {
            _userSettings.MedicalAidName = null;
            _userSettings.MedicalAidNumber = null;
            _userSettings.MedicalAidDependentCode = null;
        }

		/// <summary>
		/// Gathers the medical aid, validates, builds the request, sends it, and then either closes
		/// the screen or shows an error. When validation fails nothing is sent and no busy state is
		/// shown.
		/// </summary>
		private async Task SaveMedicalProfileAsync()
        {
			MedicalAidDetails medicalAidDetails = new MedicalAidDetails();

			// Only the member's medical aid is resolved; when paying in store, the request carries
			// no medical aid at all.
			if (IsPaymentMethodMedicalAid)
			{
				medicalAidDetails = UpdateMedicalAidDetails(false);
			}

			if (Validate())
            {
				BusyMessage = "Saving profile updates...";
                IsBusy = true;

                try
                {
					//save address and pharmacy details
					var dateOfBirth = Convert.ToDateTime(DateOfBirthFormatted, CultureInfo.InvariantCulture);
					var dateOfBirthFormatted = dateOfBirth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
					// Title takes the selected item's Id, which the required title rule ensures
					// exists. Gender is "F" whenever IsMale is not true, including when it is
					// unknown.
					var patientdata = new RegisterPatientRequest
					{
						Title = SelectedTitle.Id,
						FirstName = FirstName,
						LastName = LastName,
						ClubCardId = _clubCardId,
						DateOfBirth = dateOfBirthFormatted,
						Gender = IsMale == true ? "M" : "F",
						IdNumber = IdNumber,
						ContactNumber = CellNumber,
						MyMedicinePatient = _isMyMedicinePatient,
						PhysicalAddress = new PatientPhysicalAddress
						{
							Line1 = Address.AddressLine1,
							Line2 = Address.AddressLine2,
							PostalCode = Address.Postcode,
							Suburb = Address.Suburb
						},

						MedicalAid = IsPaymentMethodMedicalAid ? medicalAidDetails : null,
						PreferredPharmacy = PreferredPharmacy.Id  
					};

				RegisterPatientResponse response = await _pharmacyManager.RegisterPatientAsync(patientdata);
                    IsBusy = false;

					//reset both medical aid variables and clear profile temp variable
					BusyMessage = "";
					// The medical aid user settings are cleared whenever the server answers,
					// whatever its code, so a later save falls back to the loaded
					// _medicalAidDetails.
					clearMedicalAidData();

					// Only the exact code "Success" counts. The screen is closed before the
					// success message is shown, and any other code leads to the generic error
					// screen.
					if (response.Code == "Success")
                    {
                        await _navigationService.Close(this);
                        ShowSuccess("Success", "Your details have been updated.");
                    }
			 	else
						{
						showGenericError();
						IsBusy = false;
						BusyMessage = "";
					}
                }
                catch (NotLoggedInException)
                {
                    IsBusy = false;
                    // A lost session logs the user out and navigates to StartViewModel; both load
                    // methods handle it the same way.
                    await _authenticationManager.Logout().ConfigureAwait(false);
                    var bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                    await _navigationService.Navigate<StartViewModel>(bundle);
                }
                catch (NotConnectedException)
                {
                    // Busy state and message are reset on each failure path so the screen is
                    // usable again for a retry.
                    IsBusy = false;
					BusyMessage = "";
					ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    IsBusy = false;
	                BusyMessage = "";
					showGenericError();
                }
            }
        }

		/// <summary>
		/// Returns the current Address instance itself when one exists, so changes made through the
		/// result reach the profile; otherwise it returns a new address with all fields set to
		/// empty strings.
		/// </summary>
		private AddressViewModel PatientAddress()
		{
			AddressViewModel patientAddrress = new AddressViewModel();

			//patient address
			if (Address != null)
			{
				patientAddrress = Address;
			}
			else
			{
				patientAddrress.AddressLine1 = "";
				patientAddrress.AddressLine2 = "";
				patientAddrress.Suburb = "";
				patientAddrress.Postcode = "";
			}
			return patientAddrress;
		}


		/// <summary>
		/// Opens the saved-details view when the loaded profile had medical aid, and the blank
		/// entry view otherwise. Both receive the member's identity, contact, pharmacy and address;
		/// only the first gets the loaded medical aid values. Any exception, such as one from
		/// calling ToString on a null PreferredPharmacy, ends in the empty catch and no screen
		/// opens.
		/// </summary>
		public void showMedicalAidView()
		{
			try
			{
				IsPaymentMethodMedicalAid = true;

				MedicalAidPopUpShown = true;

				//patient address
				AddressViewModel patientAddrress = PatientAddress();

				if (HasMedicalAidData == true)
				{
					//medical details       
					MedicalAidData medicalParams = new MedicalAidData();
					medicalParams.HybrisId = _hybrisId;
					medicalParams.MarconiId = _marconiId;
					medicalParams.FirstName = FirstName;
					medicalParams.LastName = LastName;
					medicalParams.ContactNumber = CellNumber;
					medicalParams.PreferredPharmacy = PreferredPharmacy.ToString();

					medicalParams.Line1PhysicalAddress = patientAddrress.AddressLine1;
					medicalParams.Line2PhysicalAddress = patientAddrress.AddressLine2;
					medicalParams.Suburb = patientAddrress.Suburb;
					medicalParams.Postalcode = patientAddrress.Postcode;
					// _medicalAidDetails is assigned in the same load step that sets
					// HasMedicalAidData, so this branch reads the values the server returned.
					medicalParams.MedicalAidName = _medicalAidDetails.Name;
					medicalParams.MedicalAidNumber = _medicalAidDetails.Number;
					medicalParams.MedicalAidCode = _medicalAidDetails.Code;
					medicalParams.MedicalAidDependantCode = _medicalAidDetails.DependantCode;

					// Index 0 together with IsForDependent false marks the data as belonging to
					// the main member rather than a dependant.
					medicalParams.DependantIndex = 0;
					medicalParams.IsForDependent = false;
					_navigationService.Navigate<SavedMedicalAidDetailsViewModel, MedicalAidData>(medicalParams);
				}
				else
				{
					MedicalAidData medicalParams = new MedicalAidData();

					medicalParams.HybrisId = _hybrisId;
					medicalParams.MarconiId = _marconiId;
					medicalParams.FirstName = FirstName;
					medicalParams.LastName = LastName;
					medicalParams.ContactNumber = CellNumber;

					medicalParams.PreferredPharmacy = PreferredPharmacy.ToString();

					medicalParams.Line1PhysicalAddress = patientAddrress.AddressLine1;
					medicalParams.Line2PhysicalAddress = patientAddrress.AddressLine2;
					medicalParams.Suburb = patientAddrress.Suburb;
					medicalParams.Postalcode = patientAddrress.Postcode;

					medicalParams.MedicalAidName = string.Empty;
					medicalParams.MedicalAidNumber = string.Empty;
					medicalParams.MedicalAidCode = string.Empty;

					medicalParams.DependantIndex = 0;
					medicalParams.IsForDependent = false;
					

					 _navigationService.Navigate<MedicalAidDetailsViewModel, MedicalAidData>(medicalParams);
				}
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Fills the title list for the picker. Any failure is swallowed, leaving Titles unchanged
        /// and AreTitlesLoaded false.
        /// </summary>
        private async Task GetTitlesAsync()
        {
            try
            {
				var lookups = await _lookupManager.GetTitlesAsync().ConfigureAwait(false);
                Titles = lookups;
                AreTitlesLoaded = true;
            }
			catch (NotConnectedException) { }
			catch (Exception) { }
        }

        private async Task GetMedicalDetailsAsync()
        {
            try
            {
				
                IsBusy = true;

                // The titles request starts here and runs alongside the patient request; it is
                // awaited only just before the title lookup that needs it.
                var getTitlesTask = GetTitlesAsync().ConfigureAwait(false);

                // ConfigureAwait(false) means the property sets after each await are not forced
                // back onto the caller's context.
                PatientDetailsResponse response = await _pharmacyManager.GetPatientDetailsAsync().ConfigureAwait(false);
                if (response != null)
                {
                    // A null response or a patient without details leaves every field unchanged
                    // and only clears the busy state.
                    if (response.Patient?.PatientDetails != null)
                    {
						var patientIdentifiers = response.Patient?.PatientIdentifier;
						_hybrisId = patientIdentifiers.HybrisId;
						_marconiId = patientIdentifiers.MarconiId;

						//member data
						var patientDetails = response.Patient.PatientDetails;
						FirstName = patientDetails.FirstName;
						LastName = patientDetails.LastName;
						// The resident flag is set before IdNumber, so the ID rule and the date
						// derivation triggered by the IdNumber setter see the right value.
						IsSouthAfricanResident = !string.IsNullOrEmpty(patientDetails.IdNumber);
						IdNumber = patientDetails.IdNumber;

						// The server's date overrides the one just derived from the ID. A DOB
						// string that does not parse under the invariant culture throws and ends
						// on the generic error path.
						DateOfBirth = DateTime.Parse(patientDetails.DOB, CultureInfo.InvariantCulture);
						_clubCardId = patientDetails.ClubCardId;

						if (!string.IsNullOrEmpty(patientDetails.Gender))
						{
							// Any non-empty code other than "M" counts as female; an empty code
							// keeps whatever the ID suggested.
							IsMale = (patientDetails.Gender == "M");
						}

						_isMyMedicinePatient = patientDetails.IsMyMedicinePatient;
						CellNumber = patientDetails.ContactNumber;


						//patient address
						Address = new AddressViewModel
						{
							AddressLine1 = patientDetails.PhysicalAddress.Line1,
							AddressLine2 = patientDetails.PhysicalAddress.Line2,
							Suburb = patientDetails.PhysicalAddress.Suburb,
							Postcode = patientDetails.PhysicalAddress.PostalCode
						};

						//address line
						AddressSummary = PharmacyHelper.FormatAddressSummary(patientDetails.PhysicalAddress);

						//is medical aid
						IsPaymentMethodMedicalAid = patientDetails.MedicalAid != null;

						//only show medical aid details if data has been provided
						if (IsPaymentMethodMedicalAid == true)
						{
							// HasMedicalAidData decides which medical aid screen
							// showMedicalAidView opens; it is only ever set true here.
							HasMedicalAidData = true;

							_medicalAidDetails = patientDetails.MedicalAid;
							this.MedicalAidName = patientDetails.MedicalAid.Name;
							_originalMedicalAidName = MedicalAidName;

							_medicalAidCode = patientDetails.MedicalAid.Code;
							this.MedicalAidNumber = patientDetails.MedicalAid.Number;
							this.DependantCode = patientDetails.MedicalAid.DependantCode;
						}

						// The pharmacy lookup is awaited before dependants and titles are handled;
						// a non-numeric id leaves PreferredPharmacy unset.
						await GetPharmacyDetails(patientDetails.PreferredPharmacy).ConfigureAwait(false);

						//dependants
						if (response.Dependants != null)
						{
							// Dependants stays unassigned when the response has none; each loaded
							// dependant is labelled "Child".
							Dependants = new ObservableCollection<DependantSummaryViewModel>(response.Dependants
								.Select(d => new DependantSummaryViewModel(_logProvider, _navigationService)
								{
									Id = d.PatientIdentifier.MarconiId,
									Name = d.PatientDetails.FirstName + " " + d.PatientDetails.LastName,
									Relationship = "Child"
								}));
						}

						// Awaiting here ensures the lookup runs after the titles have loaded, or
						// after their failure was swallowed and Titles left as it was.
						await getTitlesTask;
						this.SelectedTitle = DropDownHelper.LookupDropdownFromId(patientDetails.Title, this.Titles);
					}
				}

            }
            catch (NotLoggedInException)
            {

	            IsBusy = false;
	            await _authenticationManager.Logout().ConfigureAwait(false);
	            var bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
	            await _navigationService.Navigate<StartViewModel>(bundle);

			}
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }

            catch (Exception e)
            {

				/* NOTE: This is a hack to deal with users that have updated their email address and do not want to log in again.
                 * After a profile update, we need the user to reload the app so that the updated user details are fetched from Hybris.
                 * We are saying the exception message "Cannot find user with uid" is not an exceptional circumstance, we are just going to gracefully handle it for now.
                 * There are other err messages too like this, but the backend needs to return a status code then we handle it but for now, this is better than doing nothing at all.
                */
				if (e.Message.Contains("Cannot find user with uid"))
				{
					// The match is a substring test on the exception message; any other failure
					// shows the generic error.
					ShowError("Profile Error", "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
				}
				else
				{
					showGenericError();
				}
            }

            finally
            {
                // Busy is cleared on every exit, including after the logout navigation.
                IsBusy = false;
            }

        }
		/// <summary>
		/// Refreshes only the dependant list from the same patient request and leaves every other
		/// field untouched. Its error handling matches GetMedicalDetailsAsync apart from the
		/// user-id message check.
		/// </summary>
		public async Task GetDependantsOnlyAsync()
		{
			try
			{

				IsBusy = true;

				PatientDetailsResponse response = await _pharmacyManager.GetPatientDetailsAsync().ConfigureAwait(false);
				if (response != null)
				{
					if (response.Patient?.PatientDetails != null)
					{
						if (response.Dependants != null)
						{
							Dependants = new ObservableCollection<DependantSummaryViewModel>(response.Dependants
								.Select(d => new DependantSummaryViewModel(_logProvider, _navigationService)
								{
									Id = d.PatientIdentifier.MarconiId,
									Name = d.PatientDetails.FirstName + " " + d.PatientDetails.LastName,
									Relationship = "Child"
								}));
						}
					}
				}

			}
			catch (NotLoggedInException)
			{

				IsBusy = false;
				await _authenticationManager.Logout().ConfigureAwait(false);
				var bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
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

			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Turns a store id into a PharmacySummary. An id that is not an integer, or a null store
		/// result, leaves PreferredPharmacy as it was. Errors show a warning or the generic error
		/// without rethrowing, so the profile load goes on to dependants and titles.
		/// </summary>
		private async Task GetPharmacyDetails(string pharmacyId)
		{
			int pharmacyIdInt;
			if (Int32.TryParse(pharmacyId, out pharmacyIdInt))
			{
				try
				{
					var getPharmacyTask = _storeLocatorManager.GetStoreDetailAsync(pharmacyIdInt).ConfigureAwait(false);
					StoreResult preferredPharmacyDetails = await getPharmacyTask;
					if (preferredPharmacyDetails != null)
					{
						// The store's formatted address is trimmed; a store without an address
						// gives a summary with a null address.
						PreferredPharmacy = new PharmacySummary
						{
							Id = pharmacyId,
							Name = preferredPharmacyDetails.DisplayName,
							Address = preferredPharmacyDetails.Address?.FormattedAddress.Trim()
						};
					}
				}
				catch (NotConnectedException)
				{
					IsBusy = false;
					ShowNotConnectedWarning();
				}
				catch (Exception)
				{
					showGenericError();
				}
			}
		}

		private void OnPharmacySelected(PharmacySelectedMessage message)
		{
			// Replaces the summary with the message's id, name and address, then validates that
			// property.
			PreferredPharmacy = new PharmacySummary
			{
				Id = message.Id,
				Name = message.Name,
				Address = message.Address
			};
			Validate(() => PreferredPharmacy);
		}

		private void OnDependantsUpdated(DependantsUpdatedMessage message)
		{
			// Runs on the main thread because it changes an ObservableCollection that the view is
			// bound to.
			MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
			{
				if (Dependants == null)
				{
					Dependants = new ObservableCollection<DependantSummaryViewModel>();
				}
				// A new dependant is appended and the count refreshed. An update changes only the
				// name of the entry with the same id, and an unknown id is ignored.
				if (message.IsNew)
				{
					Dependants.Add(new DependantSummaryViewModel(_logProvider, _navigationService)
					{
						Name = message.Name,
						Id = message.MarconiId,
						Relationship = "Child"
					});
					RaisePropertyChanged(() => NumberOfDependants);
				}
				else
				{
					var existingDependant = Dependants.FirstOrDefault(d => d.Id == message.MarconiId);
					if (existingDependant != null)
					{
						existingDependant.Name = message.Name;
					}
				}
			}, true);
		}

		/// <summary>
		/// Opens PharmacyErrorViewModel with a six-part tuple: heading, two message lines, two
		/// phone lines and an empty reference text.
		/// </summary>
		private void showGenericError()
		{
			string heading = "Pharmacy Error";
			string line1 = "Please try again later \n";
			string line2 = "or call us on \n\n";
			string tollFreeNumber = "0800 000 000";
			string outsideSA = "+27 00 000 0000 (outside SA)";
			string referenceText = string.Empty;
			var tuplePassing = new Tuple<string, string, string, string, string, string>(heading, line1, line2, tollFreeNumber, outsideSA, referenceText);
			_navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tuplePassing);
		}
    }
}
