/*
 * Final registration step: takes the RegisterModel built on earlier pages and collects cashback
 * and promotion consent choices. CreateAccountCommand validates them, builds a
 * RegisterCustomerRequest and sends it through ICustomerManager. The response code picks the
 * outcome: several codes show the server's own error text, unrecognised codes show fixed text, and
 * success stores the credentials, signs in through LoginAsync, then clears the ID number, date of
 * birth and ClubCard number held in user settings. Errors are shown by navigating to
 * PharmacyErrorViewModel with a six-string tuple. Prepare must run before the command, because
 * registerModel is set only there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Validators;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class NewRegistrationPromotionViewModel : BaseValidationViewModel<RegisterModel>
    {
        private readonly ICustomerManager _customerManager;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Set by Prepare from the navigation parameter; CreateAccountAsync reads it without a null
        /// check.
        /// </summary>
        private RegisterModel registerModel;
        private bool _hasSelectedEmailCashbackCheckbox;
        private bool _hasSelectedSmsCashbackCheckbox;
        private bool _hasSelectedEmailPromotionCheckbox;
        private bool _hasSelectedSmsPromotionCheckbox;
        private IMvxCommand _createAccountCommand;

        public NewRegistrationPromotionViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            ICustomerManager customerManager,
            IMvxNavigationService navigationService
        ) : base(
            logProvider,
            userSettings,
            eventLogger,
            authenticationManager,
            navigationService
        )
        {
            Heading = "Register";
            _customerManager = customerManager;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Register";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The four consent flags map one-to-one onto the request's account and marketing consent
        /// fields, and each is checked by a validation rule.
        /// </summary>
        public bool HasSelectedEmailCashbackCheckbox
        {
            get => _hasSelectedEmailCashbackCheckbox;
            set => SetProperty(ref _hasSelectedEmailCashbackCheckbox, value);
        }

        public bool HasSelectedSmsCashbackCheckbox
        {
            get => _hasSelectedSmsCashbackCheckbox;
            set => SetProperty(ref _hasSelectedSmsCashbackCheckbox, value);
        }

        public bool HasSelectedEmailPromotionCheckbox
        {
            get => _hasSelectedEmailPromotionCheckbox;
            set => SetProperty(ref _hasSelectedEmailPromotionCheckbox, value);
        }

        public bool HasSelectedSmsPromotionCheckbox
        {
            get => _hasSelectedSmsPromotionCheckbox;
            set => SetProperty(ref _hasSelectedSmsPromotionCheckbox, value);
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the captured context; exceptions are handled inside
        /// CreateAccountAsync itself.
        /// </summary>
        public IMvxCommand CreateAccountCommand => _createAccountCommand ??
                                                   (_createAccountCommand = new MvxCommand(async () => { await CreateAccountAsync().ConfigureAwait(true); }));

        public override void Prepare(RegisterModel parameter)
        {
            // Every request field except the ID number is copied from this model.
            registerModel = parameter;
        }

        /// <summary>
        /// Maps Gender to the string code the request carries: Unknown gives "0", Male "1", Female
        /// "2". Any other enum value falls through and returns the initial empty string.
        /// </summary>
        public string genderOfUser(Gender userGender)
        {
            var gender = "";
            switch (userGender)
            {
                case Gender.Unknown:
                    gender = "0";
                    break;

                case Gender.Male:
                    gender = "1";
                    break;

                case Gender.Female:
                    gender = "2";
                    break;
            }

            return gender;
        }

        private async Task CreateAccountAsync()

        {
            // When validation fails nothing is sent and IsBusy is left unchanged.
            if (Validate())
            {
                IsBusy = true;
                try
                {
                    var request = new RegisterCustomerRequest();
                    request.HasClubCard = false;
                    request.FirstName = registerModel.FirstName;
                    request.LastName = registerModel.LastName;
                    request.IsSaResident = registerModel.IsSouthAfricanResident;
                    // The ID number is taken from user settings, which NewRegistrationViewModel
                    // writes when a resident presses Next, not from the model; non-residents send
                    // null.
                    request.IdNumber = registerModel.IsSouthAfricanResident ? _userSettings.IdNumber : null;
                    request.EmailAddress = registerModel.EmailAddress;
                    request.Password = registerModel.Password;
                    request.ConfirmPassword = registerModel.Password;
                    request.CellNumber = registerModel.CellNumber;
                    // The two branches below differ only in that a present ClubCard number is also
                    // sent as MemberId.
                    if (registerModel.ClubCardNumber != null)
                    {
                        request.MemberId = registerModel.ClubCardNumber;
                        // With an ID number, gender and date of birth are derived from it. Without
                        // one they come from the model, whose DateOfBirth string
                        // NewRegistrationViewModel formats as "dd MMM yyyy", e.g. "05 Mar 1990". A
                        // null or unparseable string throws and ends in the generic error page.
                        if (request.IdNumber != null)
                        {
                            var gender = RegisterModel.BoolToGender(IdNumberValidator.IsMale(request.IdNumber));
                            request.Gender = genderOfUser(gender);
                            request.DateOfBirth = IdNumberValidator.GetDateOfBirth(request.IdNumber);
                        }
                        else
                        {
                            var gender = registerModel.Gender;
                            request.Gender = genderOfUser(gender);
                            request.DateOfBirth = DateTime.Parse(registerModel.DateOfBirth, CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        // Same derivation as the ClubCard branch above.
                        if (request.IdNumber != null)
                        {
                            var gender = RegisterModel.BoolToGender(IdNumberValidator.IsMale(request.IdNumber));
                            request.Gender = genderOfUser(gender);
                            request.DateOfBirth = IdNumberValidator.GetDateOfBirth(request.IdNumber);
                        }
                        else
                        {
                            var gender = registerModel.Gender;
                            request.Gender = genderOfUser(gender);
                            request.DateOfBirth = DateTime.Parse(registerModel.DateOfBirth, CultureInfo.InvariantCulture);
                        }
                    }

                    request.AccountEmailConsentInfo = HasSelectedEmailCashbackCheckbox;
                    request.AccountSmsConsentInfo = HasSelectedSmsCashbackCheckbox;
                    request.MarketingEmailConsentInfo = HasSelectedEmailPromotionCheckbox;
                    request.MarketingSmsConsentInfo = HasSelectedSmsPromotionCheckbox;
                    // JoinClubCard is always true and HasClubCard always false, whatever the user
                    // entered.
                    request.JoinClubCard = true;
                    // Reads the stored device token. A null, empty or whitespace value is replaced
                    // by the literal "No token", so the field is never blank.
                    var token = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("deviceToken", null);
                    var appVersionNumber = AppInfo.BuildString;
                    var deviceModel = DeviceInfo.Model;
                    var osPlatform = DeviceInfo.Platform;
                    var osVersion = DeviceInfo.VersionString;
                    // OsVersion receives this combined text, e.g. "osPlatform: Android
                    // deviceModel: Pixel 5 deviceVersion: 12"; AppVersion gets the version string
                    // separately.
                    var deviceConfiguration = "osPlatform: " + osPlatform + " deviceModel: " + deviceModel + " deviceVersion: " + osVersion;
                        if (!string.IsNullOrWhiteSpace(token))
                        {
                            request.DeviceToken = token;
                        }
                        else
                        {
                            request.DeviceToken = "No token";
                        }
                  
                    request.AppVersion = AppInfo.VersionString;
                    request.OsVersion = deviceConfiguration;
                    // The email address doubles as the user id.
                    request.UserId = registerModel.EmailAddress;
                    request.SimplifiedRegistration = true;
                    var response = await _customerManager.RegisterAsync(request);
                 

                    // Cleared before branching; on the success path LoginAsync raises and clears
                    // IsBusy again on its own.
                    IsBusy = false;
                    // A null Result gives a null code, which fails every explicit match and
                    // reaches the generic-error branch.
                    var responseCode = response.Result?.Code;
                    var resultTitle = response.Result?.ErrorTitle;
                    var resultMessage = response.Result?.Message;
                    if (responseCode == "400")
                    {
                        // Code "400" returns to the start page first, then shows the server's
                        // title and message as an info message.
                        await _navigationService.Navigate<StartViewModel>();
                        ShowInfoMessage(resultTitle, resultMessage);
                    }
                    else if (responseCode == "1")
                    {
                        // Codes "1", "3", "42" and "999" each show the server's own title and
                        // message on the error page.
                        showDynamicErrorMessage(resultTitle, resultMessage);
                    }
                    else if (responseCode == "3")
                    {
                        showDynamicErrorMessage(resultTitle, resultMessage);
                    }
                    else if (responseCode == "42")
                    {
                        showDynamicErrorMessage(resultTitle, resultMessage);
                    }
                    else if (responseCode == "999")
                    {
                        showDynamicErrorMessage(resultTitle, resultMessage);
                    }
                    else if (!(responseCode == "200") && !(responseCode == "0"))
                    {
                        // Any code other than "200" and "0", including null, gets the fixed error
                        // text; the branch after this one therefore runs for exactly those two
                        // codes.
                        showGenericError();
                    }
                    else if (responseCode == "200" || responseCode == "0")
                    {
                        // Stored for later display only when the response carries a non-blank
                        // update message.
                        if (!string.IsNullOrWhiteSpace(response.VersionUpdateMessage))
                        {
                            _userSettings.ShowVersionUpdateMessage = response.VersionUpdateMessage;
                        }

                        // The credentials must be saved before LoginAsync, because it signs in
                        // with the stored username and password. The username is the email
                        // returned by the server.
                        _userSettings.Username = response.EmailAddress;
                        _userSettings.Password = request.Password;
                        await LoginAsync().ConfigureAwait(false);
                        // LoginAsync catches its own errors, so these settings are cleared even
                        // when sign-in fails.
                        _userSettings.DateOfBirth = null;
                        _userSettings.ClubCardNumber = null;
                        _userSettings.IdNumber = null;
                    }
                }
                catch (NotLoggedInException)
                {
                    // A session error logs out and returns to the start page, passing a bundle
                    // that carries the __CLEAR_STACK__ key.
                    IsBusy = false;
                    await _authenticationManager.Logout().ConfigureAwait(false);
                    var clearStackBundle = new MvxBundle(new Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
                    await _navigationService.Navigate<StartViewModel>(clearStackBundle);
                }
                catch (NotConnectedException)
                {
                    // No-connection errors get the dedicated warning. Any other exception,
                    // including a date parse failure, shows the generic error page.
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

        protected override void ConfigureValidation()
        {
            // Each rule is keyed to the email checkbox but reads both flags: at least one of email
            // or SMS must be ticked for cashback, and at least one for promotions. For example,
            // ticking only SMS cashback and only email promotion passes both rules.
            Validator.AddRule(() => HasSelectedEmailCashbackCheckbox, () =>
                RuleResult.Assert(HasSelectedSmsCashbackCheckbox || HasSelectedEmailCashbackCheckbox, "At least one option must be selected."));

            Validator.AddRule(() => HasSelectedEmailPromotionCheckbox, () =>
                RuleResult.Assert(HasSelectedSmsPromotionCheckbox || HasSelectedEmailPromotionCheckbox, "At least one option must be selected."));
        }

        private void showGenericError()
        {
            // Builds the tuple in the order title, message, call prompt, local number, outside-SA
            // number, email (left empty), then opens PharmacyErrorViewModel without awaiting the
            // navigation.
            var errorTitle = "Error";
            var errorMessage = "Please try again later \n";
            var callMessage = "or call us on \n\n";
            var phoneNumberToSA = "0860 123 456";
            var phoneNumberOutsideSA = "+27 21 555 0100 (outside SA)";
            var email = string.Empty;

            var programmicResponse = new Tuple<string, string, string, string, string, string>(errorTitle, errorMessage, callMessage, phoneNumberToSA, phoneNumberOutsideSA, email);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(programmicResponse);
        }

        private void showDynamicErrorMessage(string errorTitle, string errorMessage)
        {
            // Same tuple layout as showGenericError, but with the server's title and message; the
            // message gains a trailing newline before the call prompt.
            var errorTitle1 = errorTitle;
            var errorMessage1 = errorMessage + "\n";
            var callMessage = "Please call us on \n";
            var phoneNumberToSA = "0860 123 456";
            var phoneNumberOutsideSA = "+27 21 555 0100 (outside SA)";
            var email = string.Empty;

            var programmicResponse = new Tuple<string, string, string, string, string, string>(errorTitle1, errorMessage1, callMessage, phoneNumberToSA, phoneNumberOutsideSA, email);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(programmicResponse);
        }

        private async Task LoginAsync()
        {
            // Signs in with the credentials just stored in user settings and asks for existing
            // tokens to be removed.
            const bool removeExistingTokens = true;

            try
            {
                IsBusy = true;
                var response = await _authenticationManager.LoginAsync(_userSettings.Username, _userSettings.Password, false, removeExistingTokens).ConfigureAwait(false);
                // A non-blank access token counts as success. ClubCard and pharmacy state are
                // reset to their defaults, the tokens and expiry are stored, and the app moves to
                // GlobalNavigationViewModel with the flag false and a __CLEAR_STACK__ bundle.
                if (!string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    _userSettings.HasClubCard = false;
                    _userSettings.ClubCardType = ClubCardType.None;
                    _userSettings.PharmacyRegistrationStatus = PharmacyRegistrationStatus.Unknown;
                    _userSettings.UpdateAccessToken(response.AccessToken, response.ExpiresIn, response.RefreshToken);

                    var isMemberNumber = false;
                    var clearStackBundle = new MvxBundle(new Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
                    var tuple = new Tuple<bool, MvxBundle>(isMemberNumber, clearStackBundle);
                    await _navigationService.Navigate<GlobalNavigationViewModel, Tuple<bool, MvxBundle>>(tuple);
                }
                else if (response.ErrorDescription.Contains("Bad credentials"))
                {
                    // Only an error description containing "Bad credentials" produces a message;
                    // any other failure without a token shows nothing. A null ErrorDescription
                    // throws and is reported by the general catch as a connection error.
                    ShowError("Sign in failed", "Please ensure that your details are correct.");
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                ShowError("Connection error", "Please try again later.");
            }
            finally
            {
                // Runs on every path, so IsBusy ends false even after the success navigation.
                IsBusy = false;
            }
        }

        private void showRegistrationGenericError()
        {
            // Same tuple layout as showGenericError, with wording for details that are not
            // recognised.
            var errorTitle = "Error";
            var errorMessage = "We don't recognise your details.\nPlease double-check and try again. \n";
            var callMessage = "If the problem persists, please call our Customer Service Centre on \n\n";
            var phoneNumberToSA = "0860123456";
            var phoneNumberOutsideSA = "+27 21 555 0100 (outside SA)";
            var email = string.Empty;

            var programmicResponse = new Tuple<string, string, string, string, string, string>(errorTitle, errorMessage, callMessage, phoneNumberToSA, phoneNumberOutsideSA, email);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(programmicResponse);
        }
    }
    }
