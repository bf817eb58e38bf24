/*
 * Final step of a password reset. It receives the user id, session id and one-time code through
 * Prepare, checks the new password against five character tests as it is typed, and submits it to
 * the authentication manager. Each test drives a pair of opposite visibility flags for the view
 * and a private boolean that ResetPasswordAsync checks again on submit. A submit needs both fields
 * filled, upper case, lower case, a digit, at least eight characters, no non-alphanumeric
 * character, and matching entries. The server's response code is then turned into a navigation or
 * into ErrorMessage and IsRequestSuccessful, which the view can read when RefreshViewAsync
 * publishes its message.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.AppOnlyDeals;

namespace Renroren.ViewModels
{
    public  class ResetPasswordNewPasswordViewModel : BaseValidationViewModel<Tuple<string,string,string>>
    {
        #region Private Data Members

        private IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Plain public fields with no change notification. Views learn of new values only through
        /// the message that RefreshViewAsync publishes.
        /// </summary>
        public string ErrorMessage;
        public bool IsRequestSuccessful;

        /// <summary>
        /// The "not met" flags start true and their counterparts start false, so before any typing
        /// every password test shows as unmet.
        /// </summary>
        bool _IsNotUpperCaseVisibility = true;
        bool _IsNotLowerCaseVisibility = true;
        bool _IsNotNumberVisibility = true;
        bool _IsNotMoreThan8CharsVisibility = true;
        bool _IsNotSpecialCharacter = true;

        /// <summary>
        /// Results of the latest PasswordValidation run. They stay false until NewPasswordEntry is
        /// set, so a submit fails the character check until then.
        /// </summary>
        bool isUpperCaseValidated;
        bool isLowerCaseValidated;
        bool isNumberValidated;
        bool isHasMinimum8Chars;
        bool isSpecialChar;

        /// <summary>
        /// Set only in Prepare and sent back unchanged in the reset request.
        /// </summary>
        private string SessionId;
        private string UserId;
        private string Otp;

        bool _IsUpperCaseVisibility;
        bool _IsLowerCaseVisibility;
        bool _IsNumberVisibility;
        bool _IsMoreThan8CharsVisibility;
        bool _IsSpecialCharacter;
        string _NewPasswordEntry;
        string _ConfirmPasswordEntry;

        IMvxAsyncCommand _ResetPasswordCommand;
        IMvxAsyncCommand _ResetPasswordSuccessfullCommand;

        #endregion

        #region Public Properties

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Reset Password";
            }
        }
        /// <summary>
        /// Each visibility property raises a change only when its value actually differs, so
        /// re-running PasswordValidation with the same outcome sends no notifications.
        /// </summary>
        public bool IsUpperCaseVisibility
        {
            get { return _IsUpperCaseVisibility; }
            set
            {
                if (value != _IsUpperCaseVisibility)
                {
                    _IsUpperCaseVisibility = value;
                    RaisePropertyChanged(() => IsUpperCaseVisibility);
                }
            }
        }

        public bool IsNotUpperCaseVisibility
        {
            get { return _IsNotUpperCaseVisibility; }
            set
            {
                if (value != _IsNotUpperCaseVisibility)
                {
                    _IsNotUpperCaseVisibility = value;
                    RaisePropertyChanged(() => IsNotUpperCaseVisibility);
                }
            }
        }
        public bool IsLowerCaseVisibility
        {
            get { return _IsLowerCaseVisibility; }
            set
            {
                if (value != _IsLowerCaseVisibility)
                {
                    _IsLowerCaseVisibility = value;
                    RaisePropertyChanged(() => IsLowerCaseVisibility);
                }
            }
        }
        public bool IsNotLowerCaseVisibility
        {
            get { return _IsNotLowerCaseVisibility; }
            set
            {
                if (value != _IsNotLowerCaseVisibility)
                {
                    _IsNotLowerCaseVisibility = value;
                    RaisePropertyChanged(() => IsNotLowerCaseVisibility);
                }
            }
        }
        public bool IsNumberVisibility
        {
            get { return _IsNumberVisibility; }
            set
            {
                if (value != _IsNumberVisibility)
                {
                    _IsNumberVisibility = value;
                    RaisePropertyChanged(() => IsNumberVisibility);
                }
            }
        }
        public bool IsNotNumberVisibility
        {
            get { return _IsNotNumberVisibility; }
            set
            {
                if (value != _IsNotNumberVisibility)
                {
                    _IsNotNumberVisibility = value;
                    RaisePropertyChanged(() => IsNotNumberVisibility);
                }
            }
        }
        public bool IsMoreThan8CharsVisibility
        {
            get { return _IsMoreThan8CharsVisibility; }
            set
            {
                if (value != _IsMoreThan8CharsVisibility)
                {
                    _IsMoreThan8CharsVisibility = value;
                    RaisePropertyChanged(() => IsMoreThan8CharsVisibility);
                }
            }
        }
        public bool IsNotMoreThan8CharsVisibility
        {
            get { return _IsNotMoreThan8CharsVisibility; }
            set
            {
                if (value != _IsNotMoreThan8CharsVisibility)
                {
                    _IsNotMoreThan8CharsVisibility = value;
                    RaisePropertyChanged(() => IsNotMoreThan8CharsVisibility);
                }
            }
        }
        public bool IsSpecialCharacter
        {
            get { return _IsSpecialCharacter; }
            set
            {
                if (value != _IsSpecialCharacter)
                {
                    _IsSpecialCharacter = value;
                    RaisePropertyChanged(() => IsSpecialCharacter);
                }
            }
        }
        public bool IsNotSpecialCharacter
        {
            get { return _IsNotSpecialCharacter; }
            set
            {
                if (value != _IsNotSpecialCharacter)
                {
                    _IsNotSpecialCharacter = value;
                    RaisePropertyChanged(() => IsNotSpecialCharacter);
                }
            }
        }

        /// <summary>
        /// The setter runs PasswordValidation before raising its own change, so the test flags are
        /// current when the view re-reads the entry. It notifies on every assignment, even when the
        /// text is unchanged.
        /// </summary>
        public string NewPasswordEntry
        {
            get
            {
                return _NewPasswordEntry;
            }
            set
            {
                _NewPasswordEntry = value;

                PasswordValidation(_NewPasswordEntry);

                RaisePropertyChanged(() => NewPasswordEntry);
            }
        }

        /// <summary>
        /// Not checked while typing; it is compared with NewPasswordEntry only in
        /// ResetPasswordAsync.
        /// </summary>
        public string ConfirmPasswordEntry
        {
            get
            {
                return _ConfirmPasswordEntry;
            }
            set
            {
                _ConfirmPasswordEntry = value;
                RaisePropertyChanged(() => ConfirmPasswordEntry);
            }
        }

        public IMvxAsyncCommand ResetPasswordCommand
        {
            get
            {
                // Created on first access and cached, so every binding shares one command
                // instance.
                return _ResetPasswordCommand ??
                    (_ResetPasswordCommand = new MvxAsyncCommand(ResetPasswordAsync));
            }
        }

        public IMvxAsyncCommand ResetPasswordSuccessfullCommand
        {
            get
            {
                return _ResetPasswordSuccessfullCommand ??
                    (_ResetPasswordSuccessfullCommand = new MvxAsyncCommand(NavigateToStartView));
            }
        }

        /// <summary>
        /// Waits two seconds before going to the start screen, leaving any message on screen
        /// visible for that time.
        /// </summary>
        private async Task NavigateToStartView()
        {
            await Task.Delay(2000);

            await _navigationService.Navigate<StartViewModel>();
        }

        private async Task ResetPasswordAsync()
        {
            // Validate checks only the two required-field rules. If either field is empty, Errors
            // is replaced and nothing further happens.
            if (Validate())
            {
                // Example: "Passw0rd" meets all four positive tests and has no symbol, so it
                // passes. "Passw0rd!" contains '!', which sets isSpecialChar and sends it to the
                // "Invalid password" branch.
                if (isUpperCaseValidated && isLowerCaseValidated && isNumberValidated && isHasMinimum8Chars && !isSpecialChar)
                {
                    // Both sides are trimmed for the comparison, so "abc " matches "abc", but the
                    // request below sends NewPasswordEntry untrimmed.
                    if (NewPasswordEntry.Trim().Equals(ConfirmPasswordEntry.Trim()))
                    {
                        try
                        {
                            IsBusy = true;
                     
                            var request = new ResetPasswordNewRequest
                            {
                                Id = UserId,
                                Password =  NewPasswordEntry,                               
                                SessionId = SessionId,
                                Otp = Otp
                            };

                            // With ConfigureAwait(false), the code after this await may not resume
                            // on the original synchronization context, so the property sets that
                            // follow can run off the UI thread.
                            var response = await _authenticationManager.ResetPasswordNewAsync(request).ConfigureAwait(false);

                            var responseCode = response.ResponseCode;
                            var ErrorTitle = response.ErrorTitle;

                            IsBusy = false;

                            // Code "0" marks success and stays on this screen. "999" opens the
                            // error page. "444", "111" and "222" record a failure message. "333"
                            // shows its message, then returns to the start screen after two
                            // seconds without touching IsRequestSuccessful. Any other code only
                            // clears IsBusy.
                            if (responseCode == "0")
                            {
                                IsRequestSuccessful = true;
                                ErrorMessage = response.Message;
                     
                                await RefreshViewAsync();

                                return;
                            } 
                            else if (responseCode == "999")
                            {
                                IsRequestSuccessful = false;
                               
                                await _navigationService.Navigate<ResetPasswordErrorViewModel>();
                               
                                return;
                            }
                            else if (responseCode == "444")
                            {
                                IsRequestSuccessful = false;
                                ErrorMessage = response.Message;
                                await RefreshViewAsync();

                                return;
                            } 
                            else if (responseCode == "111")
                            {
                                IsRequestSuccessful = false;
                                ErrorMessage = response.Message;
                                await RefreshViewAsync();
                              
                                return;
                            }
                            else if (responseCode == "222")
                            {
                                IsRequestSuccessful = false;
                                ErrorMessage = response.Message;
                                await RefreshViewAsync();
                              
                                return;
                            }
                            else if (responseCode == "333")
                            {
                                ErrorMessage = response.Message;

                                await RefreshViewAsync();

                                await Task.Delay(2000);

                                await _navigationService.Navigate<StartViewModel>();

                              
                                return;
                            }
                        }
                        catch (NotConnectedException)
                        {
                            ShowNotConnectedWarning();
                          
                            return;
                        }
                        catch (Exception)
                        {
                            ShowError("Connection error", "Please try again later.");
                          
                            return;
                        }
                        finally
                        {
                            // Runs after every return above as well, so IsBusy is cleared on each
                            // path, including the navigation branches.
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        // Validate has just replaced Errors, so this entry is added to that fresh
                        // dictionary.
                        Errors.Add(nameof(ConfirmPasswordEntry), new TValidationError { Message = "Password mismatch" });
                    }
                }
                else
                {
                    Errors.Add(nameof(NewPasswordEntry), new TValidationError { Message = "Invalid password" });
                }


            }
        }

        #endregion

        #region Construction

        public ResetPasswordNewPasswordViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Reset Password";

            _messenger = messenger;
            _navigationService = navigationService;
        }

        #endregion
      
        #region Override methods

        /// <summary>
        /// Only presence is enforced here; the character tests live in PasswordValidation and are
        /// checked by hand in ResetPasswordAsync.
        /// </summary>
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => NewPasswordEntry, "Please enter new password");
            Validator.AddRequiredRule(() => ConfirmPasswordEntry, "Please enter confirm password");
        }
        /// <summary>
        /// The patterns are unanchored, so each one asks whether any part of the text matches. For
        /// example, "abcDEF12" meets every test and has no symbol. ".{8,}" counts characters other
        /// than newline, and "[^a-zA-Z0-9]" treats spaces and accented letters such as é as
        /// symbols. Regex.IsMatch throws on null, so password must not be null.
        /// </summary>
        public void PasswordValidation(string password)
        {
            Regex hasNumber = new Regex(@"[0-9]+");
            Regex hasUpperChar = new Regex(@"[A-Z]+");
            Regex hasMiniMaxChars = new Regex(@".{8,}");
            Regex hasLowerChar = new Regex(@"[a-z]+");
            Regex hasSymbols = new Regex(@"[^a-zA-Z0-9]+");

            isUpperCaseValidated = hasUpperChar.IsMatch(password);
            isLowerCaseValidated = hasLowerChar.IsMatch(password);
            isNumberValidated = hasNumber.IsMatch(password);
            isHasMinimum8Chars = hasMiniMaxChars.IsMatch(password);
            isSpecialChar = hasSymbols.IsMatch(password);

            // Each block below sets the met and unmet flags of one test to opposite values, so the
            // view shows exactly one of the two indicators.
            if (isUpperCaseValidated)
            {
                IsUpperCaseVisibility = true;
                IsNotUpperCaseVisibility = false;
                isUpperCaseValidated = true;
            }
            else
            {
                IsUpperCaseVisibility = false;
                IsNotUpperCaseVisibility = true;
                isUpperCaseValidated = false;
            }

            if (isLowerCaseValidated)
            {
                IsLowerCaseVisibility = true;
                IsNotLowerCaseVisibility = false;
                isLowerCaseValidated = true;
            }
            else
            {
                IsLowerCaseVisibility = false;
                IsNotLowerCaseVisibility = true;
                isLowerCaseValidated = false;
            }

            if (isNumberValidated)
            {
                IsNumberVisibility = true;
                IsNotNumberVisibility = false;
                isNumberValidated = true;
            }
            else
            {
                IsNumberVisibility = false;
                IsNotNumberVisibility = true;
                isNumberValidated = false;
            }

            if (isHasMinimum8Chars)
            {
                IsMoreThan8CharsVisibility = true;
                IsNotMoreThan8CharsVisibility = false;
                isHasMinimum8Chars = true;
            }
            else
            {
                IsMoreThan8CharsVisibility = false;
                IsNotMoreThan8CharsVisibility = true;
                isHasMinimum8Chars = false;
            }

            if (isSpecialChar)
            {
                IsSpecialCharacter = true;
                IsNotSpecialCharacter = false;
                isSpecialChar = true;
            }
            else
            {
                IsSpecialCharacter = false;
                IsNotSpecialCharacter = true;
                isSpecialChar = false;
            }

        }

        /// <summary>
        /// The tuple order (user id, session id, code) matches the tuple that
        /// ResetPasswordOtpViewModel builds from its verified request.
        /// </summary>
        public override void Prepare(Tuple<string, string, string> parameter)
        {
            UserId = parameter.Item1;
            SessionId = parameter.Item2;
            Otp = parameter.Item3;
        }

        /// <summary>
        /// Task.Delay(0) completes at once. The message carries this view model, so a subscriber
        /// can read ErrorMessage and IsRequestSuccessful from it.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(0);

            _messenger.Publish(new RefreshSetNewPasswordView(this));
        }

        /// <summary>
        /// Only defers to the base, which is where ConfigureValidation registers the required
        /// rules.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        #endregion

    }
}
