/*
 * Drives the confirmation screen shown after a script is submitted or a repeat is ordered, and
 * lets the user ask for a line on that script to be added to a repeat request. Prepare copies a
 * ScriptSubmission into bound properties and into private fields, so it must run before the
 * commands can work. YesCommand uses those fields to fetch script history again, find the chosen
 * patient, script and script line, mark that line with RpsFlag "Y" and submit it through the
 * pharmacy manager. If the request is accepted, the back stack returns to manage scripts. A
 * NotLoggedInException logs the user out and goes to the start screen, and other failures show a
 * warning or the pharmacy error screen.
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
using Renroren.Models.Pharmacy;
using Renroren.PresentationHints;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Screen state comes from the ScriptSubmission passed to Prepare. The private fields below
    /// hold the values that UpdateRPSAsync needs later to find the same script again in a fresh
    /// history response.
    /// </summary>
    public class NewScriptSubmissionViewModel : BaseViewModel<ScriptSubmission>
    {
        /// <summary>
        /// Kept as a string, as it arrives on the submission, and converted to an int only when the
        /// store detail command is built.
        /// </summary>
        string _collectionPharmacyId;
        long _scriptNumber;
        long _itemId;
        readonly IPharmacyManager _pharmacyManager;
        /// <summary>
        /// A negative value selects the primary patient, and zero or more indexes into the
        /// response's Dependants. For example, -1 gives response.Patient with IsPrimary true, and 0
        /// gives Dependants[0] with IsPrimary false.
        /// </summary>
        int _dependantIndex;
        /// <summary>
        /// True searches the patient's ScriptCurrent list and false searches ScriptHistory for the
        /// script number.
        /// </summary>
        bool _isActive;
        readonly IMvxNavigationService _navigationService;

        public NewScriptSubmissionViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IPharmacyManager pharmacyManager, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _pharmacyManager = pharmacyManager;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle { get => "My Script"; }

        string _referenceNumber;
        public string ReferenceNumber
        {
            get => _referenceNumber;
            set => SetProperty(ref _referenceNumber, value);
        }

        string _collectionPharmacyName;
        public string CollectionPharmacyName
        {
            get => _collectionPharmacyName;
            set => SetProperty(ref _collectionPharmacyName, value);
        }

        string _contactNumber;
        public string ContactNumber
        {
            get => _contactNumber;
            set => SetProperty(ref _contactNumber, value);
        }

        List<ReferenceNumberModel> _referenceNumbers;
        public List<ReferenceNumberModel> ReferenceNumbers
        {
            get => _referenceNumbers;
            set => SetProperty(ref _referenceNumbers, value);
        }

        bool _isMyMedicinePatient;
        public bool IsMyMedicinePatient
        {
            get => _isMyMedicinePatient;
            set => SetProperty(ref _isMyMedicinePatient, value);
        }

        bool _isRepeat;
        public bool IsRepeat
        {
            get => _isRepeat;
            set => SetProperty(ref _isRepeat, value);
        }

        bool _showRepeatPrescriptionView;
        public bool ShowRepeatPrescriptionView
        {
            get => _showRepeatPrescriptionView;
            set => SetProperty(ref _showRepeatPrescriptionView, value);
        }

        IMvxCommand _noCommand;
        /// <summary>
        /// Each command is created on first access through ??, and later reads return the same
        /// instance.
        /// </summary>
        public IMvxCommand NoCommand => _noCommand ??
                                            (_noCommand = new MvxCommand(() => _navigationService.Close(this)));

        IMvxCommand _yesCommand;
        public IMvxCommand YesCommand => _yesCommand ??
                                            (_yesCommand = new MvxAsyncCommand(UpdateRPSAsync));

        IMvxCommand _finishCommand;
        public IMvxCommand FinishCommand => _finishCommand ??
                                            (_finishCommand = new MvxCommand(() => _navigationService.Navigate<GlobalNavigationViewModel>()));

        /// <summary>
        /// The tuple is rebuilt on every get, but the command is created only once, so it keeps the
        /// store id read on first access. Convert.ToInt32 returns 0 for a null string and throws
        /// for text that is not a number. The false flag asks the store detail screen not to scroll
        /// to opening times.
        /// </summary>
        IMvxCommand _showStoreDetailCommand;
        public IMvxCommand ShowStoreDetailCommand
        {
            get
            {
                int storeId = Convert.ToInt32(_collectionPharmacyId);
                bool scrollToOpeningTimes = false;
                var parameter = new Tuple<int, bool>(storeId, scrollToOpeningTimes);
                return _showStoreDetailCommand = _showStoreDetailCommand ?? new MvxCommand(() => _navigationService.Navigate<StoreDetailViewModel, Tuple<int, bool>>(parameter));
            }
        }

        /// <summary>
        /// Sets the heading from IsRepeat and prefixes the reference, so "1234" is shown as
        /// "RFM-1234". The remaining fields are stored so that UpdateRPSAsync can find the same
        /// script line later.
        /// </summary>
        public override void Prepare(ScriptSubmission parameter)
        {
            ReferenceNumber = "RFM-" + parameter.ReferenceNumber;
            ContactNumber = parameter.ContactNumber;
            CollectionPharmacyName = parameter.PharmacyName;
            _collectionPharmacyId = parameter.StoreId;
            Heading = parameter.IsRepeat ? "Repeat Ordered" : "Script submitted";
            IsRepeat = parameter.IsRepeat;
            IsMyMedicinePatient = parameter.IsMyMedicinePatient;
            ShowRepeatPrescriptionView = parameter.ShowRepeatPrescriptionView;
            _dependantIndex = parameter.DependantIndex;
            _isActive = parameter.IsActive;
            _scriptNumber = parameter.ScriptNumber;
            _itemId = parameter.ItemId;

        }

        /// <summary>
        /// If the history is null, the script is not found, or the result code is anything other
        /// than "200" or "0", control reaches the line that clears IsBusy and no message is shown.
        /// Only success leaves through the early return, after the presentation hint.
        /// </summary>
        async Task UpdateRPSAsync()
        {
            IsBusy = true;

            try
            {
                var response = await GetScriptHistoryAsync();
                if (response != null)
                {
                    //get patient (primary or dependant) with the selected script
                    var patientRoot = _dependantIndex >= 0 ? response.Dependants[_dependantIndex] : response.Patient;

                    //get script details
                    var scriptDetail = (_isActive ? patientRoot.ScriptCurrent : patientRoot.ScriptHistory).FirstOrDefault(s => s.Prescription.ScriptNo == _scriptNumber);

                    if (scriptDetail != null)
                    {
                        //get specified med on that script
                        var scriptLine = scriptDetail.ScriptLines.FirstOrDefault(s => s.ItemId == _itemId);
                        // The line is taken from the fetched history and flagged before it is sent
                        // as the request's only script line.
                        scriptLine.RpsFlag = "Y";

                        //get patient details
                        var rpsRequest = new RPSRequest()
                        {
                            IsPrimary = _dependantIndex < 0,
                            PatientDetails = new PatientDetailsDTO()
                            {
                                Title = patientRoot.Patient.PatientDetails.Title,
                                FirstName = patientRoot.Patient.PatientDetails.FirstName,
                                LastName = patientRoot.Patient.PatientDetails.LastName,
                                IDNumber = patientRoot.Patient.PatientDetails.IdNumber,
                                DateOfBirth = patientRoot.Patient.PatientDetails.DateOfBirth.ToString("yyyy-MM-dd"),
                                ContactNumber = patientRoot.Patient.PatientDetails.ContactNumber,
                                Relationship = patientRoot.Patient.PatientDetails.Relationship,
                                MarconiID = patientRoot.Patient.PatientIdentifier.MarconiId,
                                PhysicalAddress = patientRoot.Patient.PatientDetails.PhysicalAddress
                            },
                            PatientIdentifier = new PatientIdentifierDTO()
                            {
                                MarconiID = patientRoot.Patient.PatientIdentifier.MarconiId
                            },
                            ScriptCurrent = new ScriptCurrentDTO()
                            {
                                Pharmacy = new Pharmacy()
                                {
                                    StoreId = scriptDetail.Pharmacy.StoreId,
                                    PharmacyName = CollectionPharmacyName
                                },

                                PrescriptionDetails = new PrescriptionDetails()
                                {
                                    Doctor = scriptDetail.Prescription.Doctor,
                                    ScriptNo = scriptDetail.Prescription.ScriptNo,
                                    ScriptType = scriptDetail.Prescription.ScriptType
                                },
                                ScriptLines = new ScriptLine[] { scriptLine }
                            }
                        };

                        // The request uses the patient's details and identifier from the fresh
                        // history response. It formats the date of birth as yyyy-MM-dd, so 5 March
                        // 1990 becomes "1990-03-05". It pairs the script's own store id with the
                        // pharmacy name shown on this screen.
                        var result = await _pharmacyManager.SubmitRPSRequestAsync(rpsRequest).ConfigureAwait(false);

                        // A null result gives a null code, which matches neither success value.
                        var code = result?.Code;

                        if (code == "200" || code == "0")
                        {
                            //clear backstack to refresh manage scripts
                            await _navigationService.ChangePresentation(new BackPresentationHint(BackNavigation.BackToManageScripts));
                            return;
                        }
                    }

                }
                IsBusy = false;
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                // The start screen is given a bundle carrying the __CLEAR_STACK__ key with an
                // empty value.
                var navigationParams = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                await _navigationService.Navigate<StartViewModel>(navigationParams);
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
        /// Returns null on every handled exception, after it has logged out or shown a warning or
        /// error. Callers therefore treat null as "already handled" and need no error handling of
        /// their own. The finally block clears IsBusy on every path, including success.
        /// </summary>
        async Task<ScriptHistoryResponse> GetScriptHistoryAsync()
        {
            IsBusy = true;

            try
            {
                var result = await _pharmacyManager.GetScriptHistoryAsync().ConfigureAwait(false);


                return result;
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                var navigationParams = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                await _navigationService.Navigate<StartViewModel>(navigationParams);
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
        /// Re-registers the signed-in patient with MyMedicinePatient set to true, copying every
        /// other field from the fetched patient details.
        /// </summary>
        async Task JoinMyMedicineAsync()
        {

            IsBusy = true;

            try
            {
                //get our patient Details
                var patientResult = await _pharmacyManager.GetPatientDetailsAsync();

                var details = patientResult.Patient.PatientDetails;

                // If DOB is null or empty, birthday stays "" and is sent as an empty date of
                // birth.
                DateTime date = new DateTime();
                string birthday = "";
                if (!string.IsNullOrEmpty(details.DOB))
                {
                    // Convert.ToDateTime parses using the current culture, while the output is
                    // written in the invariant yyyy-MM-dd form.
                    date = Convert.ToDateTime(details.DOB);
                    birthday = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                //save our details as a MyMed patient
                var request = new RegisterPatientRequest()
                {
                    ClubCardId = details.ClubCardId,
                    FirstName = details.FirstName,
                    LastName = details.LastName,
                    Title = details.Title,
                    ContactNumber = details.ContactNumber,
                    DateOfBirth = birthday,
                    IdNumber = details.IdNumber,
                    Gender = details.Gender,
                    MyMedicinePatient = true,
                    MedicalAid = details.MedicalAid,
                    PhysicalAddress = details.PhysicalAddress,
                    PreferredPharmacy = details.PreferredPharmacy,
                };

                var result = await _pharmacyManager.UpdatePatientAsync(request);

                // This call treats the literal code "Success" as success, not the "200"/"0" codes
                // that UpdateRPSAsync checks. Any other code shows the generic error.
                if (result.Code == "Success")
                {
                    //clear stack and go back to manage scripts
                    await _navigationService.ChangePresentation(new BackPresentationHint(BackNavigation.BackToManageScripts));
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
                var navigationParams = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                await _navigationService.Navigate<StartViewModel>(navigationParams);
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
        /// Packs the title, message parts and two contact lines into a six-string tuple for the
        /// pharmacy error screen, with an empty final extra-info string. The navigation task is not
        /// awaited, so the caller goes on before the screen appears.
        /// </summary>
        void showGenericError()
        {
            string title = "Pharmacy Error";
            string body = "Please try again later \n";
            string call = "or call us on \n\n";
            string number = "0800 000 000";
            string number2 = "+27 00 000 0000 (outside SA)";
            string mMExtraInfo = string.Empty;

            var parameters = new Tuple<string, string, string, string, string, string>(title, body, call, number, number2, mMExtraInfo);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(parameters);
        }

    }
}
