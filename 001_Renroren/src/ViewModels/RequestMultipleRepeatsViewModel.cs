/*
 * Drives the screen where a user requests repeats for several prescriptions at once. The
 * navigation parameter lists the chosen script summaries, and Start loads the script history to
 * fill the form: payment method, preferred pharmacy, allergies and generic preference. The user
 * can change the pharmacy through the store locator, and the choice comes back by messenger. On
 * submit, one repeat request is built per summary and all are sent together. Successes and
 * failures are gathered, the cached history is invalidated, and the user is taken to the submitted
 * screen. Submit relies on Start having stored the history and a preferred pharmacy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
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
using Newtonsoft.Json;

namespace Renroren.ViewModels
{
    /// <summary>
    /// The navigation parameter is the list of script summaries the user picked for repeat
    /// ordering.
    /// </summary>
    public class RequestMultipleRepeatsViewModel : BaseViewModel<List<ScriptSummary>>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IStoreLocatorManager _storeLocatorManager;
        /// <summary>
        /// The messenger only keeps the subscription alive while this token is referenced, so it is
        /// held for the view model's lifetime.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        /// <summary>
        /// Set by Start and read again by SubmitScriptsAsync to rebuild each patient's details;
        /// stays null when the history fetch failed.
        /// </summary>
        private ScriptHistoryResponse _scriptHistory;
        private readonly IMvxNavigationService _navigationService;
        private ObservableCollection<ScriptSummary> _scriptSummaries;
        private PharmacySummary _preferredPharmacy;
        private string _additionalComments;
        private string _allergies;
        private bool _isPaymentMethodMedicalAid;
        private bool _isSpecialInstructionsTooltipVisible;
        private bool _isSpecialInstructionsTooltipHidden;
        private bool _willAcceptGenericSubstitutions;
        private IMvxCommand _selectPharmacy;
        private IMvxAsyncCommand _submitCommand;
        private IMvxCommand _toggleSpecialInstructionsTooltipCommand;
        private IMvxCommand _closeTooltipsCommand;
        private IMvxCommand _setMedicalAidAsYesCommand;
        private IMvxCommand _setMedicalAidAsNoCommand;

        public override string AnalyticsPageTitle => "Request Multiple Repeats";

        public RequestMultipleRepeatsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IPharmacyManager pharmacyManager, IStoreLocatorManager storeLocatorManager, IMvxMessenger messenger, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Request Ordered";
            _pharmacyManager = pharmacyManager;
            _storeLocatorManager = storeLocatorManager;
            // A pharmacy picked in the store locator, opened by SelectPharmacyCommand, returns
            // here as a message rather than as a navigation result.
            _token = messenger.Subscribe<PharmacySelectedMessage>(OnPharmacySelected);
            _navigationService = navigationService;
        }

        public override void Prepare(List<ScriptSummary> parameter)
        {
            // MvvmCross calls Prepare before Start, so the collection is filled by the time Start
            // walks it.
            ScriptSummaries = new ObservableCollection<ScriptSummary>(parameter);
        }

        /// <summary>
        /// For each summary, a DependantIndex of zero or more selects that dependant's history
        /// (index 1 gives Dependants[1]), while a negative index selects the main patient. The
        /// matching current script then sets the payment method and pharmacy.
        /// </summary>
        public override async void Start()
        {
            _scriptHistory = await GetScriptHistoryAsync();
            if (_scriptHistory != null)
            {
                foreach (var scriptSummary in ScriptSummaries)
                {
                    var index = scriptSummary.DependantIndex;
                    // FirstOrDefault yields null when no current script carries that number, and
                    // such summaries are skipped.
                    var script = (index >= 0 ? _scriptHistory.Dependants[index] : _scriptHistory.Patient).ScriptCurrent.FirstOrDefault(s => s.Prescription.ScriptNo == scriptSummary.ScriptNumber);

                    if (script != null)
                    {
                        var scriptLine = script.ScriptLines.FirstOrDefault(s => s.ItemId == scriptSummary.ItemId);
                        // Uppercasing makes the check case-insensitive, so a medical aid named
                        // "Private" counts as not paying by medical aid. Each matched script
                        // overwrites the flag, so the last one wins.
                        IsPaymentMethodMedicalAid = script.MedicalAid != null && script.MedicalAid.Name.ToUpperInvariant() != "PRIVATE";

                        var pharmacyId = script.Pharmacy.StoreId;
                        // Awaited one at a time, so the pharmacy of the last script whose lookup
                        // succeeds becomes PreferredPharmacy. A later failing lookup can clear an
                        // earlier one, because the general catch sets it to null.
                        await GetPharmacyDetails(pharmacyId);
                    }
                }

                // Allergies and the generic preference always come from the main patient, even
                // when every summary belongs to a dependant.
                Allergies = _scriptHistory.Patient.Patient.PatientDetails.Allergies;
                WillAcceptGenericSubstitutions = _scriptHistory.Patient.Patient.PatientDetails.AcceptGeneric;
            }
        }

        public ObservableCollection<ScriptSummary> ScriptSummaries
        {
            get => _scriptSummaries;
            set => SetProperty(ref _scriptSummaries, value);
        }

        public PharmacySummary PreferredPharmacy
        {
            get => _preferredPharmacy;
            set => SetProperty(ref _preferredPharmacy, value);
        }

        public string AdditionalComments
        {
            get => _additionalComments;
            set => SetProperty(ref _additionalComments, value);
        }

        public bool AdditionalCommentsIsRequired => false;

        public string Allergies
        {
            get => _allergies;
            set => SetProperty(ref _allergies, value);
        }

        public bool AllergiesIsRequired => false;

        public bool IsPaymentMethodMedicalAid
        {
            get => _isPaymentMethodMedicalAid;
            set => SetProperty(ref _isPaymentMethodMedicalAid, value);
        }

        public string SpecialInstructionsTooltip => "Special instructions may include changes or requests to the pharmacist. Example: Please provide a non-drowsy alternative.";

        public bool IsSpecialInstructionsTooltipVisible
        {
            get => _isSpecialInstructionsTooltipVisible;
            set
            {
                // Visible and Hidden are kept as inverses. Each setter writes the other only when
                // it is not already the inverse, which ends the mutual recursion: setting Visible
                // to true sets Hidden to false, and Hidden's setter then finds Visible already
                // true and stops.
                SetProperty(ref _isSpecialInstructionsTooltipVisible, value);
                if (IsSpecialInstructionsTooltipHidden != !value)
                    IsSpecialInstructionsTooltipHidden = !value;
            }
        }

        public bool IsSpecialInstructionsTooltipHidden
        {
            get => _isSpecialInstructionsTooltipHidden;
            set
            {
                SetProperty(ref _isSpecialInstructionsTooltipHidden, value);
                if (IsSpecialInstructionsTooltipVisible != !value)
                    IsSpecialInstructionsTooltipVisible = !value;
            }
        }

        public bool WillAcceptGenericSubstitutions
        {
            get => _willAcceptGenericSubstitutions;
            set => SetProperty(ref _willAcceptGenericSubstitutions, value);
        }

        /// <summary>
        /// The store locator is opened with both tuple flags true. The selected store arrives later
        /// through OnPharmacySelected.
        /// </summary>
        public IMvxCommand SelectPharmacyCommand =>
            _selectPharmacy ?? (_selectPharmacy = new MvxCommand(() => _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(new Tuple<bool, bool>(true, true))));

        /// <summary>
        /// The command stays busy until the whole submission, including navigation, has finished.
        /// </summary>
        public IMvxAsyncCommand SubmitCommand => _submitCommand ?? (_submitCommand = new MvxAsyncCommand(async () => await SubmitScriptsAsync().ConfigureAwait(false)));

        public IMvxCommand ToggleSpecialInstructionsTooltipCommand =>
            _toggleSpecialInstructionsTooltipCommand ?? (_toggleSpecialInstructionsTooltipCommand = new MvxCommand(() => IsSpecialInstructionsTooltipVisible = !IsSpecialInstructionsTooltipVisible));

        /// <summary>
        /// The special instructions tooltip is the only tooltip, so this simply mirrors its flag.
        /// </summary>
        public bool AreAnyTooltipsVisible => IsSpecialInstructionsTooltipVisible;

        public IMvxCommand CloseTooltipsCommand =>
            _closeTooltipsCommand ?? (_closeTooltipsCommand = new MvxCommand(() =>
            {
                // Toggling only when visible means this command can hide the tooltip but never
                // show it.
                if (IsSpecialInstructionsTooltipVisible)
                    ToggleSpecialInstructionsTooltipCommand.Execute();
            }));

        public IMvxCommand SetMedicalAidAsYesCommand => _setMedicalAidAsYesCommand ?? (_setMedicalAidAsYesCommand = new MvxCommand(() => IsPaymentMethodMedicalAid = true));

        public IMvxCommand SetMedicalAidAsNoCommand => _setMedicalAidAsNoCommand ?? (_setMedicalAidAsNoCommand = new MvxCommand(() => IsPaymentMethodMedicalAid = false));
        private async Task GetPharmacyDetails(string pharmacyId)
        {
            // A store id that does not parse as an integer skips the lookup and leaves
            // PreferredPharmacy as it was.
            if (int.TryParse(pharmacyId, out var storeId))
            {
                try
                {
                    var store = await _storeLocatorManager.GetStoreDetailAsync(storeId).ConfigureAwait(false);

                    if (store != null)
                    {
                        // The formatted address is trimmed, and it is null when the store has no
                        // address.
                        PreferredPharmacy = new PharmacySummary { Id = pharmacyId, Name = store.DisplayName, Address = store.Address?.FormattedAddress.Trim() };
                    }
                }
                catch (NotConnectedException)
                {
                    // With no connection, the previous pharmacy is kept and a warning is shown;
                    // any other failure clears the pharmacy instead.
                    IsBusy = false;
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    PreferredPharmacy = null;
                }
            }
        }

        /// <summary>
        /// Replaces any pharmacy found from the history, so the user's explicit choice is what gets
        /// submitted.
        /// </summary>
        private void OnPharmacySelected(PharmacySelectedMessage message)
        {
            PreferredPharmacy = new PharmacySummary { Id = message.Id, Name = message.Name, Address = message.Address };
        }

        /// <summary>
        /// Builds one request per summary, sends them all concurrently, and routes the outcome to
        /// the submitted screen or an error screen. A not-logged-in failure logs out and returns to
        /// the start screen.
        /// </summary>
        private async Task SubmitScriptsAsync()
        {
            try
            {
                IsBusy = true;
                var submitScriptList = new List<int>();
                var requests = new List<SubmitScriptRequest>();
                var failedScriptsList = new List<string>();
                // Contact number and MyMedicine status are overwritten on each pass, so the
                // summary screen receives the last summary's patient values.
                var contactNumber = string.Empty;
                var shouldInvalidateScriptHistory = true;
                var consolidatedFailedScriptSubmit = new SubmitScriptResponse.Error();
                var isMyMedicinePatient = false;

                foreach (var scriptSummary in ScriptSummaries)
                {
                    var index = scriptSummary.DependantIndex;
                    var patients = index >= 0 ? _scriptHistory.Dependants[index] : _scriptHistory.Patient;
                    contactNumber = patients.Patient.PatientDetails.ContactNumber;
                    isMyMedicinePatient = patients.Patient.PatientDetails.IsMyMedicinePatient;

                    var script = patients.ScriptCurrent.FirstOrDefault(s => s.Prescription.ScriptNo == scriptSummary.ScriptNumber);
                    var patientDetails = patients.Patient.PatientDetails;

                    // Only the single line matching the summary's item is sent, and it is
                    // deep-copied below.
                    var scriptLine = script.ScriptLines.FirstOrDefault(s => s.ItemId == scriptSummary.ItemId);

                    // Patient details are copied from the history, but the generic preference and
                    // allergies come from the form. The selected pharmacy id is used both as the
                    // patient's preferred pharmacy and as the dispensing store. Each request gets
                    // a fresh GUID order number.
                    var submitScriptRequest = new SubmitScriptRequest
                    {
                        IsForSelf = index < 0,
                        Patient = new SubmitScriptRequest.SubmitScriptPatientRoot
                        {
                            PatientDetails = new PatientScriptDetails
                            {
                                AcceptGeneric = WillAcceptGenericSubstitutions,
                                Allergies = Allergies,
                                ClubCardId = patientDetails.ClubCardId,
                                ContactNumber = patientDetails.ContactNumber,
                                DateOfBirth = patientDetails.DateOfBirth,
                                FirstName = patientDetails.FirstName,
                                LastName = patientDetails.LastName,
                                Gender = patientDetails.Gender,
                                IdNumber = patientDetails.IdNumber,
                                IsMyMedicinePatient = patientDetails.IsMyMedicinePatient,
                                PhysicalAddress = patientDetails.PhysicalAddress,
                                PreferredPharmacy = PreferredPharmacy.Id,
                                Relationship = patientDetails.Relationship,
                                Title = patientDetails.Title,
                                LinkedMarconiId = patientDetails.LinkedMarconiId

                            },
                            PatientIdentifier = new PatientId { MarconiId = patients.Patient.PatientIdentifier.MarconiId }
                        },
                        Script = new SubmitScriptRequest.SubmitScriptDetail
                        {
                            AdditionalComments = AdditionalComments,
                            MedicalAid = IsPaymentMethodMedicalAid ? script.MedicalAid : null,
                            Prescription = new SubmitScriptRequest.PrescriptionDetails
                            {
                                Doctor = script.Prescription.Doctor,
                                ScriptNo = script.Prescription.ScriptNo.ToString(CultureInfo.InvariantCulture),
                                ScriptType = script.Prescription.ScriptType
                            },
                            ScriptLines = new[] { CopyOf(scriptLine) },
                            Pharmacy = new SubmitScriptRequest.PharmacyIdentifier { StoreId = PreferredPharmacy.Id },
                            OrderNo = Guid.NewGuid().ToString()
                        }
                    };

                    // The line array holds only the copied matching line, so that line is marked
                    // for dispensing and its repeat number is raised (2 becomes 3). Editing the
                    // copy leaves the cached history line unchanged.
                    foreach (var currentScript in submitScriptRequest.Script.ScriptLines)
                    {
                        if (currentScript.ItemId == scriptSummary.ItemId)
                        {
                            currentScript.Dispense = true;
                            currentScript.RepeatNumber++;
                        }
                        else
                        {
                            currentScript.Dispense = false;
                        }
                    }

                    requests.Add(submitScriptRequest);
                }

                // Every request is started before any is awaited, so they run concurrently.
                var tasksList = new List<Task<SubmitScriptResponse>>();
                foreach (var request in requests)
                {
                    var scriptTask = _pharmacyManager.RequestRepeatAsync(request);
                    tasksList.Add(scriptTask);
                }

                try
                {
                    // WhenAll throws if any request faulted. The filter swallows that only when at
                    // least one request completed, so a total failure still reaches the outer
                    // catches, for example the not-logged-in path.
                    await Task.WhenAll(tasksList);
                }
                catch (Exception) when (tasksList.Any(t => t.Status == TaskStatus.RanToCompletion))
                {
                }

                // Only completed tasks are read. A request that threw appears in neither the
                // success list nor the failed list.
                var results = tasksList.Where(t => t.Status == TaskStatus.RanToCompletion).Select(t => t.Result);
                foreach (var result in results)
                {
                    if (result.Code == SubmitScriptResponse.ErrorCode.Success)
                    {
                        // A successful response contributes its request id; a failed response
                        // contributes its medicine name, for display.
                        submitScriptList.Add(result.RequestForMedicineId); //newly submitted rfpm numbers
                    }
                    else
                    {
                        failedScriptsList.Add(result.MedicineName);
                    }
                }

                IsBusy = false;

                if (shouldInvalidateScriptHistory)
                {
                    //reset script history cache
                    await BlobCache.LocalMachine.InvalidateObject<ScriptHistoryResponse>(CacheKey.ScriptHistory.ToString());
                    // The form is closed before navigating so that going back does not return to
                    // an already submitted form.
                    await _navigationService.Close(this);
                    // The navigation model carries strings, so both lists travel as JSON; ids 101
                    // and 102 become "[101,102]".
                    var errorReferenceNumbers = JsonConvert.SerializeObject(failedScriptsList);
                    var referenceNumbers = JsonConvert.SerializeObject(submitScriptList);
                    var scriptsSubmitted = new ScriptsSubmittedNavigationModel { ErrorReferenceNumbersList = errorReferenceNumbers, ReferenceNumbersList = referenceNumbers, IsMyMedicinePatient = isMyMedicinePatient, ContactNumber = contactNumber, PharmacyName = PreferredPharmacy.Name, StoreId = PreferredPharmacy.Id };

                    await _navigationService.Navigate<ScriptsSubmittedViewModel, ScriptsSubmittedNavigationModel>(scriptsSubmitted);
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
                // The ClearStack entry asks navigation to clear the back stack when showing the
                // start screen after logout.
                var bundle = new MvxBundle(new Dictionary<string, string> { { Constants.MvxBundle.ClearStack, string.Empty } });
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
        /// Returns the history, or null after any handled failure. The finally block clears the
        /// busy flag on every path, including after the logout navigation.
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
                await _authenticationManager.Logout().ConfigureAwait(false);
                var bundle = new MvxBundle(new Dictionary<string, string> { { Constants.MvxBundle.ClearStack, string.Empty } });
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

            return null;
        }

        /// <summary>
        /// Deep copy by a JSON round trip, so the request can be edited without touching the
        /// source. Only members the serializer handles are carried over.
        /// </summary>
        private static T CopyOf<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        private void showGenericError()
        {
            const string heading = "Pharmacy Error";
            const string descriptionPart1 = "Please try again later \n";
            const string descriptionPart2 = "or call us on \n\n";
            const string contactNumber = "0800 000 000";
            const string altContactNumber = "+27 00 000 0000 (outside SA)";
            const string noContactNumber = "";

            // The error screen takes six strings: heading, two description parts, two phone lines
            // and an empty last entry.
            var parameters = new Tuple<string, string, string, string, string, string>(heading, descriptionPart1, descriptionPart2, contactNumber, altContactNumber, noContactNumber);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(parameters);
        }
    }
}
