/*
 * Middle step of a password reset. It receives a username, two display values and a session id,
 * then verifies a six-character one-time code or asks for a new one. Both calls reuse the session
 * id created on the first screen. When the code is accepted, the user id, session id and code go
 * on to ResetPasswordNewPasswordViewModel. Other response codes set ErrorMessage and publish a
 * refresh message, open the error page, or close this screen.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using System;
using System.Linq.Expressions;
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
    public  class ResetPasswordOtpViewModel : BaseValidationViewModel<Tuple<string, string, string, string>>
    {
        #region Private Data Members

        private IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Set in Prepare and sent as the request Id in both the resend and the submit calls.
        /// </summary>
        private string UserName;
        /// <summary>
        /// Plain fields with no change notification; the view can read them after RefreshViewAsync
        /// publishes.
        /// </summary>
        public string ErrorMessage;
        public bool IsRequestSuccessful;

        string _UserEmail;
        string  _UserPhoneNumber;

        private string _SessionId;

        string _OtpEntry;
        IMvxAsyncCommand _SubmitCommand;
        IMvxCommand _ResetPasswordAgainCommand;
        IMvxCommand _ContactUsCommand;
        IMvxAsyncCommand _ResendOtpCommand;

        #endregion

        #region Public Properties

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Reset Password";
            }
        }

        public string UserEmail
        {
            get
            {
                return _UserEmail;

            }
            set {
                _UserEmail = value;

                RaisePropertyChanged(() => UserEmail);
            }
        }

        public string UserPhoneNumber
        {
            get
            {
                return _UserPhoneNumber;
            }
            set
            {
                _UserPhoneNumber = value;

                RaisePropertyChanged(() => UserPhoneNumber);
            }
        }

        /// <summary>
        /// No change notification is raised. The value comes from Prepare, and both calls reuse it
        /// so the server sees a single session.
        /// </summary>
        public string SessionId
        {
            get { return _SessionId; }
            set
            {
                _SessionId = value;
            }
        }

        public string OtpEntry
        {
            get
            {
                return _OtpEntry;
            }
            set
            {
                _OtpEntry = value;

                RaisePropertyChanged(() => OtpEntry);
            }
        }
        public IMvxAsyncCommand SubmitCommand
        {
            get
            {
                return _SubmitCommand ??
                    (_SubmitCommand = new MvxAsyncCommand(SubmitAsync));
            }
        }

        public IMvxCommand ResetPasswordAgainCommand
        {
            get
            {
                return _ResetPasswordAgainCommand ??
                    (_ResetPasswordAgainCommand = new MvxCommand(() =>
                    {
                        // Closes only this view model; the screen that navigated here handles
                        // whatever is shown next.
                        _navigationService.Close(this);
                    }));
            }
        }

        public IMvxCommand ContactUsCommand
        {
            get
            {
                return _ContactUsCommand ??
                    (_ContactUsCommand = new MvxCommand(() =>
                    {
                        _navigationService.Navigate<ContactDetailsViewModel>();
                    }));
            }
        }

        public IMvxAsyncCommand ResendOtpCommand
        {
            get
            {
                return _ResendOtpCommand ??
                    (_ResendOtpCommand = new MvxAsyncCommand(ResendOTP));
            }
        }

        /// <summary>
        /// Sends the same details request used on the first screen with the stored session id.
        /// Unlike SubmitAsync, IsBusy stays true until the finally block.
        /// </summary>
        private async Task ResendOTP()
        {
            try
            {
                IsBusy = true;

                var request = new ResetPasswordNewRequest
                {
                    Id = UserName,
                    SessionId = SessionId
                };

                var response = await _authenticationManager.ResetPasswordDetailsAsync(request).ConfigureAwait(false);

                var responseCode = response.ResponseCode;
                var ErrorTitle = response.ErrorTitle;
             

                // Code "0" confirms a new code was issued. "999" opens the error page without
                // changing IsRequestSuccessful. "444" records a failure. "333" shows its message
                // and closes this screen after two seconds. "555" shows a message only. Any other
                // code has no visible effect.
                if (responseCode == "0")
                {
                    IsRequestSuccessful = true;
                    ErrorMessage = "A new OTP has been generated";
                    await RefreshViewAsync();
                }
                else if (responseCode == "999")
                {
                    await _navigationService.Navigate<ResetPasswordErrorViewModel>();

                }
                else if (responseCode == "444")
                {
                    IsRequestSuccessful = false;
                    ErrorMessage = response.Message;
                    await RefreshViewAsync();
                }
                else if (responseCode == "333")
                {
                    ErrorMessage = response.Message;
                    await RefreshViewAsync();

                    await Task.Delay(2000);

                    await _navigationService.Close(this);
                }
                else if (responseCode == "555")
                {
                    ErrorMessage = response.Message;
                    await RefreshViewAsync();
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
                IsBusy = false;
            }
            return;

        }

        private async Task SubmitAsync()
        {
            // Validate fails on an empty entry, so OtpEntry is non-null by the time its Length is
            // read below.
            if (Validate())
            {
                // Only the length is checked, so "12ab56" reaches the server while "12345" gets
                // "Invalid OTP".
                if(OtpEntry.Length == 6)
                {
                   
                    try
                    {
                        IsBusy = true;

                        var request = new ResetPasswordNewRequest
                        {
                            Id = UserName,
                            Otp = OtpEntry,
                            SessionId = SessionId
                        };

                        var response = await _authenticationManager.ResetPasswordOtpAsync(request).ConfigureAwait(false);

                        var responseCode = response.ResponseCode;
                        var ErrorTitle = response.ErrorTitle;

                        // Cleared before the branches run, so the next screen or error page opens
                        // with IsBusy already false; finally clears it again on exceptions.
                        IsBusy = false;

                        if (responseCode == "0")
                        {
                            // The order (id, session id, code) is what
                            // ResetPasswordNewPasswordViewModel.Prepare reads as Item1, Item2 and
                            // Item3.
                            var Taps = new Tuple<string, string, string>(request.Id, request.SessionId ,request.Otp);

                            await _navigationService.Navigate<ResetPasswordNewPasswordViewModel, Tuple<string, string, string>>(Taps);

                        }
                        else if (responseCode == "999")
                        {
                            IsRequestSuccessful = false;

                            await _navigationService.Navigate<ResetPasswordErrorViewModel>();

                        }
                        else if (responseCode == "444")
                        {
                            IsRequestSuccessful = false;
                            ErrorMessage = response.Message;

                            await RefreshViewAsync();

                        }
                        else if (responseCode == "111")
                        {
                            IsRequestSuccessful = false;
                            ErrorMessage = response.Message;

                            await RefreshViewAsync();

                        }
                        else if (responseCode == "222")
                        {
                            IsRequestSuccessful = false;
                            ErrorMessage = response.Message;

                            await RefreshViewAsync();

                        }
                        else if (responseCode == "333")
                        {
                            ErrorMessage = response.Message;

                            await RefreshViewAsync();

                            await Task.Delay(2000);

                            // Closing this screen after the two-second pause means another attempt
                            // starts from the previous screen.
                            await _navigationService.Close(this);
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
                        IsBusy = false;
                    }

                }
                else
                {
                    // Validate has just replaced Errors, so this is added to that fresh dictionary
                    // under the OtpEntry key.
                    Errors.Add(nameof(OtpEntry), new TValidationError { Message = "Invalid OTP"  });
                }
                

            }
        }

        #endregion

        #region Construction

        public ResetPasswordOtpViewModel(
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

        protected override void ConfigureValidation()
        {
            // Only presence is a rule; the six-character length is checked inside SubmitAsync.
            Validator.AddRequiredRule(() => OtpEntry, "Please enter OTP");
        }

        public async Task RefreshViewAsync()
        {
            await Task.Delay(0);

            _messenger.Publish(new RefreshResetPasswordOTPView(this));
        }

        /// <summary>
        /// ResetPasswordViewModel fills Item2 with the Id from its response, so that value is what
        /// lands in UserEmail.
        /// </summary>
        public override void Prepare(Tuple<string, string, string,string> parameter)
        {
            UserName = parameter.Item1;
            UserEmail = parameter.Item2;
            UserPhoneNumber = parameter.Item3;

            SessionId = parameter.Item4;
        }
        public override void Start()
        {
            base.Start();
        }

        #endregion
    }
}
