/*
 * Drives a form for adding or editing a child dependant of the signed-in pharmacy patient. Prepare
 * takes the dependant id, which is empty for a new child. Start then loads the main member's
 * details and a title list, and when an id is given it fills the form from the matching dependant.
 * Bound properties keep paired flags in step: payment by medical aid versus in store, male versus
 * female, and each tooltip's visible and hidden flags. MvvmValidation rules check the input, and
 * SaveDependantAsync sends one request as either a registration or an update, then publishes a
 * message and closes the view. Contact number, preferred pharmacy and address are not edited here;
 * they are carried over from the loaded data unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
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
using Newtonsoft.Json;

namespace Renroren.ViewModels
{
    /// <summary>
    /// The navigation parameter is a string: the dependant's id, or empty to add a child.
    /// Validator, IsBusy, Heading, _userSettings and _authenticationManager come from the base
    /// class.
    /// </summary>
    public class EditDependantViewModel : BaseValidationViewModel<string>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly ILookupManager _lookupManager;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Holds the signed-in member's record and dependants list. Saving reads its medical aid
        /// when the child shares it, so loading must have finished first.
        /// </summary>
        private PatientDetailsResponse _mainMemberDetails;
        /// <summary>
        /// Dependant id from Prepare. Null or empty means a new child, which picks register over
        /// update when saving.
        /// </summary>
        private string _marconiId;
        /// <summary>
        /// Used only to compare the dependant's scheme code with the main member's when deciding
        /// HasSameMedicalAid.
        /// </summary>
        private string _medicalAidCode;
        /// <summary>
        /// These three fields and the address below come from the dependant when editing, or from
        /// the main member when adding. They are sent back unchanged in the save request.
        /// </summary>
        private string _contactNumber;
        private string _preferredPharmacy;
        /// <summary>
        /// Set only when loading finds a main member medical aid. It gates the same-aid choice and
        /// whether the main member's aid is reused on save.
        /// </summary>
        private bool _mainMemberHasMedicalAid;
        private PatientPhysicalAddress _address;
        /// <summary>
        /// The dependant's medical aid as loaded. It stays null for a new child or a child without
        /// one, and is the fallback in UpdateMedicalAidDetails and the source for the saved-details
        /// view.
        /// </summary>
        private MedicalAidDetails _dependentMedicalAidDetails;

        private readonly IMvxNavigationService _navigationService;

        public EditDependantViewModel(IMvxLogProvider logProvider,IUserSettings userSettings, IPharmacyManager pharmacyManager, ILookupManager lookupManager, IMvxMessenger messenger, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Child";
            // Setting this to false flips IsPaymentMethodInStore to true through the paired
            // setter. That setter also clears the dependant medical aid values kept in user
            // settings, so the form starts with store payment selected.
            IsPaymentMethodMedicalAid = false;
            HasSameMedicalAid = true;
            IsSouthAfricanResident = true;

            _pharmacyManager = pharmacyManager;
            _lookupManager = lookupManager;
            _messenger = messenger;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Pharmacy Edit Dependant";

        private IList<DropDownItem> _titles;
        public IList<DropDownItem> Titles
        {
            get => _titles;
            set => SetProperty(ref _titles, value);
        }

        private DropDownItem _selectedTitle;
        public DropDownItem SelectedTitle
        {
            get => _selectedTitle;
            set => SetProperty(ref _selectedTitle, value);
        }

        private bool _areTitlesLoaded;
        public bool AreTitlesLoaded
        {
            get => _areTitlesLoaded;
            set => SetProperty(ref _areTitlesLoaded, value);
        }

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        private bool _isSouthAfricanResident;
        public bool IsSouthAfricanResident
        {
            get => _isSouthAfricanResident;
            set => SetProperty(ref _isSouthAfricanResident, value);
        }

        private bool _isPaymentMethodMedicalAid;
        public bool IsPaymentMethodMedicalAid
        {
            get => _isPaymentMethodMedicalAid;
            set
            {
                if (SetProperty(ref _isPaymentMethodMedicalAid, value))
                {
                    RaisePropertyChanged(nameof(IsMedicalSchemeVisible));
                    RaisePropertyChanged(nameof(IsSameMedicalAidVisible));
                }

                // Keeps the in-store flag as the inverse, and the inequality check stops the two
                // setters recursing. Example: setting true while in-store is true sets in-store to
                // false, whose setter finds medical aid already true and stops.
                if (IsPaymentMethodInStore != !value)
                {
                    IsPaymentMethodInStore = !value;
                }
            }
        }

        private bool _isPaymentMethodInStore;
        public bool IsPaymentMethodInStore
        {
            get => _isPaymentMethodInStore;
            set
            {
                // Runs on every set, before the change check. Each change of payment method
                // reaches here through the paired setter and wipes the dependant medical aid
                // values in user settings.
                clearMedicalAidData();
                if (SetProperty(ref _isPaymentMethodInStore, value))
                {
                    RaisePropertyChanged(nameof(IsMedicalSchemeVisible));
                    RaisePropertyChanged(nameof(IsSameMedicalAidVisible));
                }

                if (IsPaymentMethodMedicalAid != !value)
                {
                    IsPaymentMethodMedicalAid = !value;
                }
            }
        }

        private bool _hasSameMedicalAid;
        public bool HasSameMedicalAid
        {
            get => _hasSameMedicalAid;
            set
            {
                // Only the scheme fields depend on this choice, so only their visibility is
                // re-raised.
                if (SetProperty(ref _hasSameMedicalAid, value))
                {
                    RaisePropertyChanged(nameof(IsMedicalSchemeVisible));
                }
            }
        }

        /// <summary>
        /// The same-aid choice shows only when paying by medical aid and the main member has one.
        /// _mainMemberHasMedicalAid raises no change event, so this refreshes only when a payment
        /// flag changes.
        /// </summary>
        public bool IsSameMedicalAidVisible => IsPaymentMethodMedicalAid && _mainMemberHasMedicalAid;

        /// <summary>
        /// Scheme fields show when paying by medical aid without reusing the main member's aid.
        /// Example: medical aid true and same aid false gives visible; same aid true gives hidden.
        /// </summary>
        public bool IsMedicalSchemeVisible => IsPaymentMethodMedicalAid && !HasSameMedicalAid;

        private string _idNumber;
        public string IdNumber
        {
            get => _idNumber;
            set
            {
                // Only a changed, non-blank, 13-character value triggers validation and
                // derivation, so partial typing is stored quietly. A derived date of birth
                // overwrites any date already entered. Gender is taken from the id only for
                // residents, so a non-resident's chosen gender is kept.
                if (SetProperty(ref _idNumber, value)
                    && !string.IsNullOrWhiteSpace(_idNumber)
                    && _idNumber.Length == 13)
                {
                    Validate(() => IdNumber);

                    var dateOfBirth = IdNumberValidator.GetDateOfBirth(_idNumber);
                    if (dateOfBirth.HasValue)
                    {
                        DateOfBirth = dateOfBirth;
                    }

                    if (IsSouthAfricanResident)
                    {
                        IsMale = IdNumberValidator.IsMale(value);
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
                // Setting null skips the rule, so an emptied date is caught only by the full
                // Validate on save.
                if (SetProperty(ref _dateOfBirth, value)
                    && _dateOfBirth.HasValue)
                {
                    Validate(() => DateOfBirth);
                }
            }
        }

        private bool? _isMale;
        public bool? IsMale
        {
            get => _isMale;
            set
            {
                SetProperty(ref _isMale, value);
                // Mirrors IsFemale like the payment flags. Because !null is null, setting null
                // makes the other null too, and the recursion stops because both values then
                // match.
                if (IsFemale != !value)
                {
                    IsFemale = !value;
                }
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
                {
                    IsMale = !value;
                }
            }
        }

        private string _allergies;
        public string Allergies
        {
            get => _allergies;
            set => SetProperty(ref _allergies, value);
        }

        private bool _dependantConfirmation;
        public bool DependantConfirmation
        {
            get => _dependantConfirmation;
            set => SetProperty(ref _dependantConfirmation, value);
        }

        private string _medicalAidName;
        public string MedicalAidName
        {
            get => _medicalAidName;
            set => SetProperty(ref _medicalAidName, value);
        }

        private string _medicalAidNumber;
        public string MedicalAidNumber
        {
            get => _medicalAidNumber;
            set => SetProperty(ref _medicalAidNumber, value);
        }

        private int? _dependantCode;
        public int? DependantCode
        {
            get => _dependantCode;
            set => SetProperty(ref _dependantCode, value);
        }

        public string MedicalSchemeTooltip => "Which medical aid do you belong to?";
        public string DependantCodeTooltip => "Check your medical aid card for a two digit dependant code. If printed on the card, please provide it here.";

        private bool _isMedicalSchemeTooltipVisible;
        public bool IsMedicalSchemeTooltipVisible
        {
            get => _isMedicalSchemeTooltipVisible;
            set
            {
                SetProperty(ref _isMedicalSchemeTooltipVisible, value);

                // Same inverse pairing as the payment flags, giving the view both a visible and a
                // hidden binding for one state.
                if (IsMedicalSchemeTooltipHidden != !value)
                {
                    IsMedicalSchemeTooltipHidden = !value;
                }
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
                {
                    IsMedicalSchemeTooltipVisible = !value;
                }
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
                {
                    IsDependantCodeTooltipHidden = !value;
                }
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
                {
                    IsDependantCodeTooltipVisible = !value;
                }
            }
        }

        /// <summary>
        /// Commands are created lazily on first read and then reused.
        /// </summary>
        private IMvxAsyncCommand _saveDependant;
        public IMvxAsyncCommand SaveDependantCommand => _saveDependant ?? (_saveDependant = new MvxAsyncCommand(SaveDependantAsync));
        private IMvxCommand _setResidentAsYesCommand;
        public IMvxCommand SetResidentAsYesCommand => _setResidentAsYesCommand ?? (_setResidentAsYesCommand = new MvxCommand(() => { IsSouthAfricanResident = true; }));
        private IMvxCommand _setResidentAsNoCommand;
        public IMvxCommand SetResidentAsNoCommand => _setResidentAsNoCommand ?? (_setResidentAsNoCommand = new MvxCommand(() => { IsSouthAfricanResident = false; }));
        private IMvxCommand _setGenderAsMaleCommand;
        public IMvxCommand SetGenderAsMaleCommand => _setGenderAsMaleCommand ?? (_setGenderAsMaleCommand = new MvxCommand(() => { IsMale = true; }));
        private IMvxCommand _setGenderAsFemaleCommand;
        public IMvxCommand SetGenderAsFemaleCommand => _setGenderAsFemaleCommand ?? (_setGenderAsFemaleCommand = new MvxCommand(() => { IsMale = false; }));

        private IMvxCommand _setPaymentMethodMedicalAid;
        public IMvxCommand SetPaymentMethodMedicalAid => _setPaymentMethodMedicalAid ?? (_setPaymentMethodMedicalAid = new MvxCommand(() => {showMedicalAidView(); }));
        private IMvxCommand _setPaymentMethodAsMedicalAidYesCommand;
        public IMvxCommand SetPaymentMethodAsMedicalAidYesCommand => _setPaymentMethodAsMedicalAidYesCommand ?? (_setPaymentMethodAsMedicalAidYesCommand = new MvxCommand(() => { IsPaymentMethodMedicalAid = true; }));
        private IMvxCommand _setPaymentMethodAsMedicalAidNoCommand;
        public IMvxCommand SetPaymentMethodAsMedicalAidNoCommand => _setPaymentMethodAsMedicalAidNoCommand ?? (_setPaymentMethodAsMedicalAidNoCommand = new MvxCommand(() => { IsPaymentMethodMedicalAid = false; }));

        private IMvxCommand _toggleMedicalSchemeTooltipCommand;
        public IMvxCommand ToggleMedicalSchemeTooltipCommand => _toggleMedicalSchemeTooltipCommand ?? (_toggleMedicalSchemeTooltipCommand = new MvxCommand(() =>
        {
            // Opening one tooltip closes the other, so after either toggle at most one of the two
            // is visible.
            IsMedicalSchemeTooltipVisible = !IsMedicalSchemeTooltipVisible;

            if (IsMedicalSchemeTooltipVisible)
            {
                IsDependantCodeTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleDependantCodeTooltipCommand;
        public IMvxCommand ToggleDependantCodeTooltipCommand => _toggleDependantCodeTooltipCommand ?? (_toggleDependantCodeTooltipCommand = new MvxCommand(() =>
        {
            IsDependantCodeTooltipVisible = !IsDependantCodeTooltipVisible;

            if (IsDependantCodeTooltipVisible)
            {
                IsMedicalSchemeTooltipVisible = false;
            }
        }));

        public bool AreAnyTooltipsVisible => IsMedicalSchemeTooltipVisible || IsDependantCodeTooltipVisible;

        private IMvxCommand _closeTooltipsCommand;
        public IMvxCommand CloseTooltipsCommand => _closeTooltipsCommand ?? (_closeTooltipsCommand = new MvxCommand(() =>
        {
            // Closes through the toggles and checks the medical scheme tooltip first. If both were
            // open, one call closes only that one.
            if (IsMedicalSchemeTooltipVisible)
            {
                ToggleMedicalSchemeTooltipCommand.Execute();
            }
            else if (IsDependantCodeTooltipVisible)
            {
                ToggleDependantCodeTooltipCommand.Execute();
            }
        }));

        private bool _isGenderEnabled;
        public bool IsGenderEnabled
        {
            get
            {
                // Reading recomputes the value as the inverse of residency and raises a change if
                // it differs. A value written through the setter raises nothing and is replaced on
                // the next read.
                SetProperty(ref _isGenderEnabled, !IsSouthAfricanResident);
                return _isGenderEnabled;
            }
            set => _isGenderEnabled = value;
        }

        /// <summary>
        /// Flags for the view's required markers; the two medical aid fields are marked only when
        /// paying by medical aid. The validator rules below do not read these flags.
        /// </summary>
        public bool TitleIsRequired => true;
        public bool FirstNameIsRequired => true;
        public bool LastNameIsRequired => true;
        public bool IdNumberIsRequired => true;
        public bool MedicalAidNameIsRequired => IsPaymentMethodMedicalAid;
        public bool DependantCodeIsRequired => false;
        public bool MedicalAidNumberIsRequired => IsPaymentMethodMedicalAid;

        private bool _medicalAidPopUpShown;

        public bool MedicalAidPopUpShown
        {
            get => _medicalAidPopUpShown;
            set => SetProperty(ref _medicalAidPopUpShown, value);
        }

        private bool _hasMedicalAidData;

        public bool HasMedicalAidData
        {
            get => _hasMedicalAidData;
            set => SetProperty(ref _hasMedicalAidData, value);
        }

        public override void Prepare(string parameter)
        {
            // Runs before Start. The parameter decides add versus edit for the heading and for
            // later loading and saving.
            _marconiId = parameter;
            Heading = string.IsNullOrEmpty(parameter) ? "Add a child" : "Edit child";
        }

        public override void Start()
        {
            base.Start();

            // Loading starts without being awaited, so Start returns at once while IsBusy covers
            // the load. GetPatientDetailsAsync handles its own errors.
            GetPatientDetailsAsync().ConfigureAwait(false);
            
        }

        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => SelectedTitle, "Title can't be empty");
            Validator.AddRequiredRule(() => FirstName, "First name can't be empty");
            Validator.AddRequiredRule(() => LastName, "Last name can't be empty");
            // IsMale stays null until a gender is chosen or derived, so this rule fails only when
            // neither has happened.
            Validator.AddRule(() => IsMale, () => RuleResult.Assert(IsMale != null, "Is the child male or female?"));

            // The id is checked only for residents; for a non-resident this rule passes whatever
            // the field holds.
            Validator.AddRule(() => IdNumber, () =>
                RuleResult.Assert(!IsSouthAfricanResident || IdNumberValidator.IsValid(IdNumber), "SA ID no. is not valid"));

            // The date is checked only for non-residents, who must give one that passes the
            // dependant check, since residents get it from the id. Example: a non-resident with no
            // date fails; a resident with no date passes this rule.
            Validator.AddRule(() => DateOfBirth, () => RuleResult.Assert(IsSouthAfricanResident || DateOfBirth.HasValue && DateOfBirthValidator.IsValidForDependant(DateOfBirth.Value), "Date of birth is not valid"));
        }

        private async Task GetPatientDetailsAsync()
        {
            IsBusy = true;

            try
            {
                // Titles load in parallel with the patient details. The task is awaited only on
                // the edit path, where SelectedTitle needs the list; on the add path the lookup
                // completes on its own.
                var getTitlesTask = GetTitlesAsync().ConfigureAwait(false);

                _mainMemberDetails = await _pharmacyManager.GetPatientDetailsAsync().ConfigureAwait(false);
                // Without a main member record there is nothing to attach a child to, so the view
                // closes and the generic error shows.
                if (_mainMemberDetails?.Patient == null)
                {
                    await _navigationService.Close(this, default);
                    showGenericError();
                    return;
                }

                // The main member's aid decides whether reusing it is offered. Without one,
                // HasSameMedicalAid is forced false, so the scheme fields show whenever medical
                // aid payment is chosen.
                var mainMemberMedicalAid = _mainMemberDetails.Patient.PatientDetails.MedicalAid;
                if (mainMemberMedicalAid != null)
                {
                    _mainMemberHasMedicalAid = true;
                }
                else
                {
                    HasSameMedicalAid = false;
                }

                if (!string.IsNullOrEmpty(_marconiId))
                {
                    // SingleOrDefault throws if two dependants share the id. That case lands in
                    // the general catch, and both it and a missing match close the view with the
                    // generic error.
                    var dependant = _mainMemberDetails.Dependants.SingleOrDefault(d => d.PatientIdentifier.MarconiId == _marconiId);
                    if (dependant == null)
                    {
                        await _navigationService.Close(this, default);
                        showGenericError();
                        return;
                    }

                    var dependantDetails = dependant.PatientDetails;

                    FirstName = dependantDetails.FirstName;
                    LastName = dependantDetails.LastName;

                    // The stored date is parsed first, so that a valid 13-character IdNumber set
                    // next can replace it with the id-derived date. That setter's gender step uses
                    // the residency value from before the line below, but IsMale is reassigned
                    // from the stored gender right after.
                    DateOfBirth = DateTime.Parse(dependantDetails.DOB, CultureInfo.InvariantCulture);
                    IdNumber = dependantDetails.IdNumber;
                    // Residency is inferred from having any id number, so an empty id marks the
                    // child as non-resident.
                    IsSouthAfricanResident = !string.IsNullOrEmpty(IdNumber);

                    // Any stored gender other than "M" becomes female.
                    IsMale = dependantDetails.Gender == "M";
                    _contactNumber = dependantDetails.ContactNumber;
                    _preferredPharmacy = dependantDetails.PreferredPharmacy;
                    _address = dependantDetails.PhysicalAddress;

                    if (dependantDetails.MedicalAid != null)
                    {
                        IsPaymentMethodMedicalAid = true;
                        _dependentMedicalAidDetails = dependantDetails.MedicalAid;
                        MedicalAidName = dependantDetails.MedicalAid.Name;
                        MedicalAidNumber = dependantDetails.MedicalAid.Number;
                        DependantCode = dependantDetails.MedicalAid.DependantCode;
                        _medicalAidCode = dependantDetails.MedicalAid.Code;

                        // The child shares the aid only if the main member has one and the name,
                        // number and scheme code all match. The first test short-circuits, so a
                        // null main member aid is never read; for example, with no main member aid
                        // the result is false.
                        HasSameMedicalAid = _mainMemberHasMedicalAid
                                            && MedicalAidName == mainMemberMedicalAid.Name
                                            && MedicalAidNumber == mainMemberMedicalAid.Number
                                            && _medicalAidCode == mainMemberMedicalAid.Code;
                    }
                    else
                    {
                        IsPaymentMethodMedicalAid = false;
                    }

                    // Titles must be loaded before DropDownHelper can match the stored title id
                    // against the list.
                    await getTitlesTask;
                    SelectedTitle = DropDownHelper.LookupDropdownFromId(dependantDetails.Title, Titles);
                }
                else
                {
                    // For a new child, the contact number, preferred pharmacy and address default
                    // to the main member's.
                    var patientDetails = _mainMemberDetails.Patient.PatientDetails;
                    _contactNumber = patientDetails.ContactNumber;
                    _preferredPharmacy = patientDetails.PreferredPharmacy;
                    _address = patientDetails.PhysicalAddress;
                }
            }
            catch (NotLoggedInException ex)
            {
                // The session is gone, so the user is logged out and taken to the start view with
                // a bundle carrying a clear-stack key.
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);

                var clearStack = new MvxBundle(new Dictionary<string, string> {
                    { "__CLEAR_STACK__", string.Empty }
                });
                await _navigationService.Navigate<StartViewModel>(clearStack);
            }
            catch (NotConnectedException ex)
            {
                // Connection and other failures close the form rather than leave it half filled.
                // The finally block clears IsBusy on every path.
                await _navigationService.Close(this, default);
                ShowNotConnectedWarning();
            }
            catch (Exception ex)
            {
                await _navigationService.Close(this, default);
                showGenericError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void showMedicalAidView()
        {
            // Records that the pop-up was shown, then opens either the saved-details view with the
            // dependant's stored aid or an empty entry form. Both pass the dependant id, names and
            // IsForDependent true, and leave the address and contact fields blank.
            MedicalAidPopUpShown = true;

            if (HasMedicalAidData)
            {
                var medicalAidData = new MedicalAidData()
                {
                    HybrisId = string.Empty,
                    MarconiId = _marconiId,
                    FirstName = FirstName,
                    LastName = LastName,
                    ContactNumber = string.Empty,
                    PreferredPharmacy = null,
                    Line1PhysicalAddress = string.Empty,
                    Line2PhysicalAddress = string.Empty,
                    Suburb = string.Empty,
                    Postalcode = string.Empty,
                    MedicalAidName = _dependentMedicalAidDetails.Name,
                    MedicalAidNumber = _dependentMedicalAidDetails.Number,
                    MedicalAidCode = _dependentMedicalAidDetails.Code,
                    MedicalAidDependantCode = _dependentMedicalAidDetails.DependantCode,
                    DependantIndex = 0,
                    IsForDependent = true
                };

                _navigationService.Navigate<SavedMedicalAidDetailsViewModel, MedicalAidData>(medicalAidData);
            }
            else
            {

                var medicalAidData = new MedicalAidData()
                {
                    HybrisId = string.Empty,
                    MarconiId = _marconiId,
                    FirstName = FirstName,
                    LastName = LastName,
                    ContactNumber = string.Empty,
                    PreferredPharmacy = string.Empty,
                    Line1PhysicalAddress = string.Empty,
                    Line2PhysicalAddress = string.Empty,
                    Suburb = string.Empty,
                    Postalcode = string.Empty,
                    MedicalAidName = string.Empty,
                    MedicalAidNumber = string.Empty,
                    MedicalAidCode = string.Empty,
                    MedicalAidDependantCode = 0,
                    DependantIndex = 0,
                    IsForDependent = true
                };
                _navigationService.Navigate<MedicalAidDetailsViewModel, MedicalAidData>(medicalAidData);
            }
        }

        private async Task GetTitlesAsync()
        {
            try
            {
                var titles = await _lookupManager.GetTitlesAsync().ConfigureAwait(false);
               
                // On success both the list and the loaded flag are set. On failure the view closes
                // with a warning or error and nothing is rethrown, so an awaiting edit path
                // carries on with Titles unset.
                Titles = titles;
                AreTitlesLoaded = true;
            }
            catch (NotConnectedException ex)
            {
                await _navigationService.Close(this, default);
                ShowNotConnectedWarning();
            }
            catch (Exception ex)
            {
                await _navigationService.Close(this, default);
                showGenericError();
            }
        }

       
        /// <summary>
        /// Picks the dependant's aid for the save request. A name stored in user settings wins;
        /// otherwise the loaded aid is reused, which is null for a child without one. With false an
        /// empty object comes back; the only call here passes true.
        /// </summary>
        private MedicalAidDetails UpdateMedicalAidDetails(bool isForDependent)
        {
            MedicalAidDetails medicalAidDetails = new MedicalAidDetails();

            if (isForDependent)
            {
                if(!string.IsNullOrWhiteSpace(_userSettings.DependentMedicalAidName))
                {
                    medicalAidDetails.Name = _userSettings.DependentMedicalAidName;
                    medicalAidDetails.Number = _userSettings.DependentMedicalAidNumber;
                    // No scheme code is copied from settings, so Code stays unset in this case.
                    medicalAidDetails.DependantCode = _userSettings.DependentMedicalAidDependentCode;
                }
                else
                {
                    medicalAidDetails = _dependentMedicalAidDetails;
                }
            }
            return medicalAidDetails;
        }

        /// <summary>
        /// Wipes the dependant medical aid kept in user settings, so UpdateMedicalAidDetails falls
        /// back to the loaded aid afterwards.
        /// </summary>
        public void clearMedicalAidData()
        {
            _userSettings.DependentMedicalAidName = null;
            _userSettings.DependentMedicalAidNumber = null;
            _userSettings.DependentMedicalAidDependentCode = null;
        }

        private async Task SaveDependantAsync()
        {
            // Runs every rule, and any failure stops here before IsBusy is set.
            if (!Validate())
            {
                return;
            }

            IsBusy = true;

            try
            {
                DateOfBirthValidator.IsValidForDependant(DateOfBirth.Value);

                MedicalAidDetails medicalAid = null;
                // Store payment sends null medical aid. Example: with same aid chosen and a main
                // member aid present, that record is reused; with same aid chosen but no main
                // member aid, UpdateMedicalAidDetails decides.
                if (IsPaymentMethodMedicalAid)
                {
                    medicalAid = HasSameMedicalAid && _mainMemberHasMedicalAid
                        ? _mainMemberDetails.Patient.PatientDetails.MedicalAid
                        : UpdateMedicalAidDetails(true);
                }

                // The date goes out as yyyy-MM-dd in invariant culture; for example, 7 March 2015
                // becomes 2015-03-07. Gender is "M" only when IsMale is true and "F" otherwise.
                var dependantDetails = new RegisterDependantRequest()
                {
                    Title = SelectedTitle.Id,
                    FirstName = FirstName,
                    LastName = LastName,
                    ContactNumber = _contactNumber,
                    DateOfBirth = DateOfBirth?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    Gender = IsMale == true ? "M" : "F",
                    IdNumber = IsSouthAfricanResident ? IdNumber : string.Empty, // IDs must be sent as empty, not null
                    MyMedicinePatient = true,
                    PhysicalAddress = _address,                    
                    AcceptGeneric = true,
                    PreferredPharmacy = _preferredPharmacy,
                    LinkedMarconiId = _userSettings.MarconiId,
                    Relationship = "Child",
                    MedicalAid = medicalAid
                };

                // An empty id means register. Otherwise the same details are wrapped with the id
                // in an update request.
                bool isNewDependant = string.IsNullOrEmpty(_marconiId);

                var response = isNewDependant
                    ? await _pharmacyManager.RegisterDependantAsync(dependantDetails).ConfigureAwait(false)
                    : await _pharmacyManager.UpdateDependantAsync(new UpdateDependantRequest
                    {
                        PatientIdentifier = new UpdateDependantRequest.PatientId
                        {
                            MarconiId = _marconiId,
                        },
                        PatientDetails = dependantDetails,
                    }).ConfigureAwait(false);

                IsBusy = false;
                // Settings are cleared whatever the response code, so a retry after a failure
                // falls back to the loaded dependant aid.
                clearMedicalAidData();

                // Only the exact code "Success" counts. The message carries the full name and the
                // id, taken from the response for a new child and kept as the existing one for an
                // edit. Other codes leave the form open with the generic error.
                if (response.Code == "Success")
                {
                    var dependantCreatedMessage = new DependantsUpdatedMessage(this, $"{FirstName} {LastName}", isNewDependant ? response.MarconiId : _marconiId, isNewDependant);
                    _messenger.Publish(dependantCreatedMessage);
                    await _navigationService.Close(this, default);

                    // A new child gets no success notice here; only updates show one.
                    if (!isNewDependant)
                    {
                        ShowSuccess("Success", "The dependant's details have been updated.");
                    }
                }
                else
                {
                    showGenericError();
                }
            }
            catch (NotLoggedInException ex)
            {
                // This is the same logout path used when loading. Here, connection and other
                // failures keep the form open so the user can retry.
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);

                var clearStack = new MvxBundle(new Dictionary<string, string> {
                    { "__CLEAR_STACK__", string.Empty }
                });
                await _navigationService.Navigate<StartViewModel>(clearStack);
            }
            catch (NotConnectedException ex)
            {
                IsBusy = false;
                ShowNotConnectedWarning();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                showGenericError();
            }
        }

        private void showGenericError()
        {
            // Builds the error view's title and text lines, which are packed below into a
            // six-string tuple with an empty final line.
            var title = "Pharmacy Error";
            var firstText = "Please try again later \n";
            var secondText = "or call us on \n\n";
            var thirdText = "0800 000 000";
            var fourthText = "+27 00 000 0000 (outside SA)";
            var fifthText = string.Empty;

            var errorData = new Tuple<string, string, string, string, string, string>(title, firstText, secondText, thirdText, fourthText, fifthText);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(errorData);
        }
    }
}
