/*
 * Backs the pharmacy menu. The script commands branch on the pharmacy registration status saved in
 * user settings, leading to registration, the script screens or a validation-pending message. When
 * the status is Unknown, the submit and manage commands call GetPatientDetailsAsync. It fetches
 * patient details, saves the derived status, and on a known result executes the same command again
 * so its switch takes the new branch. The other commands open fixed web pages in the in-app
 * browser view model, or go to a contact or other screen. Failures lead to the pharmacy error view
 * model, with separate handling for an expired login and a lost connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.Pharmacy;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Settings;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Prepare ignores its object parameter, so opening the menu needs no data.
    /// </summary>
    public class PharmacyMenuViewModel : BaseViewModel<object>
    {
        /// <summary>
        /// Used only by GetPatientDetailsAsync to fetch patient details and derive the registration
        /// status.
        /// </summary>
        readonly IPharmacyManager _pharmacyManager;
        readonly IMvxNavigationService _navigationService;
        bool _pageAllowsClubCardInTopBar;

        /// <summary>
        /// Backing fields for the lazily created commands. The web-link commands have none and are
        /// rebuilt on every read.
        /// </summary>
        IMvxCommand _submitAScriptCommand;
        IMvxCommand _manageScriptsCommand;
        IMvxCommand _pillReminderCommand;
        IMvxCommand _scriptProfileCommand;
        IMvxCommand _contactPharmacyCommand;

        public PharmacyMenuViewModel(
            IMvxLogProvider logProvider, IUserSettings userSettings, IPharmacyManager pharmacyManager, IEventLogger eventLogger,IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger,authenticationManager,navigationService)
        {
            _pharmacyManager = pharmacyManager;
            // Set through the property so binding sees the change. The card shows only if
            // HasClubCard is also true.
            PageAllowsClubCardInTopBar = true;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Pharmacy Menu";
            }
        }

        public override void Prepare(object parameter)
        {
            
        }

        public bool PageAllowsClubCardInTopBar
        {
            get
            {
                return _pageAllowsClubCardInTopBar;
            }
            set
            {
                SetProperty(ref _pageAllowsClubCardInTopBar, value);
            }
        }

        /// <summary>
        /// True only when the page allows the card and the user has one. It raises no change
        /// notification itself.
        /// </summary>
        public bool ShowClubCardInTopBar => PageAllowsClubCardInTopBar && HasClubCard;

        public IMvxCommand SubmitAScriptCommand
        {
            get
            {
                return _submitAScriptCommand ?? (_submitAScriptCommand =
                    new MvxAsyncCommand(async () =>
                    {
                        try
                        {
                            // A registered user, validated or not, goes straight to script
                            // submission with false as the options flag. A status matching none of
                            // the cases does nothing. An exception from any branch shows the
                            // generic error screen.
                            switch (_userSettings.PharmacyRegistrationStatus)
                            {
                                case PharmacyRegistrationStatus.RegisteredButNotValidated:
                                case PharmacyRegistrationStatus.RegisteredAndValidated:
                                    bool showSubmitScriptOptions = false;
                                    await _navigationService.Navigate<SubmitScriptViewModel,bool>(showSubmitScriptOptions);
                                    return;
                                case PharmacyRegistrationStatus.NotRegistered:
                                    // The three registration navigations differ only in this pair:
                                    // submit passes (false, true), manage passes (false, false)
                                    // and profile passes (true, false).
                                    var registerMedicalProfileValues = new Tuple<bool, bool>(false, true);
                                    await _navigationService.Navigate<RegisterMedicalProfileViewModel,Tuple<bool,bool>>(registerMedicalProfileValues);
                                    return;
                                case PharmacyRegistrationStatus.Unknown:
                                    // Passing this same cached command means a resolved status
                                    // re-enters the switch above. If the status is still Unknown,
                                    // GetPatientDetailsAsync shows an error instead, so this
                                    // cannot loop.
                                    await GetPatientDetailsAsync(SubmitAScriptCommand).ConfigureAwait(false);
                                    return;
                            }
                        }
                        catch (Exception)
                        {
                            showGenericError();
                        }
                    }));
            }
        }

        public IMvxCommand ManageScriptsCommand
        {
            get
            {
                return _manageScriptsCommand ?? (_manageScriptsCommand =
                    new MvxAsyncCommand(async () =>
                    {
                        // Unlike submit, only validated users reach their scripts. Registered but
                        // unvalidated users get the validation-pending message. This handler has
                        // no try/catch of its own.
                        switch (_userSettings.PharmacyRegistrationStatus)
                        {
                            case PharmacyRegistrationStatus.NotRegistered:
                                var registerMedicalProfileValues = new Tuple<bool, bool>(false, false);
                                await _navigationService.Navigate<RegisterMedicalProfileViewModel,Tuple<bool,bool>>(registerMedicalProfileValues);
                                return;
                            case PharmacyRegistrationStatus.Unknown:
                                // Same retry pattern as submit: once the status is resolved and
                                // saved, this command runs again and takes the matching branch.
                                await GetPatientDetailsAsync(ManageScriptsCommand).ConfigureAwait(false);
                                return;
                            case PharmacyRegistrationStatus.RegisteredAndValidated:
                                await _navigationService.Navigate<YourScriptsViewModel>();
                                return;
                            case PharmacyRegistrationStatus.RegisteredButNotValidated:
                                showValidationPendingAlertMessage();
                                return;
                        }
                    }));
            }
        }

        public IMvxCommand PillReminderCommand
        {
            get
            {
                return _pillReminderCommand ?? (_pillReminderCommand =
                           new MvxCommand(() =>
                           {
                               // Navigates with no parameter whatever the registration status.
                               _navigationService.Navigate<NotImplementedViewModel>();
                           }));
            }
        }

        public IMvxCommand ScriptProfileCommand
        {
            get
            {
                return _scriptProfileCommand ?? (_scriptProfileCommand =
                           new MvxAsyncCommand(async () =>
                           {
                               // An Unknown status goes straight to the profile screen without
                               // first resolving it, unlike the submit and manage commands.
                               switch (_userSettings.PharmacyRegistrationStatus)
                               {
                                   case PharmacyRegistrationStatus.RegisteredButNotValidated:
                                   case PharmacyRegistrationStatus.RegisteredAndValidated:
                                       await _navigationService.Navigate<ScriptProfileViewModel>();
                                       return;
                                   case PharmacyRegistrationStatus.NotRegistered:
                                       var registerMedicalProfileValues = new Tuple<bool, bool>(true, false);
                                       await _navigationService.Navigate<RegisterMedicalProfileViewModel,Tuple<bool,bool>>(registerMedicalProfileValues);
                                       return;
                                   case PharmacyRegistrationStatus.Unknown:
                                       await _navigationService.Navigate<ScriptProfileViewModel>();
                                       return;
                               }
                           }));
            }
        }

        public IMvxCommand ClinicBookingCommand
        {
            get
            {
                // Each web-link command is built fresh on every read and sends a fixed link
                // through OpenWebView.
                return new MvxCommand(() =>
                {
                    OpenWebView("https://clinicbookings.shop.example/");
                });
            }
        }

        public IMvxCommand ShopCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    OpenWebView("https://shop.example/health-and-pharmacy/c/OH10005?clppage=sc&utm_medium=app&utm_source=app");
                });
            }
        }

        public IMvxCommand HelpCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    OpenWebView("https://shop.example/help?utm_medium=app&utm_source=app");
                });
            }
        }
        
        public IMvxCommand VirtualDoctorCommand
        {
            get
            {
                return new MvxCommand(() =>
               {
                   OpenWebView("https://shop.example/virtual-doctor?utm_medium=app&utm_source=app");
               });
            }
        }

        /// <summary>
        /// Null or empty links are ignored. Otherwise the link is paired with true and passed to
        /// the browser view model. Being async void, it cannot be awaited by callers.
        /// </summary>
        async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var tupleViewStrWithNewSession = new Tuple<string, bool>(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel,Tuple<string, bool>>(tupleViewStrWithNewSession);
            }
        }

        public string BaseServicePharmacyShopOnlineUrl { get; private set; }

       
        public IMvxCommand ContactPharmacyCommand
        {
            get
            {
                return _contactPharmacyCommand ?? (_contactPharmacyCommand =
                           new MvxCommand(() =>
                           {
                               // Passes false as the contact screen's bool parameter, the value
                               // named forPharmacy here.
                               bool forPharmacy = false;
                               _navigationService.Navigate<PharmacyContactDetailsViewModel,bool>(forPharmacy);
                           }));
            }
        }

        /// <summary>
        /// Resolves the registration status from a fresh patient-details fetch and saves it to
        /// settings before branching. A still-Unknown status shows the pharmacy error screen. A
        /// known status executes the given command again. Busy is set for the fetch and cleared in
        /// finally on every path.
        /// </summary>
        async Task GetPatientDetailsAsync(IMvxCommand callbackOnSuccess)
        {
            IsBusy = true;
            try
            {
                // ConfigureAwait(false) lets the code after this await resume without the original
                // synchronization context.
                PatientDetailsResponse patientDetailsResponse = await _pharmacyManager.GetPatientDetailsAsync().ConfigureAwait(false);
                PharmacyRegistrationStatus pharmacyRegistrationStatus = _pharmacyManager.GetRegistrationStatus(patientDetailsResponse);
                // Saved before the check below, so the re-executed command reads the new status
                // rather than Unknown.
                _userSettings.PharmacyRegistrationStatus = pharmacyRegistrationStatus;

                if (pharmacyRegistrationStatus == PharmacyRegistrationStatus.Unknown)
                {
                    string title = "Pharmacy Error";
                    string message = "Please try again later \n";
                    string message1 = "or call us on \n\n";
                    string message2 = "0800 000 001";
                    string message3 = "+27 00 000 0000 (outside SA)";
                    string message4 = string.Empty;

                    var tupleValues = new Tuple<string, string, string, string, string, string>(title, message, message1, message2, message3, message4);
                    // Uses the same six-string tuple shape as showGenericError, with a different
                    // title and first number.
                    await _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tupleValues);
                }
                else
                {
                    // Execute starts the command without awaiting it. Its switch now reads a
                    // status other than Unknown, so it cannot come back here. The finally below
                    // may clear busy while that command is still running.
                    callbackOnSuccess.Execute();
                }
            }
            catch (NotLoggedInException)
            {
                // Busy is cleared before logout so the indicator is not left on during the
                // redirect.
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                // The start screen gets a bundle whose only entry is the __CLEAR_STACK__ key with
                // an empty value.
                var ClearStackBundle = new MvxBundle(new Dictionary<string, string>
                {
                    ["__CLEAR_STACK__"] = string.Empty
                });
                await _navigationService.Navigate<StartViewModel>(ClearStackBundle);
            }
            catch (NotConnectedException)
            {
                // A lost connection shows the base class warning instead of the error screen.
                ShowNotConnectedWarning();
            }
            catch (Exception ex)
            {
                // Matched on message text: a missing-user error shows a profile dialog asking the
                // user to sign out and sign back in with the new email address. Any other failure
                // gets the generic error screen.
                if(ex.Message.Contains("Cannot find user with uid"))
                {
                    ShowError("Profile Error","Account details have been updated. Please sign out of the app and sign " +
                        "back in with your new email address to update your app profile.");
                }
                else
                {
                    showGenericError();
                }                
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Six-string tuple (title, four message lines and an empty last item) for the pharmacy
        /// error view model. The navigation is not awaited.
        /// </summary>
        void showGenericError()
        {
            string title = "Error";
            string message = "Please try again later \n";
            string message1 = "or call us on \n\n";
            string message2 = "0800 000 000";
            string message3 = "+27 00 000 0000 (outside SA)";
            string message4 = string.Empty;

            var tupleValues = new Tuple<string, string, string, string, string, string>(title, message, message1, message2, message3, message4);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tupleValues);
        }

        /// <summary>
        /// Shown only from ManageScriptsCommand to registered but unvalidated users. It sends a
        /// five-string tuple, title plus four lines, to the validation-pending error view model
        /// without awaiting.
        /// </summary>
        void showValidationPendingAlertMessage()
        {
            string title = "Validation pending";
            string message = "Thank you for registering for Script Management.  \n";
            string message1 = "We will call you to validate your profile. \n";
            string message2 = "Can't wait? Call us on";
            string message3 = "0800 000 001";

            var tupleValues = new Tuple<string, string, string, string, string>(title, message, message1, message2, message3);
            _navigationService.Navigate<ValidationPendingErrorViewModel, Tuple<string, string, string, string, string>>(tupleValues);
        }     
    }
}
