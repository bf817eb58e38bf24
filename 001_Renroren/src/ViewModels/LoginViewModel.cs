/*
 * Handles the sign-in screen. Validation rules on Username and Password must pass before
 * LoginAsync calls the authentication manager. A non-blank access token resets account settings,
 * clears cached customer details, and stores remember-me, username and tokens. It then opens
 * global navigation with a clear-stack bundle. Start restores the remembered username and shows
 * any heading and message passed to Prepare.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using MvvmValidation;
using MvvmCross.Navigation;

using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Validators;
using System.Collections.Generic;

namespace Renroren.ViewModels
{
    public class LoginViewModel : BaseValidationViewModel<LoginModel>
    {
        /// <summary>
        /// Parameter received in Prepare; may be null, so Start and LoginAsync both check it before
        /// reading its members.
        /// </summary>
        private LoginModel _model;
        /// <summary>
        /// Set to true after a successful sign-in navigation and also by GoogleAsync.
        /// </summary>
        public bool isLoggedIn = false;

        private readonly IMvxNavigationService _navigationService;

        private string _username;
        private string _userLoginId;
        private string _password;
        private bool _rememberMe;
        private IMvxAsyncCommand _loginCommand;
        private IMvxCommand _resetPasswordCommand;
        private IMvxCommand _toggleRememberMeCommand;
        private IMvxAsyncCommand _GoogleCommand;
        private IMvxAsyncCommand _FaceBookCommand;

        public LoginViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Sign in";

            _navigationService = navigationService;


        }
        public override string AnalyticsPageTitle => "Sign in Page";

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        /// <summary>
        /// The getter reads the username held in user settings rather than _userLoginId. The setter
        /// writes both, so the settings value persists and SetProperty raises the change
        /// notification.
        /// </summary>
        public string UserLoginId
        {
            get => _userSettings.Username;
            set
            {
                _userSettings.Username = value;
                SetProperty(ref _userLoginId, value);
            }
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool RememberMe
        {
            get => _rememberMe;
            set => SetProperty(ref _rememberMe, value);
        }

        /// <summary>
        /// True only while biometric login is not enabled for the user.
        /// </summary>
        public bool ShowBiometricButton => !_userSettings.EnableBiometricLoginForUser;

        /// <summary>
        /// Created once on first read; MvxAsyncCommand wraps LoginAsync so the view can bind and
        /// await it.
        /// </summary>
        public IMvxAsyncCommand LoginCommand
        {
            get
            {
                return _loginCommand ??
                    (_loginCommand = new MvxAsyncCommand(LoginAsync));


            }
        }


        public IMvxCommand ResetPasswordCommand
        {
            get
            {
                return _resetPasswordCommand ??
                    (_resetPasswordCommand = new MvxCommand(() =>
                        _navigationService.Navigate<ResetPasswordViewModel>()));
            }
        }

        public IMvxCommand ToggleRememberMeCommand
        {
            get
            {
                return _toggleRememberMeCommand ??
                    (_toggleRememberMeCommand = new MvxCommand(() =>
                        RememberMe = !RememberMe));
            }
        }
        public IMvxAsyncCommand GoogleCommand
        {
            get
            {
                return _GoogleCommand ??
                    (_GoogleCommand = new MvxAsyncCommand(GoogleAsync));
            }
        }
        public IMvxAsyncCommand FaceBookCommand
        {
            get
            {
                return _FaceBookCommand ??
                    (_FaceBookCommand = new MvxAsyncCommand(FacebookAsync));
            }
        }

        /// <summary>
        /// Constant flags the view can bind to in order to mark both fields as required.
        /// </summary>
        public bool EmailIsRequired => true;

        public bool PasswordIsRequired => true;

        public override void Prepare(LoginModel parameter)
        {
            _model = parameter;
        }

        /// <summary>
        /// Reads the remember-me setting first because it decides whether the stored username is
        /// copied into the field.
        /// </summary>
        public override void Start()
        {
            base.Start();

            RememberMe = _userSettings.RememberMe;

            if (RememberMe)
            {
                Username = _userSettings.Username;
            }

            // An error dialog is shown only when a parameter with a non-empty heading was passed;
            // its message may still be null or empty.
            if (_model != null && !string.IsNullOrEmpty(_model.Heading))
            {
                ShowError(_model.Heading, _model.Message);
            }
        }

        /// <summary>
        /// Username has two rules: a required rule and a format rule using UsernameValidator.
        /// Password needs only the required rule.
        /// </summary>
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => Username, "Please enter email or ClubCard no.");
            Validator.AddRule(() => Username,
                () => RuleResult.Assert(UsernameValidator.FormatIsValid(Username), "Please check email or ClubCard no."));
            Validator.AddRequiredRule(() => Password, "Please enter password");
        }

        private async Task LoginAsync()
        {
            // Failed validation returns before the try block, so IsBusy is never set and no
            // request is sent.
            if (!Validate())
            {
                return;
            }

            try
            {
                IsBusy = true;

                string loginID;
                if (!string.IsNullOrEmpty(UserLoginId) && UserLoginId == Username)
                {
                    loginID = UserLoginId;
                }
                else
                {
                    loginID = Username;
                }
                bool networkTimeout = true;
                // With ConfigureAwait(false) the code after this await may continue away from the
                // captured context.
                var response = await _authenticationManager.LoginAsync(loginID, Password, RememberMe, networkTimeout)
                    .ConfigureAwait(false);

                // A blank or whitespace token counts as a failed sign-in and falls through to the
                // error-description check.
                if (!string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    // Account-specific settings are reset to defaults and cached customer details
                    // are cleared before the new user's tokens are stored.
                    _userSettings.EverlyticEmailAddress =null;
                    _userSettings.HasClubCard = false;
                    _userSettings.ClubCardType = ClubCardType.None;
                    _userSettings.PharmacyRegistrationStatus = PharmacyRegistrationStatus.Unknown;
                    await PushNotificationTempDatabase.ClearCachedCustomerDetailsAsync().ConfigureAwait(false);
                    _userSettings.RememberMe = RememberMe;
                    _userSettings.Username = Username;
                    _userSettings.UpdateAccessToken(
                        response.AccessToken,
                        response.ExpiresIn,
                        response.RefreshToken);

                    var parameterDictionary = new Dictionary<string, string>
                    {
                        { StartViewModel.ClearStackParameter, string.Empty }
                    };
                    // The tuple's bool is true only when _model exists and its
                    // NavigateToPharmacyOnSuccess is true. The same clear-stack bundle is also
                    // passed as the presentation bundle.
                    await _navigationService.Navigate<GlobalNavigationViewModel, Tuple<bool, MvxBundle>>
                    (new Tuple<bool, MvxBundle>(_model?.NavigateToPharmacyOnSuccess == true, new MvxBundle(parameterDictionary)), new MvxBundle(parameterDictionary));

                    isLoggedIn = true;
                }
                else if (response.ErrorDescription.Contains("Bad credentials"))
                {
                    ShowError(
                        "Sign in failed",
                        "Please ensure that your details are correct.");
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                ShowError(
                    "Connection error",
                    "Please try again later.");
            }
            finally
            {
                // Runs on every path once validation has passed, so the busy indicator is always
                // cleared after the request.
                IsBusy = false;
            }
        }
         async Task FacebookAsync()
        {
        }
        async Task GoogleAsync()
        {
            isLoggedIn = true;
        }
    }
}
