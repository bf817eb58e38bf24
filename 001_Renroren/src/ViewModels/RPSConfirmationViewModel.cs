/*
 * Confirms a repeat request for one prescription line and sends it to the pharmacy service.
 * Prepare copies the navigation parameter into private fields, and Initialize then uses the stored
 * pharmacy id to look up a display name. RequestRepeatCommand runs SubmitScriptAsync, which
 * fetches script history and picks the patient or dependant, the script and the line. It builds a
 * SubmitScriptRequest, optionally with medical aid details taken from user settings, and posts it.
 * On success it marks the stored submission, drops the cached history and moves to the submission
 * screen; otherwise it shows the pharmacy error screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class RPSConfirmationViewModel : BaseViewModel<RPSConfirmationData>
    {
        public override string AnalyticsPageTitle => "My Script";

        /// <summary>
        /// Joined with a single space. The medical aid text is set only by UpdateMedicalAidDetails,
        /// so when medical aid is not the payment method it stays null and the result is the
        /// special instructions followed by a trailing space.
        /// </summary>
        public string SendMedicalDetailsWithSpecialInstruction => _specialInstructions + " " + _medicalAidDetailsConvertedToString;

        public bool _enableRepeatButton;
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IStoreLocatorManager _storeLocatorManager;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// These fields are filled once in Prepare from RPSConfirmationData and read later by
        /// Initialize and SubmitScriptAsync.
        /// </summary>
        private long _itemId;
        private long _scriptNumber;
        /// <summary>
        /// A negative value means the script belongs to the account holder. Zero or more is used as
        /// an index into ScriptHistoryResponse.Dependants.
        /// </summary>
        private int _dependentIndexOfPatient;
        private string _pharmId;
        private bool _paymentMethodMedicalAid;
        private bool _isAcceptGenerics;
        private bool _scriptForDependent;
        /// <summary>
        /// Built by UpdateMedicalAidDetails and sent in AdditionalComments through
        /// SendMedicalDetailsWithSpecialInstruction.
        /// </summary>
        private string _medicalAidDetailsConvertedToString;
        private string _specialInstructions;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// RPSEnabledValue is derived from this flag, and the flag is read only when the request
        /// lines are filled in.
        /// </summary>
        public bool IsRepeatPrescriptionServiceYes
        {
            get => _isRepeatPrescriptionServiceYes;
            set => SetProperty(ref _isRepeatPrescriptionServiceYes, value);
        }

        public bool _isRepeatPrescriptionServiceYes;

        /// <summary>
        /// The command is created on first access and cached in _requestRepeatCommand, so every
        /// later read returns the same instance.
        /// </summary>
        public IMvxAsyncCommand RequestRepeatCommand => _requestRepeatCommand ?? (_requestRepeatCommand = new MvxAsyncCommand(async () =>
        {
            await SubmitScriptAsync().ConfigureAwait(false);
        }));

        private IMvxAsyncCommand _requestRepeatCommand;

        private string _collectionPharmacy;

        private string _collectionPharmacyId;

        public string CollectionPharmacy
        {
            get => _collectionPharmacy;
            set => SetProperty(ref _collectionPharmacy, value);
        }

        public string CollectionPharmacyId
        {
            get => _collectionPharmacyId;
            set => SetProperty(ref _collectionPharmacyId, value);
        }

        /// <summary>
        /// This "Y" or "N" value is written into RpsFlag on the requested script line.
        /// </summary>
        public string RPSEnabledValue
        {
            get
            {
                if (!IsRepeatPrescriptionServiceYes)
                {
                    return "N";
                }

                return "Y";
            }
        }

        /// <summary>
        /// The navigation service is passed to the base class and also kept in a local field for
        /// the navigations made here.
        /// </summary>
        public RPSConfirmationViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
            IPharmacyManager pharmacyManager, IStoreLocatorManager storeLocatorManager, IMvxMessenger messenger,
            IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) 
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "My Script";
            _pharmacyManager = pharmacyManager;
            _storeLocatorManager = storeLocatorManager;
            _messenger = messenger;
            _navigationService = navigationService;
        }

        /// <summary>
        /// In the MvvmCross lifecycle this runs before Initialize, so _pharmId is already set when
        /// the pharmacy lookup runs.
        /// </summary>
        public override void Prepare(RPSConfirmationData parameter)
        {
            _paymentMethodMedicalAid = parameter.IsPaymentMethodMedicalAid;
            _isAcceptGenerics = parameter.IsAcceptGenericsFlag;
            _specialInstructions = parameter.SpecialInstructions;
            _scriptForDependent = parameter.IsScriptForDependent;
            _scriptNumber = parameter.SelectedScriptNumber;
            _itemId = parameter.SelectedItemId;
            _dependentIndexOfPatient = parameter.DependentIndex;
            _pharmId = parameter.PharmacyId;
        }

        public override async Task Initialize()
        {
            await GetPharmacyDetailsAsync(_pharmId).ConfigureAwait(false);
        }

        /// <summary>
        /// If the id does not parse as an int, nothing is fetched and CollectionPharmacy stays
        /// null. A general failure writes placeholder text instead, and that text is later copied
        /// into ScriptSubmission.PharmacyName.
        /// </summary>
        private async Task GetPharmacyDetailsAsync(string pharmacyId)
        {
            if (int.TryParse(pharmacyId, out var pharmId))
            {
                try
                {
                    var storeDetails = await _storeLocatorManager.GetStoreDetailAsync(pharmId).ConfigureAwait(false);

                    if (storeDetails != null)
                    {
                        CollectionPharmacy = storeDetails.DisplayName;
                    }
                }
                catch (NotConnectedException)
                {
                    IsBusy = false;
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    CollectionPharmacy = "Unable to retrieve pharmacy details";
                }
            }
        }

        /// <summary>
        /// Returns null on every handled failure, and SubmitScriptAsync treats null as "stop". For
        /// a lost session it logs out and opens StartViewModel with the "__CLEAR_STACK__" bundle
        /// key. The finally block resets IsBusy on every path, including success.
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

                var startBundle = new MvxBundle(new Dictionary<string, string>
                {
                    { "__CLEAR_STACK__", string.Empty }
                });

                await _navigationService.Navigate<StartViewModel>(startBundle);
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
        /// Prefers the medical aid values saved in user settings (dependant or own, chosen by
        /// isForDependent) when the saved name is not blank. Otherwise it returns the passed-in
        /// object itself and formats that object's values. With name X, number 123 and code 01 the
        /// text is " Medical Aid Name: X  Medical Aid Number: 123  Medical Aid DependentCode: 01".
        /// </summary>
        private MedicalAidDetails UpdateMedicalAidDetails(bool isForDependent, MedicalAidDetails medDetailsObj)
        {
            var newMedDetails = new MedicalAidDetails();
            // Reset first so text from an earlier call cannot leak into this request.
            _medicalAidDetailsConvertedToString = null;
            if (isForDependent)
            {
                if (!_userSettings.DependentMedicalAidName.IsNullOrWhiteSpace())
                {
                    _medicalAidDetailsConvertedToString = " Medical Aid Name: " + _userSettings.DependentMedicalAidName + " " + " Medical Aid Number: " + _userSettings.DependentMedicalAidNumber + " " + string.Format(CultureInfo.InvariantCulture, " {0} {1}", "Medical Aid DependentCode:", _userSettings.DependentMedicalAidDependentCode);
                    newMedDetails.Name = _userSettings.DependentMedicalAidName;
                    newMedDetails.Number = _userSettings.DependentMedicalAidNumber;
                    newMedDetails.DependantCode = _userSettings.DependentMedicalAidDependentCode;
                }
                else
                {
                    // If medDetailsObj is null, reading its Name on the next line throws, and
                    // SubmitScriptAsync's general catch turns that into the error screen.
                    newMedDetails = medDetailsObj;
                    _medicalAidDetailsConvertedToString = " Medical Aid Name: " + newMedDetails.Name + " " + " Medical Aid Number: " + newMedDetails.Number + " " + string.Format(CultureInfo.InvariantCulture, " {0} {1}", "Medical Aid DependentCode:", newMedDetails.DependantCode);
                }
            }
            else
            {
                if (!_userSettings.MedicalAidName.IsNullOrWhiteSpace())
                {
                    _medicalAidDetailsConvertedToString = " Medical Aid Name: " + _userSettings.MedicalAidName + " " + " Medical Aid Number: " + _userSettings.MedicalAidNumber + " " + string.Format(CultureInfo.InvariantCulture, " {0} {1}", "Medical Aid DependentCode:", _userSettings.MedicalAidDependentCode);
                    newMedDetails.Name = _userSettings.MedicalAidName;
                    newMedDetails.Number = _userSettings.MedicalAidNumber;
                    newMedDetails.DependantCode = _userSettings.MedicalAidDependentCode;
                }
                else
                {
                    newMedDetails = medDetailsObj;
                    _medicalAidDetailsConvertedToString = " Medical Aid Name: " + newMedDetails.Name + " " + " Medical Aid Number: " + newMedDetails.Number + " " + string.Format(CultureInfo.InvariantCulture, " {0} {1}", "Medical Aid DependentCode:", newMedDetails.DependantCode);
                }
            }
            return newMedDetails;
        }

        /// <summary>
        /// Blanks both the dependant and the own medical aid settings. The next submission then
        /// falls back to the medical aid stored on the patient record unless the settings are
        /// filled again.
        /// </summary>
        public void clearMedicalAidCachedData()
        {
            _userSettings.DependentMedicalAidName = null;
            _userSettings.DependentMedicalAidNumber = null;
            _userSettings.DependentMedicalAidDependentCode = null;

            _userSettings.MedicalAidName = null;
            _userSettings.MedicalAidNumber = null;
            _userSettings.MedicalAidDependentCode = null;
        }
        /// <summary>
        /// Flow: fetch history, locate the patient, script and line, build the request, add medical
        /// aid if needed, mark the line for dispensing, post, then record or report the outcome.
        /// </summary>
        private async Task SubmitScriptAsync()
        {
            IsBusy = true;
            try
            {
                var scriptResponse = await GetScriptHistoryAsync().ConfigureAwait(false);
                // A null response means GetScriptHistoryAsync has already shown a warning or
                // navigated away.
                if (scriptResponse == null)
                {
                    IsBusy = false;
                    return;
                }
                // A non-negative index must be within Dependants, or an exception is thrown and
                // the general catch shows the error screen.
                var patientModel = _dependentIndexOfPatient >= 0 ? scriptResponse.Dependants[_dependentIndexOfPatient] : scriptResponse.Patient;

                // If no current script matches _scriptNumber, scriptDetail is null and the next
                // access throws. That exception also ends in the generic error screen.
                var scriptDetail = patientModel.ScriptCurrent.FirstOrDefault(s => s.Prescription.ScriptNo == _scriptNumber);
                var patientDetailsObject = patientModel.Patient.PatientDetails;
                var scriptline = scriptDetail.ScriptLines.FirstOrDefault(s => s.ItemId == _itemId);

                var isForSelf = _dependentIndexOfPatient < 0;

                // Only the single selected line is sent. OrderNo is a fresh GUID on every call, so
                // a retried submission carries a different order number.
                var scriptRequestObject = new SubmitScriptRequest()
                {
                    IsForSelf = _dependentIndexOfPatient < 0,
                    Patient = new SubmitScriptRequest.SubmitScriptPatientRoot()
                    {
                        PatientDetails = new PatientScriptDetails()
                        {
                            AcceptGeneric = _isAcceptGenerics,
                            Allergies = "",
                            ClubCardId = patientDetailsObject.ClubCardId,
                            ContactNumber = patientDetailsObject.ContactNumber,
                            DateOfBirth = patientDetailsObject.DateOfBirth,
                            FirstName = patientDetailsObject.FirstName,
                            LastName = patientDetailsObject.LastName,
                            Gender = patientDetailsObject.Gender,
                            IdNumber = patientDetailsObject.IdNumber,
                            IsMyMedicinePatient = patientDetailsObject.IsMyMedicinePatient,
                            PhysicalAddress = patientDetailsObject.PhysicalAddress,
                            PreferredPharmacy = _pharmId,
                            Relationship = patientDetailsObject.Relationship,
                            Title = patientDetailsObject.Title,
                            LinkedMarconiId = patientDetailsObject.LinkedMarconiId
                        },
                        PatientIdentifier = new PatientId()
                        {
                            MarconiId = patientModel.Patient.PatientIdentifier.MarconiId
                        }
                    },
                    Script = new SubmitScriptRequest.SubmitScriptDetail()
                    {
                        Prescription = new SubmitScriptRequest.PrescriptionDetails()
                        {
                            Doctor = scriptDetail.Prescription.Doctor,
                            ScriptNo = scriptDetail.Prescription.ScriptNo.ToString(CultureInfo.InvariantCulture),
                            ScriptType = scriptDetail.Prescription.ScriptType,
                        },
                        ScriptLines = new ScriptLine[]
                        {
                            scriptline
                        },
                        Pharmacy = new SubmitScriptRequest.PharmacyIdentifier()
                        {
                            StoreId = _pharmId
                        },
                        OrderNo = Guid.NewGuid().ToString()
                    }
                };
                // Medical aid details are attached only when that payment method was chosen.
                // isForSelf is negated so dependants read the dependant settings.
                if (_paymentMethodMedicalAid)
                {
                    var newMedDetailsObj = UpdateMedicalAidDetails(!isForSelf, patientDetailsObject.MedicalAid);
                    scriptRequestObject.Script.MedicalAid = new MedicalAidDetails();
                    scriptRequestObject.Script.MedicalAid = newMedDetailsObj;
                }

                // Always set, even without medical aid, so any special instructions still reach
                // the pharmacy.
                scriptRequestObject.Script.AdditionalComments = SendMedicalDetailsWithSpecialInstruction;

                // The line object comes from the fetched history and is changed in place. For
                // example, a line at RepeatNumber 2 is sent as 3 with Dispense true and RpsFlag
                // from RPSEnabledValue.
                foreach (var line in scriptRequestObject.Script.ScriptLines)
                {
                    if (line.ItemId == _itemId)
                    {
                        line.Dispense = true;
                        line.RepeatNumber = line.RepeatNumber + 1;
                        line.RpsFlag = RPSEnabledValue;
                    }
                    else
                    {
                        line.Dispense = false;
                    }
                }
                // The pharmacy manager receives the fully built request, and the reply drives the
                // three branches below.
                var scriptsubmitResponse = await _pharmacyManager.RequestRepeatAsync(scriptRequestObject).ConfigureAwait(false);

                IsBusy = false;

                // This is an exact string comparison, so any other code, including a case variant,
                // goes to the error branches.
                if (scriptsubmitResponse.Code == "Success")
                {
                    // Read-modify-write: the first stored entry with the same ItemId is replaced
                    // at the same index with IsSubmitted set, then the list is assigned back to
                    // settings.
                    var existingScripts = _userSettings.SubmitScriptsData;

                    if (existingScripts.Any(s => s.ItemId == _itemId))
                    {
                        var index = existingScripts.FindIndex(s => s.ItemId == _itemId);
                        var scriptItem = existingScripts.ElementAt(index);
                        existingScripts.RemoveAt(index);

                        scriptItem.IsSubmitted = true;

                        existingScripts.Insert(index, scriptItem);
                    }

                    _userSettings.SubmitScriptsData = existingScripts;

                    // Removing the cached history makes the next GetScriptHistoryAsync load fresh
                    // data that reflects this repeat. The removal is awaited before navigation.
                    await BlobCache.LocalMachine.InvalidateObject<ScriptHistoryResponse>(CacheKey.ScriptHistory.ToString()).GetAwaiter();

                    // Carries the server reference number and the pharmacy name resolved in
                    // Initialize to NewScriptSubmissionViewModel.
                    var scriptItemObj = new ScriptSubmission()
                    {
                        ReferenceNumber = scriptsubmitResponse.RequestForMedicineId,
                        ContactNumber = patientDetailsObject.ContactNumber,
                        PharmacyName = CollectionPharmacy,
                        StoreId = _pharmId,
                        IsRepeat = true,
                        IsMyMedicinePatient = patientDetailsObject.IsMyMedicinePatient,
                        ShowRepeatPrescriptionView = false,
                        IsActive = true,
                        ScriptNumber = _scriptNumber,
                        ItemId = _itemId
                    };

                    await _navigationService.Navigate<NewScriptSubmissionViewModel, ScriptSubmission>(scriptItemObj);
                }

                else if (scriptsubmitResponse.Errors != null)
                {
                    // Server-reported errors and an unrecognised reply both lead to the same
                    // generic error screen.
                    var errors = scriptsubmitResponse.Errors.First();
          
                    showGenericError();
                }

                else
                {
                    showGenericError();
                }

                // Runs after success or a server-reported failure, but not after an exception, in
                // which case the saved medical aid settings stay in place.
                clearMedicalAidCachedData();
                
                patientDetailsObject = null;
                scriptsubmitResponse = null;
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);

                var startBundle = new MvxBundle(new Dictionary<string, string>
                {
                    { "__CLEAR_STACK__", string.Empty }
                });

                await _navigationService.Navigate<StartViewModel>(startBundle);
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
        /// Opens PharmacyErrorViewModel with a six-string tuple: title, two message parts, two
        /// phone numbers and an empty dial message. Navigate is not awaited, so the caller carries
        /// on at once.
        /// </summary>
        void showGenericError()
        {
            const string title = "Pharmacy Error";
            const string message1 = "Please try again later \n";
            const string message2 = "or call us on \n\n";
            const string dialNumber = "0800 000 000";
            const string dialNumberOutsideSA = "+27 00 000 0000 (outside SA)";
            string dialMessage = string.Empty;

            var data = new Tuple<string,string,string,string,string,string>(title, message1, message2, dialNumber, dialNumberOutsideSA, dialMessage);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string,string,string,string,string,string>>(data);
        }

    }
}
