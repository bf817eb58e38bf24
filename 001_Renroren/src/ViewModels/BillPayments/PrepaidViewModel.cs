/*
 * Manages the user's saved prepaid meters for the bill payment type stored in preferences. On
 * start it loads the description and the saved meter list from the bill payments manager. Adding a
 * meter checks the entered name and number, verifies the number and saves it as a biller, then
 * clears the cache and reloads the list. Paying picks a saved meter by index and verifies its
 * number again. On success it stores reference values in preferences and navigates to
 * PrepaidServiceAmountPayViewModel with the meter and consumer details. IsBusy brackets each
 * remote call and is reset in finally blocks.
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
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Renroren.ViewModels.BillPayments
{
    public class PrepaidViewModel : BaseValidationViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserSettings _storedUserDetails;
        private readonly IBillPaymentsManager _billPaymentsManager;
        private IMvxMessenger _messenger;
        public string _MeterName;
        public string _MeterNumber;
        private ObservableCollection<VerifyResponseData> _MeterList;
        private string _DescriptionTxt;
        private IMvxAsyncCommand<int> _PayBillCommand;
        private IMvxAsyncCommand _AddMeterCommand;
        /// <summary>
        /// The payment type and uid are read from preferences once, when the instance is built.
        /// Every request here uses these values even if the stored ones change later.
        /// </summary>
        private string billPaymentType = Preferences.Get("billpaymenttype", string.Empty);
        private string uid = Preferences.Get("uid", string.Empty);

        public PrepaidViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IBillPaymentsManager billPaymentsManager,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _storedUserDetails = userSettings;
            _billPaymentsManager = billPaymentsManager;
            _messenger = messenger;
        }

        public string MeterName
        {
            get { return _MeterName; }
            set
            {
                _MeterName = value;
                RaisePropertyChanged(nameof(MeterName));
            }
        }

        public string MeterNumber
        {
            get { return _MeterNumber; }
            set
            {
                _MeterNumber = value;
                RaisePropertyChanged(nameof(MeterNumber));
            }
        }

        /// <summary>
        /// The getter creates an empty collection on first read, so bindings never see null. The
        /// setter swaps in a whole new collection, which FetchServiceByTypeAsync does after a
        /// successful load.
        /// </summary>
        public ObservableCollection<VerifyResponseData> MeterList
        {
            get { return _MeterList ?? (_MeterList = new ObservableCollection<VerifyResponseData>()); }

            set
            {
                _MeterList = value;
                RaisePropertyChanged(nameof(MeterList));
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

        /// <summary>
        /// Takes the tapped row's index into MeterList as its parameter.
        /// </summary>
        public IMvxAsyncCommand<int> PayBillCommand
        {
            get
            {
                _PayBillCommand = _PayBillCommand ?? new MvxAsyncCommand<int>(PayBillsAsync);
                return _PayBillCommand;
            }
        }

        public IMvxAsyncCommand AddMeterCommand
        {
            get
            {
                _AddMeterCommand = _AddMeterCommand ?? new MvxAsyncCommand(AddMeterAsync);
                return _AddMeterCommand;
            }
        }

        public override string AnalyticsPageTitle => "Bills & Prepaid Services";

        /// <summary>
        /// Clears the stored biller name and number before loading. base.Start runs only after the
        /// awaited fetch has completed.
        /// </summary>
        public override async void Start()
        {
            PushNotificationTempDatabase.ClearBillerNameAndNumber();
            await FetchServiceByTypeAsync();
            base.Start();
        }

        public override void Prepare(object parameter)
        {
        }

        protected override void ConfigureValidation()
        {
            // These rules gate only AddMeterAsync. Paying a saved meter does not check the entry
            // fields.
            Validator.AddRequiredRule(() => MeterName, "Please enter meter name");
            Validator.AddRequiredRule(() => MeterNumber, "Please enter meter number");
        }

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
                IsBusy = false;
                // Success needs Code "Success" and Status "SUCCESS" exactly. Otherwise the cache
                // is cleared and a generic error is shown.
                if (response != null && response.Code == "Success" && response.Status == "SUCCESS")
                {
                    if (response.DescriptionTxt != null)
                    {
                        DescriptionTxt = response.DescriptionTxt;
                    }
                    else
                    {
                        DescriptionTxt = "Purchase prepaid electricity, water or gas and earn ClubCard Points on your purchase!";
                    }

                    // A null list leaves the current MeterList in place, so the meters shown
                    // before remain.
                    if (response.UserSavedBillerDetailsList != null)
                    {
                        MeterList = response.UserSavedBillerDetailsList;
                    }

                    await RefreshViewAsync();
                }
                else
                {
                    await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotConnectedException)
            {
                // A connectivity failure only shows the warning and leaves the cached bill payment
                // data in place.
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
        /// Adding a meter takes two remote steps: this method verifies the entered number, then
        /// LoadDataAsync saves it. A null verify reply stops with a generic error.
        /// </summary>
        private async Task AddMeterAsync()
        {
            if (Validate())
            {
                try
                {
                    IsBusy = true;
                    var request = new VerifyUtilityDetailsRequest
                    {
                        DataRequest = new VerifyRequestData
                        {
                            MeterNumber = MeterNumber,
                            UtilityType = billPaymentType
                        }
                    };

                    var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, MeterNumber);
                    IsBusy = false;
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
        /// Saves the verified meter unless the reply message is exactly "Service request failed" or
        /// Code is not "Success". In that case the reply's message becomes the error text.
        /// </summary>
        private async Task LoadDataAsync(VerifyUtilityDetailsResponse response)
        {
            try
            {
                if (response.DataResponse.UtilityResponseMessage != "Service request failed" && response.Code == "Success")
                {
                    // Busy is set again because AddMeterAsync cleared it when the verify call
                    // returned.
                    IsBusy = true;
                    // The save request pairs the user's email with the entered name as the biller
                    // name, the meter number and the current payment type.
                    var request = new SaveBillRequest
                    {
                        UserEmail = _storedUserDetails.EmailAddress,
                        SaveDataRequest = new SaveBillerData
                        {
                            UtilityType = billPaymentType,
                            BillerName = MeterName,
                            MeterNumber = MeterNumber
                        }
                    };

                    var saveResponse = await _billPaymentsManager?.SaveBillDetailsAsync(request);
                    IsBusy = false;
                    if (saveResponse.Code == "Success")
                    {
                        // After a successful save, the cached bill payment data is dropped and the
                        // list is fetched again, so MeterList then holds the server's copy,
                        // including the new meter.
                        await PushNotificationTempDatabase.ClearBillPaymentCachedAsync().ConfigureAwait(false);
                        await FetchServiceByTypeAsync();
                        await RefreshViewAsync();
                        // The entries are cleared last, after the reload, and only on success, so
                        // a failed save keeps what the user typed.
                        MeterNumber = string.Empty;
                        MeterName = string.Empty;
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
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
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Waits one second, then publishes a RefreshAddMeterView message with this view model as
        /// sender.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshAddMeterView(this));
        }

        /// <summary>
        /// Uses the saved meter's BillerDetails as the meter number. An index outside MeterList
        /// throws and ends in the generic error, and a null BillerDetails shows "Invalid Meter
        /// Number".
        /// </summary>
        private async Task PayBillsAsync(int selectedItem)
        {
            try
            {
                IsBusy = true;
                VerifyUtilityDetailsRequest request = new VerifyUtilityDetailsRequest();
                request.DataRequest = new VerifyRequestData { MeterNumber = MeterList[selectedItem].BillerDetails, UtilityType = billPaymentType };

                if (request.DataRequest.MeterNumber != null)
                {
                    var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, MeterList[selectedItem].BillerDetails);
                    IsBusy = false;
                    // Here success means Code "Success" plus the exact message "Request
                    // successfully processed", which is not the text the traffic fine flow checks
                    // for.
                    if (response.Code == "Success" && response.DataResponse.UtilityResponseMessage == "Request successfully processed")
                    {
                        // The display name comes from the saved list entry, while the meter number
                        // and the consumer and receiver fields come from the new verify reply.
                        // PrepaidServiceAmountPayViewModel.Prepare reads the name and meter number
                        // from this object.
                        VerifyResponseData result = new VerifyResponseData
                        {
                            BillerCustomName = MeterList[selectedItem].BillerCustomName,
                            MeterNumber = response.DataResponse.MeterNumber,
                            CosumerAddress = response.DataResponse.CosumerAddress,
                            CosumerName = response.DataResponse.CosumerName,
                            ReceiverName = response.DataResponse.ReceiverName,
                            ReceiverID = response.DataResponse.ReceiverID,
                        };
                        // Four preference keys are overwritten with this meter's values before
                        // navigating.
                        Preferences.Set("billername", MeterList[selectedItem].BillerCustomName);
                        Preferences.Set("meternumber", response.DataResponse.MeterNumber);
                        Preferences.Set("uireferencenumber", response.DataResponse.UIReferenceNumber);
                        Preferences.Set("receiverID", response.DataResponse.ReceiverID);
                        await _navigationService.Navigate<PrepaidServiceAmountPayViewModel, VerifyResponseData>(result);
                    }
                    else
                    {
                        ShowError("Technical error", response.DataResponse.UtilityResponseMessage);
                    }
                }
                else
                {
                    ShowError("Technical error", "Invalid Meter Number");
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
}
