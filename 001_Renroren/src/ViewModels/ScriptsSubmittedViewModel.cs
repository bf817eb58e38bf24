/*
 * Shows the confirmation screen after several repeat requests are sent at once. It lists the
 * reference numbers that went through and, separately, those that failed. Prepare receives both
 * lists as JSON text inside the navigation model, rebuilds them as ReferenceNumberModel lists for
 * binding, and decides whether the error list is visible. The commands match the single-script
 * confirmation: NoCommand closes, FinishCommand goes to global navigation, and
 * ShowStoreDetailCommand opens the collection pharmacy. YesCommand sends the stored patient
 * details back with MyMedicinePatient set to true, showing the pharmacy error screen on failure
 * and the start screen when the user is no longer logged in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.Pharmacy;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json;

namespace Renroren.ViewModels
{
    public class ScriptsSubmittedViewModel : BaseViewModel<ScriptsSubmittedNavigationModel>
    {
        private readonly IPharmacyManager _pharmacyManager;
        /// <summary>
        /// Set in Prepare from the model's StoreId and converted to an int only when the store
        /// detail link is used.
        /// </summary>
        private string _collectionPharmacyId;
        private readonly IMvxNavigationService _navigationService;

        public override string AnalyticsPageTitle => "Pharmacy Scripts Submitted";

        public ScriptsSubmittedViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
                                         IPharmacyManager pharmacyManager, IEventLogger eventLogger,
                                         IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _pharmacyManager = pharmacyManager;
            _navigationService = navigationService;
        }

        /// <summary>
        /// ReferenceNumbersList and ErrorReferenceNumbersList must each hold a JSON array of
        /// ReferenceNumberModel; "[]" is accepted and gives an empty list.
        /// </summary>
        public override void Prepare(ScriptsSubmittedNavigationModel parameter)
        {
            var referenceNumbersList = JsonConvert.DeserializeObject<List<ReferenceNumberModel>>(parameter.ReferenceNumbersList);
            var errorReferenceNumbersList = JsonConvert.DeserializeObject<List<ReferenceNumberModel>>(parameter.ErrorReferenceNumbersList);

            // New lists are assigned on each call, so calling Prepare again replaces the rows
            // rather than appending to them.
            ReferenceNumbers = new List<ReferenceNumberModel>();
            ErrorReferenceNumbers = new List<ReferenceNumberModel>();

            foreach (var referenceNumber in referenceNumbersList)
            {
                // Each success row's text comes from interpolating the deserialized item, which
                // uses its ToString(), and is prefixed with "RFM-". It goes into ReferenceNumber,
                // while error rows below go into ErrorReferenceNumber without a prefix.
                ReferenceNumbers.Add(new ReferenceNumberModel() { ReferenceNumber = $"RFM-{referenceNumber}" });
            }

            // Example: two failed items make HideErrorReferenceView false and add two error rows.
            // An empty error array hides the error view and leaves ErrorReferenceNumbers empty.
            if (errorReferenceNumbersList.Count > 0)
            {
                HideErrorReferenceView = false;
                foreach (var errorReferenceNumber in errorReferenceNumbersList)
                {
                    ErrorReferenceNumbers.Add(new ReferenceNumberModel() { ErrorReferenceNumber = $"{errorReferenceNumber}" });
                }
            }
            else
            {
                HideErrorReferenceView = true;
            }

            this.IsMyMedicinePatient = parameter.IsMyMedicinePatient;
            this.ContactNumber = parameter.ContactNumber;
            CollectionPharmacyName = parameter.PharmacyName;
            _collectionPharmacyId = parameter.StoreId;

            // Fixed heading; unlike the single-script screen, there is no repeat flag to choose
            // between headings.
            Heading = "Repeats Ordered";
        }

        private List<ReferenceNumberModel> _referenceNumbers;

        public List<ReferenceNumberModel> ReferenceNumbers
        {
            get { return _referenceNumbers; }
            set
            {
                SetProperty(ref _referenceNumbers, value);
            }
        }


        private List<ReferenceNumberModel> _errorReferenceNumbers;

        public List<ReferenceNumberModel> ErrorReferenceNumbers
        {
            get { return _errorReferenceNumbers; }
            set
            {
                SetProperty(ref _errorReferenceNumbers, value);
            }
        }


        private bool _isMyMedicinePatient;

        public bool IsMyMedicinePatient
        {
            get { return _isMyMedicinePatient; }
            set
            {
                SetProperty(ref _isMyMedicinePatient, value);
            }
        }

        private string _collectionPharmacyName;

        public string CollectionPharmacyName
        {
            get { return _collectionPharmacyName; }
            set
            {
                SetProperty(ref _collectionPharmacyName, value);
            }
        }

        private bool _hideErrorReferenceView;

        /// <summary>
        /// Inverted visibility flag: true means the error list is hidden.
        /// </summary>
        public bool HideErrorReferenceView
        {
            get { return _hideErrorReferenceView; }
            set
            {
                SetProperty(ref _hideErrorReferenceView, value);
            }
        }

        private string _contactNumber;

        public string ContactNumber
        {
            get { return _contactNumber; }
            set
            {
                SetProperty(ref _contactNumber, value);
            }
        }
        IMvxCommand _noCommand;

        /// <summary>
        /// Closes this screen without registering; built once and then reused.
        /// </summary>
        public IMvxCommand NoCommand
        {
            get
            {
                return _noCommand ?? (_noCommand =
                    new MvxCommand(() =>
                    {
                        _navigationService.Close(this);
                    }));
            }
        }


        IMvxCommand _yesCommand;

        public IMvxCommand YesCommand
        {
            get
            {
                return _yesCommand ?? (_yesCommand =
                    new MvxAsyncCommand(JoinMyMedicineAsync));
            }
        }

        // Finish Command
        IMvxCommand _finishCommand;
        public IMvxCommand FinishCommand
        {
            get
            {
                // Goes forward to global navigation instead of closing this screen.
                return _finishCommand ?? (_finishCommand = new MvxCommand(() => 
                _navigationService.Navigate<GlobalNavigationViewModel>()));
            }
        }

        // Show Store Detail Command
        private IMvxCommand _showStoreDetailCommand;
        public IMvxCommand ShowStoreDetailCommand
        {
            get
            {
                return new MvxCommand(ShowStoreDetails);
            }
        }

        /// <summary>
        /// Convert.ToInt32 gives 0 for a null id and throws FormatException for non-numeric text,
        /// while "57" opens store 57. The second tuple item is always false here.
        /// </summary>
        private void ShowStoreDetails()
        {
            int store = Convert.ToInt32(_collectionPharmacyId);
            bool directlyLinkFromBarcode = false;

            // create tuple
            Tuple<int, bool> navigationTuple = new Tuple<int, bool>(store, directlyLinkFromBarcode);

            _navigationService.Navigate<StoreDetailViewModel, Tuple<int, bool>>(navigationTuple);
        }

        /// <summary>
        /// Same flow as the single-script screen: read the patient details, reformat the DOB, send
        /// them back with the opt-in set, then close and show success on an exact "Success" code.
        /// </summary>
        private async Task JoinMyMedicineAsync()
        {
            IsBusy = true;
            try
            {
                var patientDetails = await _pharmacyManager.GetPatientDetailsAsync();

                // A null Patient or PatientDetails throws here and lands in the general catch.
                var response = patientDetails.Patient.PatientDetails;

                // An empty DOB is sent as an empty string. Otherwise it is parsed with the current
                // culture and written as yyyy-MM-dd, so 5 March 1980 becomes "1980-03-05";
                // unparseable text falls into the general catch.
                DateTime myDate = new DateTime();
                string dateobr = "";
                if (!string.IsNullOrEmpty(response.DOB))
                {
                    myDate = Convert.ToDateTime(response.DOB);
                    dateobr = myDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                var patient = new RegisterPatientRequest
                {
                    ClubCardId = response.ClubCardId,
                    FirstName = response.FirstName,
                    LastName = response.LastName,
                    Title = response.Title,
                    ContactNumber = response.ContactNumber,
                    DateOfBirth = dateobr,
                    IdNumber = response.IdNumber,
                    Gender = response.Gender,
                    MyMedicinePatient = true,
                    MedicalAid = response.MedicalAid,
                    PhysicalAddress = response.PhysicalAddress,
                    PreferredPharmacy = response.PreferredPharmacy
                };

                var updatePatientResponse = await _pharmacyManager.UpdatePatientAsync(patient);

                // Case-sensitive match; any other code, including null, opens the error screen.
                if (updatePatientResponse.Code == "Success")
                {
                    await _navigationService.Close(this);

                    ShowSuccess("Thank you for registering for the Renroren Script Management service",
                                "One of our Pharmacy Service Centre consultants will contact you to confirm your details within 1 business day.\n\nWe will notify you when this service has been enabled.");
                }
                else
                {
                    showGenericError();
                }
            }
            catch (NotLoggedInException)
            {
                // This catch must stay ahead of the general one. Unlike the single-script screen,
                // busy stays raised through logout and navigation until the finally block runs.
                await _authenticationManager.Logout().ConfigureAwait(false);

                // Same bundle as the single-script screen: one __CLEAR_STACK__ key with an empty
                // value, sent to the start screen.
                var bundle = new MvxBundle(new Dictionary<string, string> { ["__CLEAR_STACK__"] = string.Empty });
                await _navigationService.Navigate<StartViewModel>(bundle);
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
        /// The error screen reads this tuple by position: a title, two description lines, two phone
        /// lines, then an empty last entry.
        /// </summary>
        private void showGenericError()
        {
            var title = "Pharmacy Error";
            var firstDescription = "Please try again later \n";
            var secondDescription = "or call us on \n\n";
            var telephoneNumber = "0800 000 000";
            var outsideSATelephoneNumber = "+27 00 000 0000 (outside SA)";
            var outPatientDescription = string.Empty;

            Tuple<string, string, string, string, string, string> parameter = new Tuple<string, string, string, string, string, string>(title, firstDescription, secondDescription, telephoneNumber, outsideSATelephoneNumber, outPatientDescription);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(parameter);
        }
    }
}
