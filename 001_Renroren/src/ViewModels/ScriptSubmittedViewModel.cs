/*
 * Shows the confirmation screen after a single script or repeat request is submitted, and lets the
 * user opt into the MyMedicine service from it. Prepare unpacks a six-item navigation tuple into
 * bindable properties and keeps the pharmacy id privately for the store detail link. YesCommand
 * runs JoinMyMedicineAsync, which reads the patient's stored details and sends them back with
 * MyMedicinePatient set to true. On success it closes this screen and shows a thank-you message. A
 * failed update or any error opens the pharmacy error screen instead, and a NotLoggedInException
 * logs out and navigates to the start screen.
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
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Prepare reads the tuple items by position: reference number, contact number, pharmacy name,
    /// pharmacy id as text, repeat flag, then MyMedicine flag.
    /// </summary>
    public class ScriptSubmittedViewModel : BaseViewModel<Tuple<int, string, string, string, bool, bool>>
    {
        /// <summary>
        /// Set only by Prepare and read only by ShowStoreDetails, which converts it to an int.
        /// </summary>
        private string _collectionPharmacyId;

        /// <summary>
        /// Keeps its own references to the pharmacy manager and navigation service as well as
        /// handing the shared services to the base class.
        /// </summary>
        public ScriptSubmittedViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
                                        IPharmacyManager pharmacyManager, IEventLogger eventLogger,
                                        IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _pharmacyManager = pharmacyManager;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Pharmacy Script Submitted";

        private readonly IPharmacyManager _pharmacyManager;
        private readonly IMvxNavigationService _navigationService;

        private string _referenceNumber;

        public string ReferenceNumber
        {
            get { return _referenceNumber; }
            set
            {
                SetProperty(ref _referenceNumber, value);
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

        private string _contactNumber;

        public string ContactNumber
        {
            get { return _contactNumber; }
            set
            {
                SetProperty(ref _contactNumber, value);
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

        private bool _isRepeat;

        public bool IsRepeat
        {
            get { return _isRepeat; }
            set
            {
                SetProperty(ref _isRepeat, value);
            }
        }

        IMvxCommand _noCommand;

        /// <summary>
        /// Dismisses this screen without registering; the command is built on first access and the
        /// same instance is returned afterwards.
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

        /// <summary>
        /// Lazily created async command whose body is JoinMyMedicineAsync.
        /// </summary>
        public IMvxCommand YesCommand
        {
            get
            {
				return _yesCommand ?? (_yesCommand =
                    new MvxAsyncCommand(JoinMyMedicineAsync));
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
        /// Opens the store detail screen for the collection pharmacy. Convert.ToInt32 turns a null
        /// id into 0 and throws FormatException on non-numeric text, while "123" gives store 123.
        /// The second tuple item is always false from this screen.
        /// </summary>
        private void ShowStoreDetails()
        {
            int store = Convert.ToInt32(_collectionPharmacyId);
            bool directlyLinkFromBarcode = false;

            // create tuple
            Tuple<int, bool> navigationTuple = new Tuple<int, bool>(store, directlyLinkFromBarcode);

            _navigationService.Navigate<StoreDetailViewModel, Tuple<int, bool>>(navigationTuple);
        }

        private async System.Threading.Tasks.Task JoinMyMedicineAsync()
        {
            // Raised for the whole request; the finally block lowers it on every path.
            IsBusy = true;
            try
            {
                var patientDetails = await _pharmacyManager.GetPatientDetailsAsync();

                // A null Patient or PatientDetails throws here and falls into the general catch,
                // which shows the error screen.
                var response = patientDetails.Patient.PatientDetails;

                // An empty or missing DOB leaves dateobr as an empty string. Otherwise the text is
                // parsed with the current culture and written back as yyyy-MM-dd in the invariant
                // culture, so a DOB read as 5 March 1980 is sent as "1980-03-05". Unparseable text
                // throws FormatException into the general catch.
                DateTime myDate = new DateTime();
                string dateobr = "";
                if(!string.IsNullOrEmpty(response.DOB))
                {
                    myDate = Convert.ToDateTime(response.DOB);
                    dateobr = myDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                // Every field is copied back unchanged except the reformatted date and
                // MyMedicinePatient, which is forced to true; that flag is the opt-in.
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

                // Only an exact, case-sensitive "Success" code counts; any other code, including
                // null, opens the error screen.
                if(updatePatientResponse.Code == "Success")
                {
                    // Closing is awaited first, so the success message is shown after this screen
                    // has been closed.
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
                // This catch must stay ahead of the general one. Busy is cleared before logging
                // out and navigating away, and finally clears it again.
                IsBusy = false;

                await _authenticationManager.Logout().ConfigureAwait(false);
                // The start screen receives a bundle whose only entry is the __CLEAR_STACK__ key
                // with an empty value.
                var bundle = new MvxBundle(new Dictionary<string, string> { ["__CLEAR_STACK__"] = string.Empty });
                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (Exception)
            {
                // Any other exception from either manager call or from the date parsing shows the
                // same generic error screen.
                showGenericError();
            }
            finally
            {
                IsBusy = false;
            }
        }


        // Finish Command
        IMvxCommand _finishCommand;
        public IMvxCommand FinishCommand
        {
            get
            {
                // Goes forward to the global navigation screen rather than closing this one.
                return _finishCommand ?? (_finishCommand = new MvxCommand(() => 
                {                
                    _navigationService.Navigate<GlobalNavigationViewModel>();
                }));
            }
        }

        /// <summary>
        /// Example: a parameter of (1024, contact, name, id, true, false) yields ReferenceNumber
        /// "RFM-1024", Heading "Repeat requested", IsRepeat true and IsMyMedicinePatient false.
        /// With Item5 false the heading is "Script submitted".
        /// </summary>
        public override void Prepare(Tuple<int, string, string, string, bool, bool> parameter)
        {
            ReferenceNumber = "RFM-" + parameter.Item1.ToString();
            ContactNumber = parameter.Item2;
            CollectionPharmacyName = parameter.Item3;
            _collectionPharmacyId = parameter.Item4;
            Heading = parameter.Item5 ? "Repeat requested" : "Script submitted";
            IsRepeat = parameter.Item5;
            IsMyMedicinePatient = parameter.Item6;
        }

        /// <summary>
        /// Opens the pharmacy error screen with a six-string tuple: a title, two description lines,
        /// two phone lines and an empty last entry. The receiving screen reads these by position,
        /// so their order must not change.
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
