/*
 * Drives the second step of submitting a prescription script: the user picks who the script is
 * for, how it will be paid, and where it will be collected. Prepare stores the image path and the
 * earlier terms flag and loads the image bytes. Start then fetches the patient and dependants,
 * whose details PopulatePatientDetails copies into private fields and bound properties. Messenger
 * subscriptions feed pharmacy picks and new dependants back in. SubmitScriptAsync validates, packs
 * those fields and the base64 image into one request through CreateRequest, and on success opens
 * the confirmation screen.
 */
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using Renroren.Models.ShoppingLists;
using Renroren.PresentationHints;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Mirrored boolean pairs (for-me/minor dependant, medical aid/in store, each tooltip
    /// visible/hidden) keep each other opposite through guarded setters, so the view can bind
    /// either side of a yes/no choice.
    /// </summary>
    public class SubmitScriptStep2ViewModel : BaseValidationViewModel<SubmitScriptNavigationModel>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IStoreLocatorManager _storeLocatorManager;
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// The two tokens are kept as fields because MvvmCross messenger subscriptions last only
        /// while their token is referenced; dropping either one would stop pharmacy or dependant
        /// messages from arriving.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenPharmacy;
        private readonly MvxSubscriptionToken _tokenDependant;
        /// <summary>
        /// _firstName through _relationship hold whichever patient PopulatePatientDetails last
        /// copied: the main patient or the selected dependant. CreateRequest sends these values as
        /// they stand.
        /// </summary>
        private string _firstName;
        private string _lastName;
        private DateTime _dateOfBirth;
        private string _idNumber;
        private string _gender;
        private bool _isMyMedicinePatient;
        private string _title;
        private string _relationship;

        private PatientPhysicalAddress _physicalAddress;
        /// <summary>
        /// Full server response, kept so that switching between self and a dependant can repopulate
        /// without another fetch. PopulateDependantDetails reads its Dependants list.
        /// </summary>
        private PatientDetailsResponse _patientResponse;
        private PatientId _patientId;
        /// <summary>
        /// Code of the medical aid as loaded. CreateRequest sends it only while MedicalAidName
        /// still equals _originalMedicalAidName.
        /// </summary>
        private string _medicalAidCode;
        private string _originalMedicalAidName;
        private string _clubCardId;
        /// <summary>
        /// Identifier of the main patient, set in GetPatientDetailsAsync. It is sent as
        /// LinkedMarconiId only when the script is for a dependant.
        /// </summary>
        private string _linkedMarconiId;
        private readonly IMvxNavigationService _navigationService;

        public SubmitScriptStep2ViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,
                                          IPharmacyManager pharmacyManager, IStoreLocatorManager storeLocatorManager,
                                          IMvxMessenger messenger, IFileStorage fileStorage, IAuthenticationManager authenticationManager,
                                          IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // Starts in "for me" mode. Because _patientResponse is still null here, the setter
            // only flips IsScriptForMinorDependant to false and copies no details.
            IsScriptForMe = true;
            // Generic substitution is accepted by default, so the request carries AcceptGeneric =
            // true unless the user turns it off.
            WillAcceptGenericSubstitutions = true;

            _pharmacyManager = pharmacyManager;
            _storeLocatorManager = storeLocatorManager;
            _fileStorage = fileStorage;
            // Pharmacy selections from other screens arrive through PharmacySelectedMessage. Newly
            // added dependants arrive through DependantsUpdatedMessage.
            _tokenPharmacy = messenger.Subscribe<PharmacySelectedMessage>(OnPharmacySelected);
            _tokenDependant = messenger.Subscribe<DependantsUpdatedMessage>(OnDependantsUpdated);
            _navigationService = navigationService;
        }

        /// <summary>
        /// Page name reported to analytics for this screen.
        /// </summary>
        public override string AnalyticsPageTitle => "Pharmacy Submit Script Step 2";
        
        private byte[] _image;
        /// <summary>
        /// Raw script image bytes, filled in Prepare from the file at Path. CreateRequest
        /// base64-encodes them.
        /// </summary>
        public byte[] Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        private bool _isScriptForMe;
        public bool IsScriptForMe
        {
            get => _isScriptForMe;
            set
            {
                // Details are repopulated only when the value actually changes, so setting the
                // same value twice does not overwrite edited fields.
                if (SetProperty(ref _isScriptForMe, value))
                {
                    // Switching back to self copies the main patient's details over any dependant
                    // details that were showing.
                    if (_isScriptForMe && _patientResponse != null)
                    {
                        PopulatePatientDetails(_patientResponse.Patient);
                    }

                    // Switching to a dependant reloads that dependant's details, but only if one
                    // was already chosen in the drop-down.
                    if (!IsScriptForMe && SelectedDependant != null)
                    {
                        PopulateDependantDetails();
                    }
                }

                // The mirror runs even when SetProperty reports no change. Recursion stops because
                // each side only assigns when the other differs. For example, setting false sets
                // IsScriptForMinorDependant to true, whose setter then finds IsScriptForMe already
                // false and stops.
                if (IsScriptForMinorDependant != !value)
                {
                    IsScriptForMinorDependant = !value;
                }
            }
        }

        private bool _isScriptForMinorDependant;
        public bool IsScriptForMinorDependant
        {
            get => _isScriptForMinorDependant;
            set
            {
                // The change goes through IsScriptForMe below, so the patient details are
                // repopulated whichever of the pair the view binds to.
                SetProperty(ref _isScriptForMinorDependant, value);

                if (IsScriptForMe != !value)
                {
                    IsScriptForMe = !value;
                }
            }
        }

        private IList<DropDownItem> _dependants;
        /// <summary>
        /// Drop-down entries whose Id is a dependant's MarconiId. Titles are "FirstName LastName".
        /// The list is replaced on each successful load and appended to in OnDependantsUpdated.
        /// </summary>
        public IList<DropDownItem> Dependants
        {
            get => _dependants;
            set => SetProperty(ref _dependants, value);
        }

        private DropDownItem _selectedDependant;
        public DropDownItem SelectedDependant
        {
            get => _selectedDependant;
            set
            {
                // Picking a different dependant reloads the request fields from that dependant,
                // but only while IsScriptForMe is false. PopulateDependantDetails checks this.
                if (SetProperty(ref _selectedDependant, value))
                {
                    PopulateDependantDetails();
                }
            }
        }

        /// <summary>
        /// Computed from IsScriptForMinorDependant. No change notification for it is raised in this
        /// class.
        /// </summary>
        public bool MinorDependantIsRequired => IsScriptForMinorDependant;

        /// <summary>
        /// Reads Dependants directly, so it depends on Dependants having been assigned first.
        /// </summary>
        public bool HasDependants => Dependants.Any();

        private bool _areDependantsLoaded;
        /// <summary>
        /// True only after the dependants list has been built from a server response. It is reset
        /// to false on load failure and while a newly added dependant is being reloaded.
        /// </summary>
        public bool AreDependantsLoaded
        {
            get => _areDependantsLoaded;
            set => SetProperty(ref _areDependantsLoaded, value);
        }

        /// <summary>
        /// Built from fields rather than stored, so setters do not notify it.
        /// PopulatePatientDetails raises its change explicitly.
        /// </summary>
        public string Name => _firstName + " " + _lastName;

        private string _contactNumber;
        public string ContactNumber
        {
            get => _contactNumber;
            set => SetProperty(ref _contactNumber, value);
        }

        private string _addressSummary;
        public string AddressSummary
        {
            get => _addressSummary;
            set => SetProperty(ref _addressSummary, value);
        }

        /// <summary>
        /// Holds the pharmacy id, name and address shown to the user. Its Id becomes both
        /// PreferredPharmacy and the StoreId in the request.
        /// </summary>
        private PharmacySummary _collectionPharmacy;
        public PharmacySummary CollectionPharmacy
        {
            get => _collectionPharmacy;
            set => SetProperty(ref _collectionPharmacy, value);
        }

        private bool _isPaymentMethodMedicalAid;
        public bool IsPaymentMethodMedicalAid
        {
            get => _isPaymentMethodMedicalAid;
            set
            {
                // The in-store flag is kept as the exact opposite, which lets separate yes/no
                // buttons bind to each side.
                SetProperty(ref _isPaymentMethodMedicalAid, value);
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
                SetProperty(ref _isPaymentMethodInStore, value);
                if (IsPaymentMethodMedicalAid != !value)
                {
                    IsPaymentMethodMedicalAid = !value;
                }
            }
        }

        private string _medicalAidName;
        public string MedicalAidName
        {
            get => _medicalAidName;
            set => SetProperty(ref _medicalAidName, value);
        }

        /// <summary>
        /// Medical aid name and number are marked required only while medical aid is the chosen
        /// payment method.
        /// </summary>
        public bool MedicalAidNameIsRequired => IsPaymentMethodMedicalAid;

        private string _medicalAidNumber;
        public string MedicalAidNumber
        {
            get => _medicalAidNumber;
            set => SetProperty(ref _medicalAidNumber, value);
        }

        public bool MedicalAidNumberIsRequired => IsPaymentMethodMedicalAid;

        private int? _dependantCode;
        /// <summary>
        /// Nullable so an empty entry is allowed. CreateRequest turns null into 0.
        /// </summary>
        public int? DependantCode
        {
            get => _dependantCode;
            set => SetProperty(ref _dependantCode, value);
        }

        /// <summary>
        /// Dependant code, allergies and comments are all optional, as these constant flags report.
        /// </summary>
        public bool DependantCodeIsRequired => false;

        /// <summary>
        /// Backed by _path, which is declared near Prepare. It holds the image file location passed
        /// in from the previous step.
        /// </summary>
        public string Path
        {
            get => _path;
            set => SetProperty(ref _path, value);
        }

        private string _allergies;
        public string Allergies
        {
            get => _allergies;
            set => SetProperty(ref _allergies, value);
        }

        public bool AllergiesIsRequired => false;

        private string _additionalComments;
        public string AdditionalComments
        {
            get => _additionalComments;
            set => SetProperty(ref _additionalComments, value);
        }

        public bool AdditionalCommentsIsRequired => false;

        private bool _willAcceptGenericSubstitutions;
        public bool WillAcceptGenericSubstitutions
        {
            get => _willAcceptGenericSubstitutions;
            set => SetProperty(ref _willAcceptGenericSubstitutions, value);
        }

        /// <summary>
        /// Fixed help texts shown by the five tooltips. Visibility is controlled by the pairs
        /// below.
        /// </summary>
        public string MedicalSchemeTooltip => "Which medical aid do you belong to?";
        public string DependantCodeTooltip => "Check your medical aid card for a two digit dependant code. If printed on the card, please provide it here.";
        public string AllergiesTooltip => "Do you have any known allergies? E.g. Penicillin, Sulphites or Aspirin.";
        public string SpecialInstructionsTooltip => "Special instructions may include changes or requests to the pharmacist. Example: Please provide a non-drowsy alternative.";
        public string GenericSubstitutionsTooltip => "Generic medicine is “bio-identical” to the original brand-name medicine, which means it has exactly the same active ingredient and strength. We can substitute where a more cost-effective generic option is available.";

        private bool _isMedicalSchemeTooltipVisible;
        /// <summary>
        /// Each tooltip has a visible and a hidden property kept opposite in the same guarded way
        /// as the payment pair, so views can bind whichever suits their visibility converter.
        /// </summary>
        public bool IsMedicalSchemeTooltipVisible
        {
            get => _isMedicalSchemeTooltipVisible;
            set
            {
                SetProperty(ref _isMedicalSchemeTooltipVisible, value);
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

        private bool _isAllergiesTooltipVisible;
        public bool IsAllergiesTooltipVisible
        {
            get => _isAllergiesTooltipVisible;
            set
            {
                SetProperty(ref _isAllergiesTooltipVisible, value);
                if (IsAllergiesTooltipHidden != !value)
                {
                    IsAllergiesTooltipHidden = !value;
                }
            }
        }

        private bool _isAllergiesTooltipHidden;
        public bool IsAllergiesTooltipHidden
        {
            get => _isAllergiesTooltipHidden;
            set
            {
                SetProperty(ref _isAllergiesTooltipHidden, value);
                if (IsAllergiesTooltipVisible != !value)
                {
                    IsAllergiesTooltipVisible = !value;
                }
            }
        }

        private bool _isSpecialInstructionsTooltipVisible;
        public bool IsSpecialInstructionsTooltipVisible
        {
            get => _isSpecialInstructionsTooltipVisible;
            set
            {
                SetProperty(ref _isSpecialInstructionsTooltipVisible, value);
                if (IsSpecialInstructionsTooltipHidden != !value)
                {
                    IsSpecialInstructionsTooltipHidden = !value;
                }
            }
        }

        private bool _isSpecialInstructionsTooltipHidden;
        public bool IsSpecialInstructionsTooltipHidden
        {
            get => _isSpecialInstructionsTooltipHidden;
            set
            {
                SetProperty(ref _isSpecialInstructionsTooltipHidden, value);
                if (IsSpecialInstructionsTooltipVisible != !value)
                {
                    IsSpecialInstructionsTooltipVisible = !value;
                }
            }
        }

        private bool _isGenericSubstitutionsTooltipVisible;
        public bool IsGenericSubstitutionsTooltipVisible
        {
            get => _isGenericSubstitutionsTooltipVisible;
            set
            {
                SetProperty(ref _isGenericSubstitutionsTooltipVisible, value);
                if (IsGenericSubstitutionsTooltipHidden != !value)
                {
                    IsGenericSubstitutionsTooltipHidden = !value;
                }
            }
        }

        private bool _isGenericSubstitutionsTooltipHidden;
        public bool IsGenericSubstitutionsTooltipHidden
        {
            get => _isGenericSubstitutionsTooltipHidden;
            set
            {
                SetProperty(ref _isGenericSubstitutionsTooltipHidden, value);
                if (IsGenericSubstitutionsTooltipVisible != !value)
                {
                    IsGenericSubstitutionsTooltipVisible = !value;
                }
            }
        }

        /// <summary>
        /// Ticked on this screen through ToggleHasAcceptedTermsAndConditionsCommand. The terms rule
        /// also passes when AlreadyAcceptedTerms is set.
        /// </summary>
        private bool _hasAcceptedTermsAndConditions;
        public bool HasAcceptedTermsAndConditions
        {
            get => _hasAcceptedTermsAndConditions;
            set => SetProperty(ref _hasAcceptedTermsAndConditions, value);
        }

        private bool _alreadyAcceptedTerms;
        /// <summary>
        /// Set from the navigation parameter in Prepare. When true, the terms checkbox is not
        /// needed to pass validation.
        /// </summary>
        public bool AlreadyAcceptedTerms
        {
            get => _alreadyAcceptedTerms;
            set => SetProperty(ref _alreadyAcceptedTerms, value);
        }

        /// <summary>
        /// Starts true so the first Start loads details from the server. Editing the profile or
        /// adding a dependant sets it true. Opening the store locator sets it false, and
        /// GetPatientDetailsAsync then skips the fetch.
        /// </summary>
        private bool _shouldRefreshDetails = true;
        public bool ShouldRefreshDetails
        {
            get => _shouldRefreshDetails;
            set => SetProperty(ref _shouldRefreshDetails, value);
        }

        private IMvxCommand _editPersonalDetailsCommand;
        /// <summary>
        /// Commands are created on first read and cached, so repeated bindings share one instance.
        /// </summary>
        public IMvxCommand EditPersonalDetailsCommand => _editPersonalDetailsCommand ?? (_editPersonalDetailsCommand = new MvxCommand(() => GoToScriptProfile()));

        private Task<bool> GoToScriptProfile()
        {
            // Set before navigating so the details are fetched again after the profile may have
            // changed.
            ShouldRefreshDetails = true;
            return _navigationService.Navigate<ScriptProfileViewModel>();
        }

        private IMvxCommand _editMedicalAidCommand;
        public IMvxCommand EditMedicalAidCommand => _editMedicalAidCommand ?? (_editMedicalAidCommand = new MvxCommand(() => _navigationService.Navigate<NotImplementedViewModel>()));

        /// <summary>
        /// Unlike the cached commands, a new command is built on each read of this property.
        /// </summary>
        public IMvxCommand SelectPharmacyCommand => new MvxCommand(() => GoToStoreLocator());

        private Task<bool> GoToStoreLocator()
        {
            // Choosing a pharmacy does not change patient data, so a reload is suppressed. The
            // choice arrives here only through PharmacySelectedMessage.
            ShouldRefreshDetails = false;
            var navigationModel = new Tuple<bool, bool>(true, true);
            return _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(navigationModel);
        }

        private IMvxCommand _setScriptForMeYesCommand;
        /// <summary>
        /// The four yes/no commands set one side of a mirrored pair, and the setters update the
        /// other side.
        /// </summary>
        public IMvxCommand SetScriptForMeYesCommand => _setScriptForMeYesCommand ?? (_setScriptForMeYesCommand = new MvxCommand(() => { IsScriptForMe = true; }));

        private IMvxCommand _setScriptForMeNoCommand;
        public IMvxCommand SetScriptForMeNoCommand => _setScriptForMeNoCommand ?? (_setScriptForMeNoCommand = new MvxCommand(() => { IsScriptForMe = false; }));

        private IMvxCommand _setMedicalAidAsYesCommand;
        public IMvxCommand SetMedicalAidAsYesCommand => _setMedicalAidAsYesCommand ?? (_setMedicalAidAsYesCommand = new MvxCommand(() => { IsPaymentMethodMedicalAid = true; }));

        private IMvxCommand _setMedicalAidAsNoCommand;
        public IMvxCommand SetMedicalAidAsNoCommand => _setMedicalAidAsNoCommand ?? (_setMedicalAidAsNoCommand = new MvxCommand(() => { IsPaymentMethodMedicalAid = false; }));

        private IMvxAsyncCommand _submitCommand;
        public IMvxAsyncCommand SubmitCommand => _submitCommand ?? (_submitCommand = new MvxAsyncCommand(SubmitScriptAsync));

        private IMvxCommand _addDependantCommand;
        public IMvxCommand AddDependantCommand => _addDependantCommand ?? (_addDependantCommand = new MvxCommand(() => AddDependant()));

        private Task<bool> AddDependant()
        {
            // Requests a reload so the new dependant appears. OnDependantsUpdated also triggers a
            // reload when the message marks the dependant as new.
            ShouldRefreshDetails = true;
            return _navigationService.Navigate<EditDependantViewModel>();
        }

        private IMvxCommand _toggleMedicalSchemeTooltipCommand;
        public IMvxCommand ToggleMedicalSchemeTooltipCommand => _toggleMedicalSchemeTooltipCommand ?? (_toggleMedicalSchemeTooltipCommand = new MvxCommand(() =>
        {
            // Opening one tooltip closes the other four, so at most one is visible at a time.
            // Closing a tooltip leaves the others unchanged.
            IsMedicalSchemeTooltipVisible = !IsMedicalSchemeTooltipVisible;
            if (IsMedicalSchemeTooltipVisible)
            {
                IsDependantCodeTooltipVisible = false;
                IsAllergiesTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleDependantCodeTooltipCommand;
        public IMvxCommand ToggleDependantCodeTooltipCommand => _toggleDependantCodeTooltipCommand ?? (_toggleDependantCodeTooltipCommand = new MvxCommand(() =>
        {
            IsDependantCodeTooltipVisible = !IsDependantCodeTooltipVisible;
            if (IsDependantCodeTooltipVisible)
            {
                IsMedicalSchemeTooltipVisible = false;
                IsAllergiesTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleAllergiesTooltipCommand;
        /// <summary>
        /// Behaves like the other toggles, although it is wrapped in an async command. Its body
        /// contains no awaits and runs straight through.
        /// </summary>
        public IMvxCommand ToggleAllergiesTooltipCommand => _toggleAllergiesTooltipCommand ?? (_toggleAllergiesTooltipCommand = new MvxAsyncCommand(async () =>
        {
            IsAllergiesTooltipVisible = !IsAllergiesTooltipVisible;
            if (IsAllergiesTooltipVisible)
            {
                IsMedicalSchemeTooltipVisible = false;
                IsDependantCodeTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleSpecialInstructionsTooltipCommand;
        public IMvxCommand ToggleSpecialInstructionsTooltipCommand => _toggleSpecialInstructionsTooltipCommand ?? (_toggleSpecialInstructionsTooltipCommand = new MvxCommand(() =>
        {
            IsSpecialInstructionsTooltipVisible = !IsSpecialInstructionsTooltipVisible;
            if (IsSpecialInstructionsTooltipVisible)
            {
                IsMedicalSchemeTooltipVisible = false;
                IsDependantCodeTooltipVisible = false;
                IsAllergiesTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleGenericSubstitutionsTooltipCommand;
        public IMvxCommand ToggleGenericSubstitutionsTooltipCommand => _toggleGenericSubstitutionsTooltipCommand ?? (_toggleGenericSubstitutionsTooltipCommand = new MvxCommand(() =>
        {
            IsGenericSubstitutionsTooltipVisible = !IsGenericSubstitutionsTooltipVisible;
            if (IsGenericSubstitutionsTooltipVisible)
            {
                IsMedicalSchemeTooltipVisible = false;
                IsDependantCodeTooltipVisible = false;
                IsAllergiesTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
            }
        }));

        /// <summary>
        /// True when any of the five tooltips is showing, for example to decide whether a tap
        /// outside should close it.
        /// </summary>
        public bool AreAnyTooltipsVisible => IsMedicalSchemeTooltipVisible || IsAllergiesTooltipVisible || IsGenericSubstitutionsTooltipVisible || IsDependantCodeTooltipVisible || IsSpecialInstructionsTooltipVisible;

        private IMvxCommand _closeTooltipsCommand;
        /// <summary>
        /// Only the first visible tooltip in this order is toggled. Because the toggles keep at
        /// most one open, one call closes everything. Toggling a visible tooltip sets it false, so
        /// the close-others branch is skipped.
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
            else if (IsAllergiesTooltipVisible)
            {
                ToggleAllergiesTooltipCommand.Execute();
            }
            else if (IsSpecialInstructionsTooltipVisible)
            {
                ToggleSpecialInstructionsTooltipCommand.Execute();
            }
            else if (IsGenericSubstitutionsTooltipVisible)
            {
                ToggleGenericSubstitutionsTooltipCommand.Execute();
            }
        }));

        /// <summary>
        /// Opens the terms page in the in-app web view screen. Like SelectPharmacyCommand, a new
        /// command is built on each read.
        /// </summary>
        public IMvxCommand TermsAndConditionsCommand => new MvxCommand(() => OpenWebView("https://pharmacy.example/legalHelp?utm_medium=app&utm_source=app"));

        private async void OpenWebView(string webViewLink)
        {
            // A null or empty link does nothing. Otherwise the link and a true flag are passed to
            // ShopOnlineViewModel.
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var navigationModel = new Tuple<string, bool>(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(navigationModel).ConfigureAwait(true);
            }
        }

        private IMvxCommand _toggleHasAcceptedTermsAndConditionsCommand;
        public IMvxCommand ToggleHasAcceptedTermsAndConditionsCommand => _toggleHasAcceptedTermsAndConditionsCommand ?? (_toggleHasAcceptedTermsAndConditionsCommand = new MvxCommand(() => HasAcceptedTermsAndConditions = !HasAcceptedTermsAndConditions));

        /// <summary>
        /// Start returns to the framework before the patient load finishes, because the load is
        /// awaited inside an async void method.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await GetPatientDetailsAsync();
        }

        protected override void ConfigureValidation()
        {
            // Three rules are checked when Validate runs: a pharmacy is chosen, a dependant is
            // chosen when the script is not for the user, and terms are accepted now or earlier.
            Validator.AddRequiredRule(() => CollectionPharmacy, "Collection pharmacy must be selected");

            Validator.AddRule(() => SelectedDependant,
                              () => RuleResult.Assert(IsScriptForMe || SelectedDependant != null, "A dependant must be selected"));

            Validator.AddRule(() => HasAcceptedTermsAndConditions,
                              () => RuleResult.Assert(_alreadyAcceptedTerms || HasAcceptedTermsAndConditions, "Terms & conditions need to be accepted in order to continue."));
        }

        private void OnPharmacySelected(PharmacySelectedMessage message)
        {
            // Builds a summary from the message's id, name and address, then revalidates only this
            // property so its error can clear without checking the rest of the form.
            CollectionPharmacy = new PharmacySummary { Id = message.Id, Name = message.Name, Address = message.Address };
            Validate(() => CollectionPharmacy);
        }

        private async Task SubmitScriptAsync()
        {
            // A failing validation sends nothing. The request is built and submitted only when all
            // rules pass.
            if (Validate())
            {
                try
                {
                    IsBusy = true;

                    var request = CreateRequest();
                    var response = await _pharmacyManager.SubmitScriptAsync(request);

                    // Busy is cleared before the response is examined, so every branch below runs
                    // with the indicator off.
                    IsBusy = false;

                    // Any error entry, or a Code other than "Success", sends the user to the
                    // generic error screen. The form stays as it was for another attempt.
                    if (response.Errors != null && response.Errors.Any())
                    {
                        var error = response.Errors.First();
                        showGenericError();
                    }
                    else if (response.Code != "Success")
                    {
                        showGenericError();
                    }
                    else
                    {
                        // Only a positive id is stored, as an invariant-culture string, for
                        // example 4821 becomes "4821". PopulatePatientDetails later uses it when a
                        // patient identifier has no MarconiId.
                        if (response.MarconiId > 0)
                        {
                            _userSettings.MarconiId = response.MarconiId.ToString(CultureInfo.InvariantCulture);
                        }

                        // The submission flow is closed before the confirmation screen opens, so
                        // Back from the confirmation does not return into the flow.
                        await _navigationService.ChangePresentation(new BackPresentationHint(BackNavigation.CloseProcess));
                        // Passes the request id, contact number, pharmacy name and id, a false
                        // flag and the MyMedicine flag, in that order, to the confirmation screen.
                        var navigationModel = new Tuple<int, string, string, string, bool, bool>(response.RequestForMedicineId, ContactNumber, CollectionPharmacy.Name, CollectionPharmacy.Id, false, _isMyMedicinePatient);
                        await _navigationService.Navigate<ScriptSubmittedViewModel, Tuple<int, string, string, string, bool, bool>>(navigationModel);
                    }
                }
                catch (NotLoggedInException)
                {
                    IsBusy = false;
                    await _authenticationManager.Logout().ConfigureAwait(false);

                    var restartMainActivityBundle = new MvvmCross.ViewModels.MvxBundle(new Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
                    await _navigationService.Navigate<StartViewModel>(restartMainActivityBundle);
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
        }

        /// <summary>
        /// Relies on validation having ensured CollectionPharmacy is set. Every patient field comes
        /// from whichever patient was last populated, so the self/dependant choice must be applied
        /// before this runs.
        /// </summary>
        private SubmitScriptRequest CreateRequest()
        {
            // Medical aid is sent only for medical aid payment. Its code is sent only while the
            // name is unchanged: if "Alpha" with code "A1" is edited to "Beta", Code is null. A
            // null DependantCode becomes 0. LinkedMarconiId is set only for a dependant. OrderNo
            // is a fresh Guid on each call, so each submission gets a new order number.
            var request = new SubmitScriptRequest
            {
                IsForSelf = IsScriptForMe,
                Patient = new SubmitScriptRequest.SubmitScriptPatientRoot
                {
                    PatientIdentifier = _patientId,
                    PatientDetails = new PatientScriptDetails
                    {
                        AcceptGeneric = WillAcceptGenericSubstitutions,
                        Allergies = Allergies,
                        PreferredPharmacy = CollectionPharmacy.Id,
                        ContactNumber = ContactNumber,
                        DateOfBirth = _dateOfBirth,
                        IdNumber = _idNumber,
                        FirstName = _firstName,
                        LastName = _lastName,
                        Gender = _gender,
                        IsMyMedicinePatient = _isMyMedicinePatient,
                        Relationship = _relationship,
                        Title = _title,
                        PhysicalAddress = _physicalAddress,
                        MedicalAid = IsPaymentMethodMedicalAid ? new MedicalAidDetails { Name = MedicalAidName, Code = MedicalAidName == _originalMedicalAidName ? _medicalAidCode : null, Number = MedicalAidNumber, DependantCode = DependantCode ?? 0 } : null,
                        ClubCardId = _clubCardId,
                        LinkedMarconiId = IsScriptForMe ? null : _linkedMarconiId
                    }
                },
                Script = new SubmitScriptRequest.SubmitScriptDetail
                {
                    OrderNo = Guid.NewGuid().ToString(),
                    Pharmacy = new SubmitScriptRequest.PharmacyIdentifier
                    {
                        StoreId = CollectionPharmacy.Id
                    },
                    ScriptImage = new[] { Convert.ToBase64String(Image) },
                    AdditionalComments = AdditionalComments
                }
            };
            // The request is returned without being sent. SubmitScriptAsync passes it to the
            // pharmacy manager.
            return request;
        }

        /// <summary>
        /// Loads the main patient and their dependants when ShouldRefreshDetails is true. It then
        /// applies the current self/dependant choice and rebuilds the dependant list. Busy is
        /// cleared on every path, whether the fetch ran, was skipped or failed.
        /// </summary>
        public async Task<PatientDetailsResponse> GetPatientDetailsAsync()
        {
            IsBusy = true;

            if (ShouldRefreshDetails)
            {
                try
                {
                    var response = await _pharmacyManager.GetPatientDetailsAsync().ConfigureAwait(false);
                    // Stored before the null check so later self/dependant switches use the newest
                    // response.
                    _patientResponse = response;

                    // A response without a patient leaves nothing to submit, so the error screen
                    // is shown and this screen closes.
                    if (_patientResponse?.Patient == null)
                    {
                        showGenericError();
                        await _navigationService.Close(this);
                        return null;
                    }

                    // Refills the request fields according to the current choice. For a dependant,
                    // this does nothing until one is selected.
                    if (IsScriptForMe)
                    {
                        PopulatePatientDetails(_patientResponse.Patient);
                    }
                    else
                    {
                        PopulateDependantDetails();
                    }

                    // Always taken from the main patient, even when a dependant is selected,
                    // because CreateRequest links a dependant's script to this id.
                    _linkedMarconiId = _patientResponse.Patient.PatientIdentifier?.MarconiId;

                    // dependants
                    if (_patientResponse.Dependants != null)
                    {
                        // Each dependant becomes an entry titled "FirstName LastName" with its
                        // MarconiId as Id. That Id is what PopulateDependantDetails matches on.
                        Dependants = new List<DropDownItem>(_patientResponse.Dependants.Select(d => new DropDownItem { Title = d.PatientDetails.FirstName + " " + d.PatientDetails.LastName, Id = d.PatientIdentifier.MarconiId }));
                        AreDependantsLoaded = true;
                    }
                }
                catch (NotLoggedInException)
                {
                    IsBusy = false;
                    await _authenticationManager.Logout().ConfigureAwait(false);

                    var restartMainActivityBundle = new MvvmCross.ViewModels.MvxBundle(new Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
                    await _navigationService.Navigate<StartViewModel>(restartMainActivityBundle);
                }
                catch (NotConnectedException)
                {
                    // On failure the existing list is kept, but it is flagged as not loaded.
                    AreDependantsLoaded = false;
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    AreDependantsLoaded = false;
                    showGenericError();
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }

            return null;
        }

        /// <summary>
        /// Resolves a preferred pharmacy id into a full summary. A non-numeric id such as "" or
        /// "abc" skips the lookup, while "1234" looks up store 1234. A null store leaves
        /// CollectionPharmacy unchanged.
        /// </summary>
        private async Task GetPharmacyDetails(string pharmacyId)
        {
            if (int.TryParse(pharmacyId, out var storeSapId))
            {
                try
                {
                    var store = await _storeLocatorManager.GetStoreDetailAsync(storeSapId).ConfigureAwait(false);

                    if (store != null)
                    {
                        // The original string id is kept rather than the parsed number. The
                        // address is trimmed, and it is null when the store has no address.
                        CollectionPharmacy = new PharmacySummary { Id = pharmacyId, Name = store.DisplayName, Address = store.Address?.FormattedAddress.Trim() };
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

        /// <summary>
        /// Serves both the main patient and a dependant, since both share the PatientObject shape.
        /// Every identity field is overwritten, so nothing from the previous patient leaks into the
        /// request except the medical aid fields when the new patient has none.
        /// </summary>
        private void PopulatePatientDetails(PatientDetailsResponse.PatientObject patient)
        {
            var details = patient.PatientDetails;

            _firstName = details.FirstName;
            _lastName = details.LastName;
            // DateTime.Parse with the invariant culture throws FormatException for a date it
            // cannot read. That exception propagates to the caller.
            _dateOfBirth = DateTime.Parse(details.DOB, CultureInfo.InvariantCulture);
            _idNumber = details.IdNumber;
            _gender = details.Gender;
            _isMyMedicinePatient = details.IsMyMedicinePatient;
            _relationship = details.Relationship;
            _title = details.Title;
            _patientId = patient.PatientIdentifier;

            // Only for self: an identifier with an empty MarconiId takes the id saved in user
            // settings after an earlier submission.
            if (string.IsNullOrEmpty(_patientId.MarconiId) && IsScriptForMe)
            {
                _patientId.MarconiId = _userSettings.MarconiId;
            }

            ContactNumber = details.ContactNumber;
            _physicalAddress = details.PhysicalAddress;
            AddressSummary = PharmacyHelper.FormatAddressSummary(details.PhysicalAddress);

            // Payment defaults to medical aid only when the patient has one on record. Otherwise
            // the mirror switches to in-store payment.
            IsPaymentMethodMedicalAid = details.MedicalAid != null;
            if (IsPaymentMethodMedicalAid)
            {
                MedicalAidName = details.MedicalAid.Name;
                _originalMedicalAidName = MedicalAidName;
                _medicalAidCode = details.MedicalAid.Code;
                MedicalAidNumber = details.MedicalAid.Number;
                DependantCode = details.MedicalAid.DependantCode;
            }

            // Name is derived from fields that do not notify on their own, so its change is raised
            // here.
            RaisePropertyChanged(() => Name);

            _clubCardId = details.ClubCardId;

            // Started without awaiting, so this method returns before the pharmacy lookup
            // finishes. The preferred pharmacy then replaces CollectionPharmacy once it resolves.
            GetPharmacyDetails(details.PreferredPharmacy).ConfigureAwait(false);
        }

        private void PopulateDependantDetails()
        {
            // Acts only in dependant mode with a selection, so calls from the self path or before
            // a dependant is chosen do nothing.
            if (!IsScriptForMe && SelectedDependant != null)
            {
                // Matches the drop-down Id against each dependant's MarconiId. SingleOrDefault
                // throws if two dependants share the same id, and returns null when none match.
                var dependant = _patientResponse.Dependants.SingleOrDefault(d => d.PatientIdentifier.MarconiId == SelectedDependant.Id);
                if (dependant != null)
                {
                    PopulatePatientDetails(dependant);
                }
            }
        }

        /// <summary>
        /// Only messages for new dependants are handled. The work is moved to the main thread
        /// because it changes bound properties.
        /// </summary>
        private void OnDependantsUpdated(DependantsUpdatedMessage message)
        {
            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(async () =>
            {
                if (Dependants == null)
                {
                    // Creates an empty list when dependants have not loaded yet, so the Add below
                    // has a list to append to.
                    Dependants = new List<DropDownItem>();
                }

                if (message.IsNew)
                {
                    // The entry is added at once from the message's name and id. The reload then
                    // replaces the list with the server's version.
                    Dependants.Add(new DropDownItem { Title = message.Name, Id = message.MarconiId });
                    AreDependantsLoaded = false;
                    await GetPatientDetailsAsync().ConfigureAwait(false);

                }
            });
        }

        /// <summary>
        /// Builds the six text parts shown by the pharmacy error screen and navigates there without
        /// awaiting. The last part is left empty.
        /// </summary>
        private void showGenericError()
        {
            var title = "Pharmacy Error";
            var subtitle = "Please try again later \n";
            var subtitle2 = "or call us on \n\n";
            var telTitle = "0800 000 000";
            var telItemNumber = "+27 21 000 0000 (outside SA)";
            var info = string.Empty;

            var navigationModel = new Tuple<string, string, string, string, string, string>(title, subtitle, subtitle2, telTitle, telItemNumber, info);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(navigationModel);
        }

        /// <summary>
        /// Backing field for Path.
        /// </summary>
        private string _path;

        /// <summary>
        /// Runs before Start in the MvvmCross lifecycle, so Image and AlreadyAcceptedTerms are set
        /// before the patient load and any validation.
        /// </summary>
        public override void Prepare(SubmitScriptNavigationModel parameter)
        {
            Path = parameter.ImageFileLocation;
            AlreadyAcceptedTerms = parameter.AcceptedTermsFlag;

            // A blank path leaves Image null. Submitting in that state fails inside CreateRequest
            // and shows the generic error.
            if (!string.IsNullOrWhiteSpace(Path))
            {
                Image = _fileStorage.GetBase64ImageByteArrayFromFilePath(Path);
            }
        }
    }
}
