/*
 * First step of a password reset. It takes a username that must be an ID number or pass the
 * username format check, and asks the authentication manager for reset details under a newly
 * generated session id. On code "0", it passes the username, the returned Id, the returned mobile
 * number and the session id to ResetPasswordOtpViewModel. Other codes open the error page or set
 * ErrorMessage and publish a refresh message.
 */
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.AppOnlyDeals;
using Renroren.Validators;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Renroren.ViewModels
{
    public class ResetPasswordViewModel : BaseValidationViewModel<object>
    {
        #region Private Data Members

        private IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Plain fields with no change notification; the view reads them after RefreshViewAsync
        /// publishes its message.
        /// </summary>
        public string ErrorMessage;
        public bool IsRequestSuccessful;

        string _username;
        IMvxAsyncCommand _SubmitCommand;

        #endregion

        #region Public Properties

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Reset Password";
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                SetProperty(ref _username, value);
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

        private async Task SubmitAsync()
        {
            // Validate runs both Username rules; if either fails, Errors is replaced and no
            // request is sent.
            if (Validate())
            {
                try
                {
                    IsBusy = true;

                    var request = new ResetPasswordNewRequest
                    {
                        Id = Username,
                        SessionId = PushNotificationTempDatabase.GenerateUUID()

                    };

                    var response = await _authenticationManager.ResetPasswordDetailsAsync(request).ConfigureAwait(false);

                    var responseCode = response.ResponseCode;
                    var ErrorTitle = response.ErrorTitle;
                    var Message = response.Message;

                    IsBusy = false;

                    // DetailsData is read only in this branch; every other code skips it.
                    if (responseCode == "0")
                    {
                        IsRequestSuccessful = true;

                        var Id = response.DetailsData.Id;
                        var PhoneNumber = response.DetailsData.Mobile;
                       
                        // The order (username, returned Id, phone, session id) matches Item1 to
                        // Item4 as ResetPasswordOtpViewModel.Prepare reads them.
                        Tuple<string, string, string, string> Details = new Tuple<string, string, string, string>(Username,Id,PhoneNumber,request.SessionId);
                        
                        await _navigationService.Navigate<ResetPasswordOtpViewModel, Tuple<string, string, string,string>>(Details);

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
                    else if (responseCode == "333")
                    {
                        ErrorMessage = response.Message;

                        await RefreshViewAsync();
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

            }
        }

        #endregion

        #region Construction

        public ResetPasswordViewModel(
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
            // Both rules apply to Username: the first rejects an empty value, the second passes
            // when either IdNumberValidator or UsernameValidator accepts the text.
            Validator.AddRequiredRule(() => Username, "Please enter email or ClubCard no. or ID No.");
            Validator.AddRule(() => Username, () => RuleResult.Assert(IdNumberValidator.IsValid(Username) || UsernameValidator.FormatIsValid(Username), "Please check email or ClubCard no. or ID No."));
        }

        /// <summary>
        /// This first screen needs no input, so the parameter is ignored.
        /// </summary>
        public override void Prepare(object parameter)
        {
            
        }

        public async Task RefreshViewAsync()
        {
            await Task.Delay(0);

            // The message carries this view model, so a subscriber can read ErrorMessage and
            // IsRequestSuccessful from it.
            _messenger.Publish(new RefreshResetPasswordView(this));
        }

        public override void Start()
        {
            base.Start();
        }

        #endregion
    }
}
