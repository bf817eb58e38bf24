/*
 * Drives the screen for requesting a repeat of one prescription line and submits that request to
 * the pharmacy manager. Prepare hands a ScriptSummary to Init, which records the script number,
 * item id and dependant index; Start then loads the full script history, finds the matching
 * patient and script, and fills the payment, pharmacy and personal fields. The collection pharmacy
 * can be changed through the store locator, which reports back through a PharmacySelectedMessage.
 * SubmitScriptAsync reuses the history cached by Start to build a SubmitScriptRequest whose one
 * line has its repeat number raised by one. Paired boolean properties keep the payment choice and
 * each tooltip's visible and hidden flags opposite to each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmValidation;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    /// <summary>
    /// View model bound by the request repeat page. Its validation rules come from
    /// ConfigureValidation, and Validate is called both per property and before submitting.
    /// </summary>
    public class RequestRepeatViewModel : BaseValidationViewModel<object>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IStoreLocatorManager _storeLocatorManager;
        /// <summary>
        /// The messenger ties the PharmacySelectedMessage subscription to this token, so the field
        /// keeps the subscription referenced for the life of the view model.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        private long _itemId;
        private long _scriptNumber;
        private string _medicalAidCode;
        /// <summary>
        /// Cached by Start and read again by SubmitScriptAsync, so submitting relies on Start
        /// having loaded a non-null history.
        /// </summary>
        private ScriptHistoryResponse _scriptHistory;
        /// <summary>
        /// A negative value selects the main patient in the history, and zero or more indexes into
        /// its Dependants list. The same rule decides IsForSelf in the request.
        /// </summary>
        private int _dependantIndex;

        private readonly IMvxNavigationService _navigationService;

        public RequestRepeatViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IPharmacyManager pharmacyManager,
            IStoreLocatorManager storeLocatorManager,
            IMvxMessenger messenger,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Request repeat";
            _pharmacyManager = pharmacyManager;
            _storeLocatorManager = storeLocatorManager;

            // Pharmacy choices made on the store locator screen come back here and not as a
            // navigation result.
            _token = messenger.Subscribe<PharmacySelectedMessage>(OnPharmacySelected);

            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Request Repeat";

        /// <summary>
        /// MvvmCross calls Prepare before Start, so the script identifiers are set before Start
        /// uses them. Any parameter that is not a ScriptSummary leaves the fields at their
        /// defaults.
        /// </summary>
        public override void Prepare(object parameter)
        {
            // nothing here at the moment
            if (parameter is ScriptSummary scriptSummary)
            {
                Init(scriptSummary);
            }
        }

        private bool _isScriptForMe;
        public bool IsScriptForMe
        {
            get => _isScriptForMe;
            set => SetProperty(ref _isScriptForMe, value);
        }
        
        private string _dependantId;
        public string DependantId
        {
            get => _dependantId;
            set => SetProperty(ref _dependantId, value);
        }


        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _contactNumber;
        public string ContactNumber
        {
            get => _contactNumber;
            set => SetProperty(ref _contactNumber, value);
        }

        private string _address;
        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        private PharmacySummary _preferredPharmacy;
        public PharmacySummary PreferredPharmacy
        {
            get => _preferredPharmacy;
            set => SetProperty(ref _preferredPharmacy, value);
        }

        private bool _isPaymentMethodMedicalAid;
        public bool IsPaymentMethodMedicalAid
        {
            get => _isPaymentMethodMedicalAid;
            set
            {
                // The two payment flags stay opposite. If the other flag equals the new value it
                // is flipped, and its own setter then finds the flags already differ, so the chain
                // stops after one hop. For example, with both flags false, setting this one to
                // false turns the in-store flag to true.
                SetProperty(ref _isPaymentMethodMedicalAid, value);
                if (IsPaymentMethodInStore == value)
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
                // Mirror of IsPaymentMethodMedicalAid: when both flags would be equal, the other
                // one is flipped, and that flip ends there because the flags then differ.
                SetProperty(ref _isPaymentMethodInStore, value);
                if (IsPaymentMethodMedicalAid == value)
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

        private string _medicalAidNumber;
        public string MedicalAidMemberNumber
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

        private string _allergies;
        public string Allergies
        {
            get => _allergies;
            set => SetProperty(ref _allergies, value);
        }

        private string _additionalComments;
        public string AdditionalComments
        {
            get => _additionalComments;
            set => SetProperty(ref _additionalComments, value);
        }

        private bool _willAcceptGenericSubstitutions;
        public bool WillAcceptGenericSubstitutions
        {
            get => _willAcceptGenericSubstitutions;
            set => SetProperty(ref _willAcceptGenericSubstitutions, value);
        }

        /// <summary>
        /// Fixed help texts shown by the four tooltips whose visibility is toggled below.
        /// </summary>
        public string MedicalAidTooltip => "Updates to medical aid details for repeats can be made by calling the call centre or at the pharmacy where medicines are collected.";
        public string AllergiesTooltip => "Do you have any known allergies? E.g. Penicillin, Sulphites or Aspirin.";
        public string SpecialInstructionsTooltip => "Special instructions may include changes or requests to the pharmacist. Example: Please provide a non-drowsy alternative.";
        public string GenericSubstitutionsTooltip => "Generic medicine is “bio-identical” to the original brand-name medicine, which means it has exactly the same active ingredient and strength. We can substitute where a more cost-effective generic option is available.";

        private bool _isMedicalAidTooltipVisible;
        public bool IsMedicalAidTooltipVisible
        {
            get => _isMedicalAidTooltipVisible;
            set
            {
                // Each tooltip has a visible and a hidden flag kept opposite in the same way as
                // the payment flags. Both start false until one is first set, after which exactly
                // one of the pair is true.
                SetProperty(ref _isMedicalAidTooltipVisible, value);
                if (IsMedicalAidTooltipHidden == value)
                {
                    IsMedicalAidTooltipHidden = !value;
                }
            }
        }

        private bool _isMedicalAidTooltipHidden;
        public bool IsMedicalAidTooltipHidden
        {
            get => _isMedicalAidTooltipHidden;
            set
            {
                SetProperty(ref _isMedicalAidTooltipHidden, value);
                if (IsMedicalAidTooltipVisible == value)
                {
                    IsMedicalAidTooltipVisible = !value;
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
                if (IsAllergiesTooltipHidden == value)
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
                if (IsAllergiesTooltipVisible == value)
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
                if (IsSpecialInstructionsTooltipHidden == value)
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
                if (IsSpecialInstructionsTooltipVisible == value)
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
                if (IsGenericSubstitutionsTooltipHidden == value)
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
                if (IsGenericSubstitutionsTooltipVisible == value)
                {
                    IsGenericSubstitutionsTooltipVisible = !value;
                }
            }
        }

        private IMvxCommand _editPersonalDetailsCommand;
        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards. The
        /// edit-medical-aid command below follows the same pattern.
        /// </summary>
        public IMvxCommand EditPersonalDetailsCommand => _editPersonalDetailsCommand ?? (_editPersonalDetailsCommand = new MvxCommand(() => _navigationService.Navigate<NotImplementedViewModel>()));

        private IMvxCommand _editMedicalAidCommand;
        public IMvxCommand EditMedicalAidCommand => _editMedicalAidCommand ?? (_editMedicalAidCommand = new MvxCommand(() => _navigationService.Navigate<NotImplementedViewModel>()));

        private IMvxCommand _setMedicalAidAsYesCommand;
        /// <summary>
        /// Only the medical aid flag is set. Its setter turns the in-store flag off.
        /// </summary>
        public IMvxCommand SetMedicalAidAsYesCommand => _setMedicalAidAsYesCommand ?? (_setMedicalAidAsYesCommand = new MvxCommand(() => IsPaymentMethodMedicalAid = true));

        private IMvxCommand _setMedicalAidAsNoCommand;
        /// <summary>
        /// Setting false makes the setter turn the in-store flag on.
        /// </summary>
        public IMvxCommand SetMedicalAidAsNoCommand => _setMedicalAidAsNoCommand ?? (_setMedicalAidAsNoCommand = new MvxCommand(() => IsPaymentMethodMedicalAid = false));

        private IMvxCommand _selectPharmacy;
        public IMvxCommand SelectPharmacyCommand
        {
            get
            {
                // A new tuple of two true values is built on every read, but only the one captured
                // when the command is first created is passed to the store locator. The chosen
                // pharmacy arrives later through OnPharmacySelected.
                var useLocatorCoordinates = true;
                var showEditQuery = true;
                var parameter = new Tuple<bool, bool>(useLocatorCoordinates, showEditQuery);
                return _selectPharmacy ?? (_selectPharmacy = new MvxCommand(() => _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(parameter)));
            }
        }

        private IMvxAsyncCommand _submitCommand;
        /// <summary>
        /// Validation, the busy flag and every error screen are handled inside SubmitScriptAsync,
        /// so the command only awaits it.
        /// </summary>
        public IMvxAsyncCommand SubmitCommand => _submitCommand ?? (_submitCommand = new MvxAsyncCommand(async () => await SubmitScriptAsync().ConfigureAwait(false)));

        private IMvxCommand _toggleMedicalAidTooltipCommand;
        public IMvxCommand ToggleMedicalAidTooltipCommand => _toggleMedicalAidTooltipCommand ?? (_toggleMedicalAidTooltipCommand = new MvxCommand(() =>
        {
            // Turning one tooltip on turns the other three off, so using these commands leaves at
            // most one tooltip visible. Turning it off leaves the others untouched. The other
            // three toggle commands follow the same rule.
            IsMedicalAidTooltipVisible = !IsMedicalAidTooltipVisible;

            if (IsMedicalAidTooltipVisible)
            {
                IsAllergiesTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleAllergiesTooltipCommand;
        public IMvxCommand ToggleAllergiesTooltipCommand => _toggleAllergiesTooltipCommand ?? (_toggleAllergiesTooltipCommand = new MvxCommand(() =>
        {
            IsAllergiesTooltipVisible = !IsAllergiesTooltipVisible;

            if (IsAllergiesTooltipVisible)
            {
                IsMedicalAidTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleSpecialInstructionsTooltipCommand;
        public IMvxCommand ToggleSpecialInstructionsTooltipCommand => _toggleSpecialInstructionsTooltipCommand ?? (_toggleSpecialInstructionsTooltipCommand = new MvxCommand(() =>
        {
            IsSpecialInstructionsTooltipVisible = !IsSpecialInstructionsTooltipVisible;

            if (IsSpecialInstructionsTooltipVisible)
            {
                IsAllergiesTooltipVisible = false;
                IsMedicalAidTooltipVisible = false;
                IsGenericSubstitutionsTooltipVisible = false;
            }
        }));

        private IMvxCommand _toggleGenericSubstitutionsTooltipCommand;
        public IMvxCommand ToggleGenericSubstitutionsTooltipCommand => _toggleGenericSubstitutionsTooltipCommand ?? (_toggleGenericSubstitutionsTooltipCommand = new MvxCommand(() =>
        {
            IsGenericSubstitutionsTooltipVisible = !IsGenericSubstitutionsTooltipVisible;

            if (IsGenericSubstitutionsTooltipVisible)
            {
                IsMedicalAidTooltipVisible = false;
                IsAllergiesTooltipVisible = false;
                IsSpecialInstructionsTooltipVisible = false;
            }
        }));

        /// <summary>
        /// Recomputed from the four visible flags on each read.
        /// </summary>
        public bool AreAnyTooltipsVisible => IsMedicalAidTooltipVisible || IsAllergiesTooltipVisible || IsGenericSubstitutionsTooltipVisible || IsSpecialInstructionsTooltipVisible;

        private IMvxCommand _closeTooltipsCommand;
        public IMvxCommand CloseTooltipsCommand => _closeTooltipsCommand ?? (_closeTooltipsCommand = new MvxCommand(() =>
        {
            // Runs the toggle of the first visible tooltip, in this order, which turns it off.
            // Because the toggle commands leave at most one tooltip open, one call normally closes
            // everything.
            if (IsMedicalAidTooltipVisible)
            {
                ToggleMedicalAidTooltipCommand.Execute();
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
        /// Stores only identifiers. The script itself is looked up again from the loaded history in
        /// Start and in SubmitScriptAsync by matching these values.
        /// </summary>
        public void Init(ScriptSummary scriptSummary)
        {
            _scriptNumber = scriptSummary.ScriptNumber;
            _itemId = scriptSummary.ItemId;
            _dependantIndex = scriptSummary.DependantIndex;
        }

        public override async void Start()
        {
            // GetScriptHistoryAsync returns null after any handled failure, and the null check
            // below then leaves the form unfilled.
            _scriptHistory = await GetScriptHistoryAsync();

            if (_scriptHistory != null)
            {
                // A non-negative index picks that entry of Dependants; any negative value picks
                // the main patient.
                var patient = _dependantIndex >= 0 ? _scriptHistory.Dependants[_dependantIndex] : _scriptHistory.Patient;
                // Matches by script number only. If no current script matches, the payment and
                // pharmacy fields stay empty but the personal details are still filled.
                var script = patient.ScriptCurrent.FirstOrDefault(s => s.Prescription.ScriptNo == _scriptNumber);
                if (script != null)
                {
                    // A medical aid whose name uppercases to PRIVATE counts as in-store payment.
                    // For example, a name of "Private" gives false, and the setter then turns
                    // IsPaymentMethodInStore on.
                    IsPaymentMethodMedicalAid = script.MedicalAid != null && script.MedicalAid.Name.ToUpperInvariant() != "PRIVATE";

                    // The medical aid fields are filled only for a real medical aid, so a private
                    // script leaves them at their previous values.
                    if (IsPaymentMethodMedicalAid)
                    {
                        MedicalAidName = script.MedicalAid.Name;
                        _medicalAidCode = script.MedicalAid.Code;
                        MedicalAidMemberNumber = script.MedicalAid.Number;
                        DependantCode = script.MedicalAid.DependantCode;
                    }

                    var pharmacyId = script.Pharmacy.StoreId;
                    // Loads the name and address for the script's pharmacy and validates the
                    // PreferredPharmacy field.
                    await GetPharmacyDetails(pharmacyId);
                }

                // The null-conditional guards only the name, contact number and address. The two
                // lines after the block read PatientDetails directly.
                var personalDetails = patient.Patient?.PatientDetails;
                if (personalDetails != null)
                {
                    Name = $"{personalDetails.FirstName} {personalDetails.LastName}";
                    ContactNumber = personalDetails.ContactNumber;
                    Address = PharmacyHelper.FormatAddressSummary(personalDetails.PhysicalAddress);
                }

                Allergies = patient.Patient.PatientDetails.Allergies;
                WillAcceptGenericSubstitutions = patient.Patient.PatientDetails.AcceptGeneric;
            }
        }

        /// <summary>
        /// Turns a store id string into a PreferredPharmacy summary using the store locator. It
        /// always finishes by validating the pharmacy field, even when the id is not numeric and no
        /// lookup is made.
        /// </summary>
        private async Task GetPharmacyDetails(string pharmacyId)
        {
            // Only numeric ids are looked up. For example, "1234" is fetched, while a non-numeric
            // id skips the call and leaves PreferredPharmacy unchanged.
            if (int.TryParse(pharmacyId, out var storeId))
            {
                try
                {
                    var storeDetailResult = await _storeLocatorManager.GetStoreDetailAsync(storeId).ConfigureAwait(false);
                    if (storeDetailResult != null)
                    {
                        // The Id keeps the original string, while the name and trimmed formatted
                        // address come from the store details. A null result leaves the current
                        // value in place.
                        PreferredPharmacy = new PharmacySummary
                        {
                            Id = pharmacyId,
                            Name = storeDetailResult.DisplayName,
                            Address = storeDetailResult.Address?.FormattedAddress.Trim()
                        };
                    }
                }
                catch (NotConnectedException)
                {
                    // Lost connectivity only shows a warning and does not clear the pharmacy.
                    IsBusy = false;
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    // Any other failure clears the pharmacy and records an error message under the
                    // PreferredPharmacy key before the validation below runs.
                    PreferredPharmacy = null;
                    Errors.Add(nameof(PreferredPharmacy), new TValidationError { Message = "Unable to retrieve pharmacy details"});
                }
            }
            Validate(() => PreferredPharmacy);
        }

        private void OnPharmacySelected(PharmacySelectedMessage message)
        {
            // Replaces the pharmacy with the one picked on the store locator, so SubmitScriptAsync
            // sends this Id as both the preferred pharmacy and the collection store.
            PreferredPharmacy = new PharmacySummary
            {
                Id = message.Id,
                Name = message.Name,
                Address = message.Address
            };

            // Re-running validation for this property alone updates its error state after the
            // selection.
            Validate(() => PreferredPharmacy);
        }

        protected override void ConfigureValidation()
        {
            // Submitting is blocked while no collection pharmacy is set, whether none was loaded
            // in Start or the lookup failed.
            Validator.AddRequiredRule(() => PreferredPharmacy, "Collection pharmacy must be selected");

            Validator.AddRule(() => DependantId, () =>
            {
                var assertion = !IsScriptForMe && string.IsNullOrEmpty(DependantId);
                return RuleResult.Assert(assertion, "A dependant must be selected");
            });
        }

        private async Task SubmitScriptAsync()
        {
            // The whole submit is skipped when any rule fails, so no busy state or network call
            // happens for an invalid form.
            if (Validate())
            {
                // Records a logout need raised inside the try block. The logout and navigation
                // then run after all catch blocks, where a failure cannot be caught again by the
                // general catch.
                var navCode = 0;
                try
                {
                    IsBusy = true;

                    // Finds the patient, script and line again from the cached history with the
                    // same rules Start used. If no line matches, item is null and the read of its
                    // RepeatNumber below throws into the general catch.
                    var patientRoot = _dependantIndex >= 0 ? _scriptHistory.Dependants[_dependantIndex] : _scriptHistory.Patient;
                    var script = patientRoot.ScriptCurrent.FirstOrDefault(s => s.Prescription.ScriptNo == _scriptNumber);
                    var item = script.ScriptLines.FirstOrDefault(s => s.ItemId == _itemId);
                    var personalDetails = patientRoot.Patient.PatientDetails;

                    // Patient details are copied from the history, but generic acceptance,
                    // allergies and preferred pharmacy come from the form. The medical aid is sent
                    // only when medical aid payment is chosen, and each submit gets a fresh GUID
                    // order number.
                    var requestData = new SubmitScriptRequest
                    {
                        IsForSelf = _dependantIndex < 0,
                        Patient = new SubmitScriptRequest.SubmitScriptPatientRoot
                        {
                            PatientDetails = new PatientScriptDetails
                            {
                                AcceptGeneric = WillAcceptGenericSubstitutions,
                                Allergies = Allergies,
                                ClubCardId = personalDetails.ClubCardId,
                                ContactNumber = personalDetails.ContactNumber,
                                DateOfBirth = personalDetails.DateOfBirth,
                                FirstName = personalDetails.FirstName,
                                LastName = personalDetails.LastName,
                                Gender = personalDetails.Gender,
                                IdNumber = personalDetails.IdNumber,
                                IsMyMedicinePatient = personalDetails.IsMyMedicinePatient,
                                PhysicalAddress = personalDetails.PhysicalAddress,
                                PreferredPharmacy = PreferredPharmacy.Id,
                                Relationship = personalDetails.Relationship,
                                Title = personalDetails.Title,
                                LinkedMarconiId = personalDetails.LinkedMarconiId
                            },
                            PatientIdentifier = new PatientId
                            {
                                MarconiId = patientRoot.Patient.PatientIdentifier.MarconiId
                            }
                        },
                        Script = new SubmitScriptRequest.SubmitScriptDetail
                        {
                            AdditionalComments = AdditionalComments,
                            MedicalAid = IsPaymentMethodMedicalAid ? script.MedicalAid : null,
                            Prescription = new SubmitScriptRequest.PrescriptionDetails
                            {
                                Doctor = script.Prescription.Doctor,
                                ScriptNo = script.Prescription.ScriptNo.ToString(CultureInfo.InvariantCulture),
                                ScriptType = script.Prescription.ScriptType,
                            },
                            ScriptLines = new[] { item },
                            Pharmacy = new SubmitScriptRequest.PharmacyIdentifier
                            {
                                StoreId = PreferredPharmacy.Id
                            },
                            OrderNo = Guid.NewGuid().ToString()
                        }
                    };

                    // The array holds the same line object as the cached history. The loop below
                    // must mutate that object because a foreach variable over structs could not be
                    // changed, so the old value is kept here to put back afterwards.
                    var originalRepeatNumber = item.RepeatNumber;

                    // update the request for repeat data
                    foreach (var scriptLine in requestData.Script.ScriptLines)
                    {
                        // The only line in the array is the one found by _itemId, so it is marked
                        // for dispensing with the next repeat number. For example, a line at
                        // repeat 2 is sent as repeat 3.
                        if (scriptLine.ItemId == _itemId)
                        {
                            scriptLine.Dispense = true;
                            scriptLine.RepeatNumber++;
                        }
                        else
                        {
                            scriptLine.Dispense = false;
                        }
                    }

                    SubmitScriptResponse response;
                    try
                    {
                        // Sends the request. The finally block runs whether this returns or
                        // throws.
                        response = await _pharmacyManager.RequestRepeatAsync(requestData);
                    }
                    finally
                    {
                        // Restores the cached history line, so a retry after a failure sends
                        // repeat 3 again instead of 4.
                        item.RepeatNumber = originalRepeatNumber;
                    }
                    IsBusy = false;
                    // Only the exact code "Success" counts. Any other code shows the generic error
                    // and keeps this screen open.
                    if (response.Code == "Success")
                    {
                        // This screen is closed before the confirmation screen opens.
                        await _navigationService.Close(this);
                        // The confirmation screen receives the request id, contact number,
                        // pharmacy name and id, a true flag and the patient's IsMyMedicinePatient
                        // value, in that order.
                        var data = new Tuple<int, string, string, string, bool, bool>(
                            response.RequestForMedicineId,
                            personalDetails.ContactNumber,
                            PreferredPharmacy.Name,
                            PreferredPharmacy.Id,
                            true,
                            personalDetails.IsMyMedicinePatient
                        );
                        await _navigationService.Navigate<ScriptSubmittedViewModel, Tuple<int, string, string, string, bool, bool>>(data);
                    }
                    else
                    {
                        showGenericError();
                    }
                }
                catch (NotLoggedInException)
                {
                    // A session that is no longer logged in is handled by the switch below, after
                    // the exception handling is done.
                    navCode = 1;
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


                switch (navCode)
                {
                    case 1:
                        IsBusy = false;
                        // Logs out first, then opens the start screen with a bundle holding the
                        // "__CLEAR_STACK__" key.
                        await _authenticationManager.Logout().ConfigureAwait(false);
                        await _navigationService.Navigate<StartViewModel>(new MvxBundle(new Dictionary<string, string>
                        {
                            {"__CLEAR_STACK__", string.Empty}
                        }));
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the full script history with the busy indicator on. Every handled failure shows a
        /// message or logs out and then returns null, and the finally block clears the busy flag on
        /// every path.
        /// </summary>
        private async Task<ScriptHistoryResponse> GetScriptHistoryAsync()
        {
            IsBusy = true;

            try
            {
                return await _pharmacyManager.GetScriptHistoryAsync().ConfigureAwait(false);
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                // An expired login is treated the same way as in SubmitScriptAsync: log out, then
                // open the start screen with the "__CLEAR_STACK__" bundle.
                await _authenticationManager.Logout().ConfigureAwait(false);
                await _navigationService.Navigate<StartViewModel>(new MvxBundle(new Dictionary<string, string>
                {
                    {"__CLEAR_STACK__", string.Empty}
                }));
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

            // Reached only after one of the catch blocks has run.
            return null;
        }

        /// <summary>
        /// Opens the pharmacy error screen with a heading, a message and contact lines packed into
        /// a six-string tuple.
        /// </summary>
        private void showGenericError()
        {
            const string heading = "Error";
            const string message = "Please try again later \n";
            const string callUs = "or call us on \n\n";
            const string normalCallSA = "0800 555 0100";
            const string normalCallNonSA = "+27 21 555 0100 (outside SA)";
            const string freeCall = "";

            var parameters = new Tuple<string, string, string, string, string, string>(heading, message, callUs,
                normalCallSA, normalCallNonSA, freeCall);
            // The navigation task is not awaited, so callers go on at once, and a failure in the
            // navigation does not reach them.
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(parameters).ConfigureAwait(false);
        }
    }
}
