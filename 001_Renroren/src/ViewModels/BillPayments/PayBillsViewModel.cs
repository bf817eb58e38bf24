/*
 * Lets the user pick a saved biller or type a number, checks it through IBillPaymentsManager, and
 * moves on to VerifyBillViewModel when the biller is payable. The service type and uid come from
 * Preferences when the view model is constructed, so they hold whatever the previous page wrote
 * just before navigating here. Start clears stored biller name and number, then loads the
 * service's image, description and saved billers. VerifyBillAsync (typed number) and
 * BillDetailsAsync (saved entry) send the same request shape. On a payable result, both store
 * biller name, number and UI reference number in Preferences before navigating.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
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
using Xamarin.Essentials;

namespace Renroren.ViewModels.BillPayments
{
    public class PayBillsViewModel : BaseValidationViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IBillPaymentsManager _billPaymentsManager;
        private readonly IUserSettings _storedUserDetails;
        private IMvxMessenger _messenger;
        /// <summary>
        /// Bound to the number entry; it must be non-empty to pass validation, and it is cleared
        /// after a payable verification.
        /// </summary>
        private string _EasyPayEntry;
        /// <summary>
        /// Saved billers offered for selection; BillDetailsAsync indexes into it by position.
        /// </summary>
        private ObservableCollection<VerifyResponseData> _BillList;
        private string _DescriptionTxt;
        private string _ImageUrl;

        public PayBillsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IAuthenticationManager authenticationManager, IEventLogger eventLogger, IMvxMessenger messenger, IBillPaymentsManager billPaymentsManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _billPaymentsManager = billPaymentsManager;
            _storedUserDetails = userSettings;
            _messenger = messenger;
        }

        public string EasyPayEntry
        {
            get => _EasyPayEntry;
            set
            {
                _EasyPayEntry = value;
                RaisePropertyChanged(() => EasyPayEntry);
            }
        }
        public ObservableCollection<VerifyResponseData> BillList
        {
            // Created empty on first read, so BillDetailsAsync and the view never see null before
            // the fetch finishes.
            get => _BillList ?? (_BillList = new ObservableCollection<VerifyResponseData>());
            set
            {
                _BillList = value;
                RaisePropertyChanged(() => BillList);
            }
        }
        public string DescriptionTxt
        {
            get => _DescriptionTxt;
            set
            {
                _DescriptionTxt = value;
                RaisePropertyChanged(() => DescriptionTxt);
            }
        }
        public string ImageUrl
        {
            get => _ImageUrl;
            set
            {
                _ImageUrl = value;
                RaisePropertyChanged(() => ImageUrl);
            }
        }
        private IMvxAsyncCommand _VerifyBillCommand;
        public IMvxAsyncCommand VerifyBillCommand => _VerifyBillCommand ?? (_VerifyBillCommand = new MvxAsyncCommand(VerifyBillAsync));
        /// <summary>
        /// Field initializers run at construction, before Start, so this is the value written to
        /// Preferences just before navigation here, or string.Empty if the key was never set.
        /// </summary>
        private string billPaymentType = Preferences.Get("billpaymenttype", string.Empty);
        /// <summary>
        /// Read the same way as billPaymentType and sent with the service request.
        /// </summary>
        private string uid = Preferences.Get("uid", string.Empty);
        public override string AnalyticsPageTitle { get; } = "Pay Bills";
        /// <summary>
        /// async void override: stored biller name and number are cleared, then the fetch is
        /// awaited, and base.Start runs only after the fetch has finished or failed.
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
            // VerifyBillAsync calls Validate(), so an empty EasyPayEntry stops it before any
            // request is sent.
            Validator.AddRequiredRule(() => EasyPayEntry, "Please enter EasyPay name");
        }

        /// <summary>
        /// Fetches the service details for billPaymentType and uid. A non-SUCCESS status clears the
        /// cached bill-payment data without any dialog, while an exception clears it and shows a
        /// technical error.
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
                IsBusy = false;
                if (response != null && response?.Status == "SUCCESS")
                {
                    ImageUrl = response.ImageUrl;
                    if (!string.IsNullOrEmpty(response.DescriptionTxt))
                    {
                        DescriptionTxt = response.DescriptionTxt;
                    }
                    else
                    {
                        // Fallback text used when the service returns a null or empty description.
                        DescriptionTxt = "Use your EasyPay number prinited on your bill. It starts with a 9.";
                    }
                    // A null saved-biller list keeps the current BillList, which on first load is
                    // the empty collection made by the getter.
                    if (response.UserSavedBillerDetailsList != null)
                    {
                        BillList = response.UserSavedBillerDetailsList;
                    }
                    // The refresh message is published only on the success path.
                    await RefreshViewAsync();
                }
                else
                {
                    await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                }
            }
            catch (NotConnectedException)
            {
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
        /// Does nothing when validation fails. Otherwise it checks the typed number against the
        /// current billPaymentType; a null response shows a technical error, and any other response
        /// is judged by LoadDataAsync.
        /// </summary>
        private async Task VerifyBillAsync()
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
                            EasypayNumber = EasyPayEntry,
                            UtilityType = billPaymentType
                        }
                    };

                    // EasyPayEntry goes both inside the request body and as the separate second
                    // argument.
                    var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, EasyPayEntry);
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
        /// Decides from DataResponse. A null UtilityBiller shows the server's
        /// UtilityResponseMessage, a known biller that is not payable gets a fixed message, and a
        /// payable one leads to navigation. A null DataResponse throws and ends in the generic
        /// error.
        /// </summary>
        private async Task LoadDataAsync(VerifyUtilityDetailsResponse response)
        {
            try
            {
                if(response.DataResponse.UtilityBiller != null)
                {
                    if(response.DataResponse.UtilityBillerPayable)
                    {
                        // Only number, biller and MinAmount travel as the navigation parameter;
                        // the UI reference number is passed through Preferences instead.
                        var responseObj = new VerifyResponseData
                        {
                            EasypayNumber = response.DataResponse.EasypayNumber,
                            UtilityBiller = response.DataResponse.UtilityBiller,
                            MinAmount = response.DataResponse.MinAmount
                        };
                        // Clears the entry so the field is empty if this page is shown again.
                        EasyPayEntry = string.Empty;
                        Preferences.Set("billername", response.DataResponse.UtilityBiller);
                        Preferences.Set("billnumber", response.DataResponse.EasypayNumber);
                        Preferences.Set("uireferencenumber", response.DataResponse.UIReferenceNumber);
                        await _navigationService.Navigate<VerifyBillViewModel, VerifyResponseData>(responseObj);
                    }
                    else
                    {
                        ShowError("Technical error", "EasyPay Number is not payable");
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
        /// Activity Refresh
        public async Task RefreshViewAsync()
        {
            // Waits one second, then publishes RefreshBillView so subscribers pick up the newly
            // set ImageUrl, DescriptionTxt and BillList.
            await Task.Delay(1000);
            _messenger.Publish(new RefreshBillView(this));
        }

        public IMvxAsyncCommand<int> _BillDetailsCommand;
        public IMvxAsyncCommand<int> BillDetailsCommand => _BillDetailsCommand ?? (_BillDetailsCommand = new MvxAsyncCommand<int>(BillDetailsAsync));

        /// <summary>
        /// selectedItem indexes BillList, and that entry's BillerDetails is the number checked. A
        /// null BillerDetails skips the call and shows "Invalid Easypay Number", and an index
        /// outside the list throws and ends in the generic error.
        /// </summary>
        private async Task BillDetailsAsync(int selectedItem)
        {

            try
            {
                IsBusy = true;

                var request = new VerifyUtilityDetailsRequest
                {
                    DataRequest = new VerifyRequestData
                    {
                        EasypayNumber = BillList[selectedItem].BillerDetails,
                        UtilityType = billPaymentType
                    }
                };
                if(request.DataRequest.EasypayNumber != null)
                {
                    var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, BillList[selectedItem].BillerDetails);
                    IsBusy = false;
                    // Same payable checks as LoadDataAsync, but EasyPayEntry is left as it is
                    // because the number came from the saved list.
                    if (response.DataResponse.UtilityBiller != null)
                    {
                        if (response.DataResponse.UtilityBillerPayable)
                        {
                            var responseObj = new VerifyResponseData
                            {
                                EasypayNumber = response.DataResponse.EasypayNumber,
                                UtilityBiller = response.DataResponse.UtilityBiller,
                                MinAmount = response.DataResponse.MinAmount
                            };
                            Preferences.Set("billername", response.DataResponse.UtilityBiller);
                            Preferences.Set("billnumber", response.DataResponse.EasypayNumber);
                            Preferences.Set("uireferencenumber", response.DataResponse.UIReferenceNumber);
                            await _navigationService.Navigate<VerifyBillViewModel, VerifyResponseData>(responseObj);
                        }
                        else
                        {
                            ShowError("Technical error", "EasyPay Number is not payable");
                        }
                    }
                    else
                    {
                        ShowError("Technical error", response.DataResponse.UtilityResponseMessage);
                    }
                }   
                else
                {
                    ShowError("Technical error", "Invalid Easypay Number");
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
