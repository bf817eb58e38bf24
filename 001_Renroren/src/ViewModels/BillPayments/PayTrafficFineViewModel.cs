/*
 * Runs the traffic fine screen for the bill payment type stored in preferences. On start it clears
 * the stored biller name and number, loads the description, note and image for that type, and then
 * publishes a refresh message. The user enters a fine number and a name. The verify command checks
 * both and sends the number to the bill payments manager. When the reply reports a payable fine,
 * it stores reference values in preferences and navigates to PayTrafficFinesDetailViewModel with
 * the copied details and the number. IsBusy is raised around each remote call and reset in finally
 * blocks, and failures become error dialogs or a not-connected warning.
 */
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.BillPayment;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Renroren.ViewModels.BillPayments
{
    /// <summary>
    /// The object navigation parameter is not used, since Prepare is empty, and ConfigureValidation
    /// supplies the validation rules.
    /// </summary>
    public class PayTrafficFineViewModel : BaseValidationViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserSettings _storedUserDetails;
        private readonly IBillPaymentsManager _billPaymentsManager;
        private IMvxMessenger _messenger;
        private string _TrafficFineNumber;
        private string _TrafficFineName;
        private string _DescriptionTxt;
        private string _ImageUrl;
        private string _NoteTxt;
        private IMvxAsyncCommand _VerifyFineCommand;
        /// <summary>
        /// Read from Xamarin.Essentials preferences once, when the instance is created, and empty
        /// if the key is absent. It selects the service type for both the description fetch and the
        /// fine verification, so this instance never sees a later change to the stored value.
        /// </summary>
        private string billPaymentType = Preferences.Get("billpaymenttype", string.Empty);
        /// <summary>
        /// Also read once at construction, and sent only in the service request built by
        /// FetchServiceByTypeAsync.
        /// </summary>
        private string uid = Preferences.Get("uid", string.Empty);

        public PayTrafficFineViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IMvxMessenger messenger,
            IBillPaymentsManager billPaymentsManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _storedUserDetails = userSettings;
            _billPaymentsManager = billPaymentsManager;
            _messenger = messenger;
        }

        public string TrafficFineNumber
        {
            get { return _TrafficFineNumber; }
            set
            {
                _TrafficFineNumber = value;
                RaisePropertyChanged(nameof(TrafficFineNumber));
            }
        }

        public string TrafficFineName
        {
            get { return _TrafficFineName; }
            set
            {
                _TrafficFineName = value;
                RaisePropertyChanged(nameof(TrafficFineName));
            }
        }

        public string DescriptionTxt
        {
            get { return _DescriptionTxt; }
            set
            {
                _DescriptionTxt = value;
                RaisePropertyChanged(nameof(DescriptionTxt));
            }
        }

        public string ImageUrl
        {
            get { return _ImageUrl; }
            set
            {
                _ImageUrl = value;
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        public string NoteTxt
        {
            get { return _NoteTxt; }
            set
            {
                _NoteTxt = value;
                RaisePropertyChanged(nameof(NoteTxt));
            }
        }

        public IMvxAsyncCommand VerifyFineCommand
        {
            get
            {
                _VerifyFineCommand = _VerifyFineCommand ?? new MvxAsyncCommand(VerifyFineAsync);
                return _VerifyFineCommand;
            }
        }

        public override string AnalyticsPageTitle => "Pay Bills";

        /// <summary>
        /// Clears the stored biller name and number, then awaits the service fetch, so base.Start
        /// runs only after that fetch has completed.
        /// </summary>
        public override async void Start()
        {
            PushNotificationTempDatabase.ClearBillerNameAndNumber();
            await FetchServiceByTypeAsync();
            base.Start();
        }

        protected override void ConfigureValidation()
        {
            // Both fields must be non-empty for VerifyFineAsync to send anything. The name is
            // never sent for verification and is only stored later as the biller name.
            Validator.AddRequiredRule(() => TrafficFineNumber, "Please enter EasyPay or Traffic number");
            Validator.AddRequiredRule(() => TrafficFineName, "Please enter EasyPay or Traffic name");
        }

        public override void Prepare(object parameter)
        {
        }

        /// <summary>
        /// Waits one second, then publishes a RefreshTrafficFine message with this view model as
        /// sender. It runs after the description, note and image have been set.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshTrafficFine(this));
        }

        /// <summary>
        /// A response counts as successful only when Code is exactly "Success" and Status is
        /// exactly "SUCCESS". Any other response, including null, takes the cache-clearing branch.
        /// </summary>
        private async Task FetchServiceByTypeAsync()
        {
            try
            {
                IsBusy = true;
                var request = new GetServiceRequest
                {
                    Email = _storedUserDetails.EmailAddress,
                    ServiceType = billPaymentType,
                    Uid = uid
                };
                var response = await _billPaymentsManager?.FetchServiceByTypeAsync(request, billPaymentType);
                // Busy ends here, before the one-second refresh delay. The finally block repeats
                // it for the exception paths.
                IsBusy = false;
                if (response != null && response.Code == "Success" && response.Status == "SUCCESS")
                {
                    ImageUrl = response.ImageUrl;

                    // Only null falls back to the built-in text, so an empty string from the
                    // server is shown as is. The note below follows the same rule.
                    if (response.DescriptionTxt != null)
                    {
                        DescriptionTxt = response.DescriptionTxt;
                    }
                    else
                    {
                        DescriptionTxt = "Use your EasyPay number or notice number printed on your fine.";
                    }

                    if (response.NoteTxt != null)
                    {
                        NoteTxt = response.NoteTxt;
                    }
                    else
                    {
                        NoteTxt = "Only a limited amount of traffic authorities are supported at this time. " +
                                "If no fines are returned, it may mean that..rest of the disclaimer her...";
                    }

                    await RefreshViewAsync();
                }
                else
                {
                    // An unsuccessful reply clears the cached bill payment data without showing
                    // any message, unlike the general exception path below.
                    await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                }
            }
            catch (NotConnectedException)
            {
                // A connectivity failure only shows the warning and, unlike other exceptions,
                // leaves the cached bill payment data in place.
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns without any request when either validation rule fails.
        /// </summary>
        private async Task VerifyFineAsync()
        {
            if (Validate())
            {
                try
                {
                    IsBusy = true;
                    // Only the fine number and the payment type go into the request, and the
                    // number is also passed separately to the manager.
                    var request = new VerifyUtilityDetailsRequest
                    {
                        DataRequest = new VerifyRequestData
                        {
                            NoticeNumber = TrafficFineNumber,
                            UtilityType = billPaymentType
                        }
                    };
                    var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, TrafficFineNumber);
                    IsBusy = false;
                    // A null reply gets a generic error. Any other reply goes to LoadDataAsync,
                    // which decides whether the fine is payable.
                    if (response != null)
                    {
                        await LoadDataAsync(response);
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
                    }
                }
                catch (NotConnectedException)
                {
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    ShowError("Technical error", "Please try again later.");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Accepts the fine only when UtilityResponseMessage is exactly "Successful" and
        /// UtilityBillerPayable equals true. Any other message is shown as the error text itself,
        /// and a fine that is not payable gets a fixed message.
        /// </summary>
        private async Task LoadDataAsync(VerifyUtilityDetailsResponse response)
        {
            try
            {
                if (response.DataResponse.UtilityResponseMessage == "Successful")
                {
                    if (response.DataResponse.UtilityBillerPayable == true)
                    {
                        // The detail page receives a new VerifyResponseData filled field by field
                        // from the response, not the response object itself.
                        VerifyResponseData result = new VerifyResponseData();
                        result.UIReferenceNumber = response.DataResponse.UIReferenceNumber;
                        result.CorrectAmount = response.DataResponse.CorrectAmount;
                        result.DueDate = response.DataResponse.DueDate;
                        result.LacID = response.DataResponse.LacID;
                        result.LacReference = response.DataResponse.LacReference;
                        result.OffenceDate = response.DataResponse.OffenceDate;
                        result.OffenceStatus = response.DataResponse.OffenceStatus;
                        result.OffenceType = response.DataResponse.OffenceType;
                        result.TransType = response.DataResponse.TransType;
                        result.UtilityBiller = response.DataResponse.UtilityBiller;
                        result.UtilityBillerPayable = response.DataResponse.UtilityBillerPayable;
                        result.UtilityResponseCode = response.DataResponse.UtilityResponseCode;
                        result.UtilityResponseMessage = response.DataResponse.UtilityResponseMessage;
                        result.VehicleRegistrationNumber = response.DataResponse.VehicleRegistrationNumber;

                        // Stores the biller name, reference number and notice number under fixed
                        // preference keys, and each write replaces any earlier value for its key.
                        Preferences.Set("billername", TrafficFineName);
                        Preferences.Set("uireferencenumber", response.DataResponse.UIReferenceNumber);
                        Preferences.Set("noticeNumber", TrafficFineNumber);

                        // The entered fine number travels as the tuple's second item, next to the
                        // details.
                        var param = new Tuple<VerifyResponseData, string>(result, TrafficFineNumber);
                        await _navigationService.Navigate<PayTrafficFinesDetailViewModel, Tuple<VerifyResponseData, string>>(param);
                        // The inputs are cleared only after the navigation task completes, so the
                        // form is empty when the user comes back. Every failure path keeps what
                        // was typed.
                        TrafficFineNumber = string.Empty;
                        TrafficFineName = string.Empty;
                    }
                    else
                    {
                        ShowError("Technical error", "Notice Number / EasyPay Number is not payable");
                    }
                }
                else
                {
                    ShowError("Technical error", response.DataResponse.UtilityResponseMessage);
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                // Any other exception reuses the response's own message as the error text.
                ShowError("Technical error", response.DataResponse.UtilityResponseMessage);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
