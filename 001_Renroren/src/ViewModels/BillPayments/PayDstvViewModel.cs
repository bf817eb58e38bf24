/*
 * Shows the user's saved billers for the bill payment type stored in Preferences, adds new
 * accounts after verifying them, and opens the detail page for a chosen saved entry. Start runs
 * FetchServiceByTypeAsync, which fills DstvList and DescriptionTxt from the server and then calls
 * RefreshViewAsync to publish a RefreshDstv message. AddAccountCommand first validates IDNumber
 * and then verifies the number. LoadDataAsync saves the number only when the biller is known and
 * payable, and then fetches the list again. DstvDetailsCommand takes a list index, verifies that
 * entry's stored number again, writes the result to Preferences and navigates with it. IsBusy is
 * set around each server call and is always cleared in a finally block.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Renroren.Constants;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.BillPayment;
using Renroren.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using Xamarin.Essentials;

namespace Renroren.ViewModels.BillPayments
{
    public class PayDstvViewModel : BaseValidationViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IBillPaymentsManager _billPaymentsManager;
        private readonly IUserSettings _storedUserDetails;
        private IMvxMessenger _messenger;
        private string _IDNumber;
        private ObservableCollection<VerifyResponseData> _DstvList;
        private string _DescriptionTxt;
        public IMvxAsyncCommand<int> _DstvDetailsCommand;
        private IMvxAsyncCommand _AddAccountCommand;
        /// <summary>
        /// Read once when the view model is built, and empty if the key was never set. It is sent
        /// as ServiceType and UtilityType in every request here, so a change to the preference
        /// after construction is not seen.
        /// </summary>
        string billPaymentType = Preferences.Get("billpaymenttype", string.Empty);
        /// <summary>
        /// Also read once at construction and sent only with the fetch request.
        /// </summary>
        string uid = Preferences.Get("uid", string.Empty);

        public PayDstvViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IAuthenticationManager authenticationManager, IEventLogger eventLogger, IMvxMessenger messenger, IBillPaymentsManager billPaymentsManager, IMvxNavigationService navigationService)
            : base(logProvider,userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _storedUserDetails = userSettings;
            _billPaymentsManager = billPaymentsManager;
            _messenger = messenger;
        }

        public string IDNumber
        {
            get => _IDNumber;
            set
            {
                _IDNumber = value;
                RaisePropertyChanged(nameof(IDNumber));
            }
        }
        public ObservableCollection<VerifyResponseData> DstvList
        {
            // Created empty on first read, so the view binding and the index lookups in
            // DstvDetailsAsync never get null before the fetch completes.
            get => _DstvList ?? (_DstvList = new ObservableCollection<VerifyResponseData>());
            set
            {
                _DstvList = value;
                RaisePropertyChanged(nameof(DstvList));
            }
        }
        public string DescriptionTxt
        {
            get => _DescriptionTxt;
            set
            {
                _DescriptionTxt = value;
                RaisePropertyChanged(nameof(DescriptionTxt));
            }
        }
        /// <summary>
        /// The command parameter is the index of the tapped row in DstvList.
        /// </summary>
        public IMvxAsyncCommand<int> DstvDetailsCommand => _DstvDetailsCommand ?? (_DstvDetailsCommand = new MvxAsyncCommand<int>(DstvDetailsAsync));
        public IMvxAsyncCommand AddAccountCommand => _AddAccountCommand ?? (_AddAccountCommand = new MvxAsyncCommand(AddAccountAsync));
        public override string AnalyticsPageTitle => "Bills & Prepaid Services";

        protected override void ConfigureValidation()
        {
            // Validate() in AddAccountAsync fails while IDNumber is empty, so no verify call is
            // made for a blank entry.
            Validator.AddRequiredRule(() => IDNumber, "ID, Smart Card or Customer Number");
        }

        /// <summary>
        /// Start is async void, so the caller gets control back at the first await. base.Start runs
        /// only after the fetch finishes, and the fetch catches its own exceptions.
        /// </summary>
        public async override void Start()
        {
            PushNotificationTempDatabase.ClearBillerNameAndNumber();
            await FetchServiceByTypeAsync();
            base.Start();
        }

        public override void Prepare(object parameter)
        {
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
                    Uid = uid,
                };

                // The service type is passed both in the request body and as a separate argument.
                var response = await _billPaymentsManager?.FetchServiceByTypeAsync(request, billPaymentType);
                IsBusy = false;
                // Only the exact status "SUCCESS" updates the screen. A null response or any other
                // status clears the cached bill payment data and keeps the current list.
                if (response != null && response.Status == "SUCCESS")
                {
                    // A null list from the server keeps the previous collection instead of
                    // replacing it with null.
                    if (response.UserSavedBillerDetailsList != null)
                    {
                        DstvList = response.UserSavedBillerDetailsList;
                    }
                    if (!string.IsNullOrEmpty(response.DescriptionTxt))
                    {
                        DescriptionTxt = response.DescriptionTxt;
                    }
                    else
                    {
                        // Fallback text used when the server sends no description.
                        DescriptionTxt = "Pay your DSTV subscription using either your national ID number, Smart Card number or Customer number";
                    }
                    // Publishes only on success, so the view rebuilds after DstvList and
                    // DescriptionTxt hold the new values.
                    await RefreshViewAsync();
                }
                else
                {
                    await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                }
            }
            catch (NotConnectedException)
            {
                // This catch must come before the general Exception catch, or C# would reject it
                // as unreachable.
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                // Unexpected failures also drop the cached bill payment data before the error is
                // shown.
                await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// An invalid entry does nothing at all: no busy flag, no request and no error from this
        /// method.
        /// </summary>
        private async Task AddAccountAsync()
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
                            CustomerNumber = IDNumber,
                            UtilityType = billPaymentType
                        }
                    };

                    // The typed IDNumber is sent as the customer number and also passed as the
                    // second argument.
                    var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, IDNumber);
                    IsBusy = false;
                    // Only a null response is reported here. The content of a non-null response is
                    // checked in LoadDataAsync.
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
        /// Has three outcomes. An unknown biller shows the server's message. A known biller that is
        /// not payable shows a fixed error. A payable biller is saved, and then the list is
        /// reloaded.
        /// </summary>
        private async Task LoadDataAsync(VerifyUtilityDetailsResponse response)
        {
            try
            {
                if (response.DataResponse.UtilityBiller != null)
                {
                    if (response.DataResponse.UtilityBillerPayable == true)
                    {
                        IsBusy = true;
                        // The saved BillerName comes from the verified CustomerAccountNumber,
                        // while CustomerNumber keeps what the user typed.
                        var request = new SaveBillRequest
                        {
                            UserEmail = _storedUserDetails.EmailAddress,
                            SaveDataRequest = new SaveBillerData
                            {
                                UtilityType = billPaymentType,
                                BillerName = response.DataResponse.CustomerAccountNumber,
                                CustomerNumber = IDNumber
                            }
                        };

                        var x = await _billPaymentsManager?.SaveBillDetailsAsync(request);
                        IsBusy = false;
                        // The save result is compared with "Success", but the fetch compares its
                        // status with "SUCCESS". Both comparisons are case-sensitive.
                        if (x.Code == "Success")
                        {
                            // The cache is cleared before fetching again, so the newly saved entry
                            // shows up in DstvList.
                            await PushNotificationTempDatabase.ClearBillPaymentCachedAsync().ConfigureAwait(false);
                            await FetchServiceByTypeAsync();
                            // This makes a second publish, because FetchServiceByTypeAsync already
                            // refreshes on success. Each refresh adds another one-second delay.
                            await RefreshViewAsync();
                            // The entry box is cleared only after a successful save, so the user
                            // can retry a failed number without typing it again.
                            IDNumber = string.Empty;
                        }
                        else
                        {
                            ShowError("Technical error", "Please try again later.");
                        }
                    }
                    else
                    {
                        ShowError("Technical error", "Customer Number is not payable");
                    }

                }
                else
                {
                    // A null UtilityBiller means the number was not matched, so the server's own
                    // message is shown.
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
        /// Waits one second and then publishes RefreshDstv with this view model as the sender. The
        /// view listens for that message to redraw the list.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshDstv(this));
        }
        /// <summary>
        /// An index outside DstvList throws ArgumentOutOfRangeException, which the general catch
        /// turns into the "try again later" error.
        /// </summary>
        private async Task DstvDetailsAsync(int selectedItem)
        {
            try
            {
                // An entry needs both a custom name and stored biller details. A missing name is
                // reported as an invalid account, and missing details as an invalid customer
                // number.
                if (!string.IsNullOrEmpty(DstvList[selectedItem].BillerCustomName))
                {
                    if (!string.IsNullOrEmpty(DstvList[selectedItem].BillerDetails))
                    {
                        IsBusy = true;
                        var request = new VerifyUtilityDetailsRequest
                        {
                            DataRequest = new VerifyRequestData
                            {
                                CustomerNumber = DstvList[selectedItem].BillerDetails,
                                UtilityType = billPaymentType
                            }
                        };

                        // The stored BillerDetails value is verified again, so the detail page
                        // gets current account data rather than what was saved earlier.
                        var response = await _billPaymentsManager?.VerifyUtilityDetailsAsync(request, DstvList[selectedItem].BillerDetails);
                        IsBusy = false;

                        if (response.DataResponse.UtilityBiller != null)
                        {
                            if (response.DataResponse.UtilityBillerPayable)
                            {
                                // A new VerifyResponseData is built from the verification result
                                // and passed as the navigation parameter.
                                var verifyResponse = new VerifyResponseData
                                {
                                    UIReferenceNumber = response.DataResponse.UIReferenceNumber,
                                    CustomerAccountNumber = response.DataResponse.CustomerAccountNumber,
                                    CustomerAccountStatus = response.DataResponse.CustomerAccountStatus,
                                    CustomerInitial = response.DataResponse.CustomerInitial,
                                    CustomerNumber = response.DataResponse.CustomerNumber,
                                    CustomerSurname = response.DataResponse.CustomerSurname,
                                    MinAmount = response.DataResponse.MinAmount,
                                    UtilityBiller = response.DataResponse.UtilityBiller,
                                    UtilityBillerPayable = response.DataResponse.UtilityBillerPayable,
                                    UtilityResponseCode = response.DataResponse.UtilityResponseCode,
                                    UtilityResponseMessage = response.DataResponse.UtilityResponseMessage
                                };
                                // The saved custom name and the values returned by the
                                // verification are written to Preferences before navigating.
                                Preferences.Set("billername", DstvList[selectedItem].BillerCustomName);
                                Preferences.Set("billnumber", response.DataResponse.EasypayNumber);
                                Preferences.Set("uireferencenumber", response.DataResponse.UIReferenceNumber);
                                Preferences.Set("customerNumber", response.DataResponse.CustomerNumber);
                                await _navigationService.Navigate<PayDstvAndBoxofficeDetailViewModel, VerifyResponseData>(verifyResponse);
                            }
                            else
                            {
                                ShowError("Technical error", "Account is not payable");
                            }
                        }
                        else
                        {
                            ShowError("Technical error", response.DataResponse.UtilityResponseMessage);
                        }
                    }
                    else
                    {
                        ShowError("Technical error", "Invalid Customer Number");
                    }
                }
                else
                {
                    ShowError("Technical error", "Invalid Account Number");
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
