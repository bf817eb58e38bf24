/*
 * Shows the result of a bill payment, prepaid electricity, traffic fine or DSTV payment as a list
 * of label|value strings, and lets the user save the biller or start another payment. The data
 * comes from one of two paths. Prepare uses the navigation parameter when it already carries order
 * and data sections. Start polls the order-confirmation service when a guid was stored in
 * Preferences. Both paths call LoadDataAsync, which picks a layout by bill type, appends entries
 * to TransactionStatusList and then publishes a RefreshTransactionStatus message. The bill type
 * and guid are read from Preferences once, when the view model is built.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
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
    /// <summary>
    /// The navigation parameter pairs an order-details response with a page name. The page name
    /// decides whether the save-bill option is offered for bill payments.
    /// </summary>
    public class TransactionStatusViewModel : BaseValidationViewModel<Tuple<UtilityOrderDetailsResponse, string>>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Holds the same user settings passed to the base constructor. SaveBillAsync reads the
        /// email from here, while the confirmation request reads it through the base class's
        /// _userSettings.
        /// </summary>
        private readonly IUserSettings _storedUserDetails;
        private readonly IBillPaymentsManager _billPaymentsManager;
        /// <summary>
        /// Used only by RefreshViewAsync to publish the refresh message.
        /// </summary>
        private IMvxMessenger _messenger;

        public TransactionStatusViewModel(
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
            _billPaymentsManager = billPaymentsManager;
            _storedUserDetails = userSettings;
            _messenger = messenger;
        }

        /// <summary>
        /// Name the user types for the saved biller. The validation rule requires it before
        /// SaveBillAsync sends a request.
        /// </summary>
        string _BillNameEntry;
        public string BillNameEntry
        {
            get => _BillNameEntry;
            set
            {
                _BillNameEntry = value;
                RaisePropertyChanged(() => BillNameEntry);
            }
        }

        /// <summary>
        /// Headline text set by the branch LoadDataAsync takes: success for most layouts, failure
        /// for a refunded electricity purchase. It stays empty until data loads.
        /// </summary>
        public string TransactionStatus
        {
            get => _TransactionStatus;
            set
            {
                _TransactionStatus = value;
                RaisePropertyChanged(() => TransactionStatus);
            }
        }

        /// <summary>
        /// Field initializers run when the view model is constructed, so these hold the Preferences
        /// values at that moment, or an empty string when a key is missing. billType is tested
        /// before the response's own order type in LoadDataAsync, and an empty guId stops Start
        /// from polling.
        /// </summary>
        string billType = Preferences.Get("billpaymenttype", string.Empty);
        string guId = Preferences.Get("guid", string.Empty);
        /// <summary>
        /// Set from the parameter's second item in Prepare. The value historyPage hides the
        /// save-bill option in the bill-payment layout.
        /// </summary>
        public string page = string.Empty;
        string _TransactionStatus = string.Empty;
        /// <summary>
        /// Label and value pairs used to build list entries in LoadDataAsync, each pair joined as
        /// label|value. They are not cleared between loads. NumberValue is later sent by
        /// SaveBillAsync, and SummaryMessageValue and ReceiverMessageValue grow by appending to
        /// their previous content.
        /// </summary>
        string NameText = string.Empty;
        string NameValue = string.Empty;
        string NumberText = string.Empty;
        string NumberValue = string.Empty;
        string AmountPaidText = string.Empty;
        string AmountPaidValue = string.Empty;
        string SalesTokenText = string.Empty;
        string SalesTokenValue = string.Empty;
        string TokenText = string.Empty;
        string TokenValue = string.Empty;
        string TransactionIDText = string.Empty;
        string TransactionIDValue = string.Empty;
        string PayuReferenceText = string.Empty;
        string PayuReferenceValue = string.Empty;
        string MessageText = string.Empty;
        string MessageValue = string.Empty;
        string RefundStatusText = string.Empty;
        string RefundStatusValue = string.Empty;
        string ReceiverNameText = string.Empty;
        string ReceiverNameValue = string.Empty;
        string ReceiverMessageText = string.Empty;
        string ReceiverMessageValue = string.Empty;
        string CreatedDateText = string.Empty;
        string CreatedDateValue = string.Empty;
        string VatAmountText = string.Empty;
        string VatAmountValue = string.Empty;
        string TokenTechnologyText = string.Empty;
        string TokenTechnologyValue = string.Empty;
        string SGCText = string.Empty;
        string SGCValue = string.Empty;
        string KRNText = string.Empty;
        string KRNValue = string.Empty;
        string TariffIndexText = string.Empty;
        string TariffIndexValue = string.Empty;
        string FbeTokenText = string.Empty;
        string FbeTokenValue = string.Empty;
        string OverRecText = string.Empty;
        string OverRecValue = string.Empty;
        string TNSText = string.Empty;
        string TNSValue = string.Empty;
        string SummaryMessageText = string.Empty;
        string SummaryMessageValue = string.Empty;
        string ResponseCodeText = string.Empty;
        string ResponseCodeValue = string.Empty;
        string KCTokenText = string.Empty;
        string KCTokenValue = string.Empty;
        string PwrLmtTokenText = string.Empty;
        string PwrLmtTokenValue = string.Empty;
        string OrderDateText = string.Empty;
        string OrderDateValue = string.Empty;
        string TransactionTypeText = string.Empty;
        string TransactionTypeValue = string.Empty;
        string VendorText = string.Empty;
        string VendorValue = string.Empty;

        bool _IsSaveBillVisible;
        /// <summary>
        /// Only the bill-payment branch of LoadDataAsync sets this, so for other bill types it
        /// keeps its default of false. The setter raises no notification when the value does not
        /// change.
        /// </summary>
        public bool IsSaveBillVisible
        {
            get => _IsSaveBillVisible;
            set
            {
                if (value == _IsSaveBillVisible) return;
                _IsSaveBillVisible = value;
                RaisePropertyChanged(() => IsSaveBillVisible);
            }
        }


        IMvxAsyncCommand _PayAnotherBillCommand;
        /// <summary>
        /// Created on first access and then reused, so bindings always get the same command
        /// instance.
        /// </summary>
        public IMvxAsyncCommand PayAnotherBillCommand =>
            _PayAnotherBillCommand ?? (_PayAnotherBillCommand = new MvxAsyncCommand(PayAnotherBillAsync));

        IMvxAsyncCommand _SaveBillCommand;
        public IMvxAsyncCommand SaveBillCommand =>
            _SaveBillCommand ?? (_SaveBillCommand = new MvxAsyncCommand(SaveBillAsync));

        IMvxCommand _ClearBillPaymentCachedData;
        /// <summary>
        /// Typed as IMvxCommand but backed by an async command. It lets the view clear the cached
        /// bill-payment data without navigating anywhere.
        /// </summary>
        public IMvxCommand ClearBillPaymentCachedData =>
            _ClearBillPaymentCachedData ?? (_ClearBillPaymentCachedData = new MvxAsyncCommand(RemoveCachedData));

        IMvxCommand _paymentFinishCommand;
        /// <summary>
        /// Goes to the global navigation screen. The Navigate task is not awaited, so the command
        /// returns at once.
        /// </summary>
        public IMvxCommand PaymentFinishCommand =>
            _paymentFinishCommand ?? (_paymentFinishCommand = new MvxCommand(() =>
            {
                _navigationService.Navigate<GlobalNavigationViewModel>();
            }));

        #region "Page Load"
        ObservableCollection<string> _TransactionStatusList;
        public ObservableCollection<string> TransactionStatusList
        {
            // Created on first read, so bindings never see null. Entries keep the order in which
            // LoadDataAsync adds them, and nothing clears the list before a load, so each load
            // adds to what is already there.
            get => _TransactionStatusList ?? (_TransactionStatusList = new ObservableCollection<string>());
            set
            {
                _TransactionStatusList = value;
                RaisePropertyChanged(() => TransactionStatusList);
            }
        }

        public override string AnalyticsPageTitle => "Pay Bills";

        /// <summary>
        /// async void, so the polling continues after Start returns, and its errors are handled
        /// inside GetUilityOrderConfirmationAsync. Without a stored guid, the screen relies only on
        /// data passed to Prepare. If both paths load, both append to the same list.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            if (!string.IsNullOrEmpty(guId))
            {
                await GetUilityOrderConfirmationAsync();
            }
        }

        /// <summary>
        /// Loads immediately only when the passed response already has both DataResponse and
        /// OrderData. LoadDataAsync is async void and not awaited, so Prepare returns before the
        /// entries are published.
        /// </summary>
        public override void Prepare(Tuple<UtilityOrderDetailsResponse, string> parameter)
        {
            page = parameter.Item2;
            if (parameter.Item1.DataResponse != null && parameter.Item1.OrderData != null)
                LoadDataAsync(parameter.Item1);
        }

        protected override void ConfigureValidation()
        {
            // Validate in SaveBillAsync fails with this message while BillNameEntry is null or
            // empty.
            Validator.AddRequiredRule(() => BillNameEntry, "Please enter bill name");
        }

        /// <summary>
        /// Clears the push-notification store's bill-payment data, first through the synchronous
        /// call and then the asynchronous one. ConfigureAwait(false) lets the continuation resume
        /// off the calling context.
        /// </summary>
        private async Task RemoveCachedData()
        {
            PushNotificationTempDatabase.ClearBillPaymentData();
            await PushNotificationTempDatabase.ClearBillPaymentCachedAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by the command and by a successful SaveBillAsync. The cache is cleared before
        /// returning to the bill payments home page.
        /// </summary>
        private async Task PayAnotherBillAsync()
        {
            await RemoveCachedData();
            await _navigationService.Navigate<BillPaymentsHomePageViewModel>();
        }
        #endregion

        /// <summary>
        /// Polls the confirmation service for the order named by the stored guid. A Code of
        /// Success, or a trimmed RefundStatus of Successful, loads the response. An empty or null
        /// Code waits five seconds and calls this method again, one nested call per retry, until a
        /// reply has a code or a call throws. Example: two replies with an empty Code and then
        /// Success give three requests and about ten seconds of waiting before the list fills.
        /// </summary>
        async Task GetUilityOrderConfirmationAsync()
        {
            try
            {
                IsBusy = true;
                var request = new UtilityOrderConfirmationRequest
                {
                    GuId = guId,
                    UserEmail = _userSettings.EmailAddress
                };
                // A null reply falls to the outer else and shows the technical-error dialog.
                var response = await _billPaymentsManager?.GetUtilityOrderConfirmationAsync(request);
                if (response != null)
                {
                    // A successful refund also counts as a final answer. For prepaid electricity,
                    // LoadDataAsync then shows it as a failed transaction with refund details.
                    if (response.Code  == "Success" || (response.RefundStatus!=null && response.RefundStatus.Trim() == "Successful"))
                    {  
                        // Cleared before loading because LoadDataAsync is async void and is not
                        // awaited. The finally block clears it again on return.
                        IsBusy = false;
                        LoadDataAsync(response);
                        return;
                    }
                    else if(string.IsNullOrEmpty(response.Code))
                    {
                        // IsBusy stays true through the wait and the nested call. Each level's
                        // finally clears it as the calls unwind.
                        await Task.Delay(TimeSpan.FromSeconds(5));
                        await GetUilityOrderConfirmationAsync();
                        return;
                    }
                    else
                    {
                        // Reached when Code is set to anything other than Success and the refund
                        // status does not read Successful.
                        ShowError("Technical error", "Please try again later.");
                    }
                }
                else
                {
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotConnectedException)
            {
                // Network loss is reported separately from other failures. Any other exception
                // shows the Connection error dialog.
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

        /// <summary>
        /// Chooses one layout, testing bill payment, prepaid electricity, traffic fines and DSTV in
        /// that order. The stored billType is tested before the response's order type, so a stored
        /// BILLPAYMENT wins even when the order says DSTV. An unmatched type adds no entries but
        /// still publishes a refresh. DataResponse and OrderData members are read directly, and any
        /// exception ends in the catch blocks below. Callers cannot await this method.
        /// </summary>
        private async void LoadDataAsync(UtilityOrderDetailsResponse response)
        {
            try
            {
                if (billType == "BILLPAYMENT" || (response.OrderData != null && response.OrderData.RenrorenUtilityOrderType == "BILLPAYMENT"))
                {
                    TransactionStatus = "Transaction Successfull";
                    var transactionID = response.DataResponse.TransID;
                    if (!string.IsNullOrWhiteSpace(transactionID))
                    {
                        TransactionIDText = "Transaction ID";
                        TransactionIDValue = transactionID;
                        // The pipe makes the joined string non-empty, so AddItemToList adds every
                        // field that passed its blank check.
                        AddItemToList(TransactionIDText + "|" + TransactionIDValue);
                    }
                    var orderDate = response.OrderData.OrderDate;
                    if (!string.IsNullOrWhiteSpace(orderDate))
                    {
                        OrderDateText = "Payment Date";
                        OrderDateValue = orderDate;
                        AddItemToList(OrderDateText + "|" + OrderDateValue);
                    }
                   
                    // Read from DataResponse; the transaction ID above comes from the same section
                    // and the payment date from OrderData.
                    var easypayNumber = response.DataResponse.EasypayNumber;
                    if (!string.IsNullOrWhiteSpace(easypayNumber))
                    {
                        NumberText = "EasyPay Number";
                        NumberValue = easypayNumber;
                        AddItemToList(NumberText + "|" + NumberValue);
                    }

                    var totalAmount = response.OrderData.TotalAmount;
                    if (!string.IsNullOrWhiteSpace(totalAmount))
                    {
                        AmountPaidText = "Amount paid";
                        AmountPaidValue = totalAmount;
                        AddItemToList(AmountPaidText + "|" + AmountPaidValue);
                    }


                    // Entering from the history page hides the save option, since that entry point
                    // is only for viewing; any other page value shows it.
                    if(page == "historyPage")
                    {
                        IsSaveBillVisible = false;
                    }
                    else
                    {
                        IsSaveBillVisible = true;
                    }
                }

                else if (billType == "PREPAIDELECTRICITY" || (response.OrderData != null && response.OrderData.RenrorenUtilityOrderType == "PREPAIDELECTRICITY"))
                {
                    // Within prepaid electricity, a trimmed RefundStatus of Successful switches to
                    // the failure layout. That layout lists reference, message, refund status and
                    // response code, each only when non-blank.
                    if (response.RefundStatus != null && response.RefundStatus.Trim() == "Successful")
                    {
                        TransactionStatus = "Transaction failed!";
                        var payUReference = response.PayuReference;
                        if (!string.IsNullOrWhiteSpace(payUReference))
                        {
                            PayuReferenceText = "Payu Reference";
                            PayuReferenceValue = payUReference;
                            AddItemToList(PayuReferenceText + "|" + PayuReferenceValue);
                        }
                        if (!string.IsNullOrWhiteSpace(response.ResponseMessage))
                        {
                            MessageText = "Message";
                            MessageValue = response.ResponseMessage;
                            AddItemToList(MessageText + "|" + MessageValue);
                        }

                        var refundStatus = response.RefundStatus;
                        if (!string.IsNullOrWhiteSpace(refundStatus))
                        {
                            RefundStatusText = "Refund Status";
                            RefundStatusValue = refundStatus;
                            AddItemToList(RefundStatusText + "|" + RefundStatusValue);
                        }
                        var responseCode = response.ResponseCode;
                        if (!string.IsNullOrWhiteSpace(responseCode))
                        {
                            ResponseCodeText = "Response Code";
                            ResponseCodeValue = responseCode;
                            AddItemToList(ResponseCodeText + "|" + ResponseCodeValue);
                        }
                    }
                    else
                    {
                        // Success layout. Fields come mostly from PrepaidElectricityData and are
                        // trimmed. They are listed in the order of the calls below, which is the
                        // order the user sees.
                        TransactionStatus = "Transaction Successfull";

                        var transType = response.DataResponse.PrepaidElectricityData.SlipName;
                        if (!string.IsNullOrWhiteSpace(transType))
                        {
                            TransactionTypeText = "Transaction Type";
                            TransactionTypeValue = transType.Trim();
                            AddItemToList(TransactionTypeText + "|" + TransactionTypeValue);
                        }

                        // TransactionSequenceNumber is shown twice, here as Transaction ID and
                        // later as TNS.
                        var transactionID = response.DataResponse.PrepaidElectricityData.TransactionSequenceNumber;
                        if (!string.IsNullOrWhiteSpace(transactionID))
                        {
                            TransactionIDText = "Transaction ID";
                            TransactionIDValue = transactionID.Trim();
                            AddItemToList(TransactionIDText + "|" + TransactionIDValue);
                        }

                        var totalAmount = response.OrderData.TotalAmount;
                        if (!string.IsNullOrWhiteSpace(totalAmount))
                        {
                            AmountPaidText = "Amount paid";
                            AmountPaidValue = totalAmount.Trim();
                            AddItemToList(AmountPaidText + "|" + AmountPaidValue);
                        }

                        // In this layout NumberValue holds the meter number, and SaveBillAsync
                        // later sends it as the EasyPay number.
                        var meter = response.DataResponse.PrepaidElectricityData.Meter;
                        if (!string.IsNullOrWhiteSpace(meter))
                        {
                            NumberText = "Meter Number";
                            NumberValue = meter.Trim();
                            AddItemToList(NumberText + "|" + NumberValue);
                        }

                        // The biller name from OrderData is shown here under the label Meter Name.
                        var meterName = response.OrderData.UtilityBillerName;
                        if (!string.IsNullOrWhiteSpace(meterName))
                        {
                            NameText = "Meter Name";
                            NameValue = meterName.Trim();
                            AddItemToList(NameText + "|" + NameValue);
                        }

                        var recieverName = response.DataResponse.PrepaidElectricityData.Receiver;
                        if (!string.IsNullOrWhiteSpace(recieverName))
                        {
                            ReceiverNameText = "Receiver Name";
                            ReceiverNameValue = recieverName.Trim();
                            AddItemToList(ReceiverNameText + "|" + ReceiverNameValue);
                        }

                        // The Auth value is shown under the label Created Date.
                        var auth = response.DataResponse.PrepaidElectricityData.Auth;
                        if (!string.IsNullOrWhiteSpace(auth))
                        {
                            CreatedDateText = "Created Date";
                            CreatedDateValue = auth.Trim();
                            AddItemToList(CreatedDateText + "|" + CreatedDateValue);
                        }

                        // Read here but added after Payment Date, so the list shows the payment
                        // date before SGC.
                        var supplierGroupCode = response.DataResponse.PrepaidElectricityData.SupplierGroupCode;

                        var orderDate = response.OrderData.OrderDate;
                        if (!string.IsNullOrWhiteSpace(orderDate))
                        {
                            OrderDateText = "Payment Date";
                            OrderDateValue = orderDate;
                            AddItemToList(OrderDateText + "|" + OrderDateValue);
                        }
                        if (!string.IsNullOrWhiteSpace(supplierGroupCode))
                        {
                            SGCText = "SGC";
                            SGCValue = supplierGroupCode.Trim();
                            AddItemToList(SGCText + "|" + SGCValue);
                        }

                        // KRN, TNS, TT and TI below use the short codes as their labels and
                        // trimmed values, each added only when non-blank.
                        var keyRevisionCode = response.DataResponse.PrepaidElectricityData.KeyRevisionCode;
                        if (!string.IsNullOrWhiteSpace(keyRevisionCode))
                        {
                            KRNText = "KRN";
                            KRNValue = keyRevisionCode.Trim();
                            AddItemToList(KRNText + "|" + KRNValue);
                        }

                        var transactionSequence = response.DataResponse.PrepaidElectricityData.TransactionSequenceNumber;
                        if (!string.IsNullOrWhiteSpace(transactionSequence))
                        {
                            TNSText = "TNS";
                            TNSValue = transactionSequence.Trim();
                            AddItemToList(TNSText + "|" + TNSValue);
                        }

                        var tokenTechnology = response.DataResponse.PrepaidElectricityData.TokenTechnology;
                        if (!string.IsNullOrWhiteSpace(tokenTechnology))
                        {
                            TokenTechnologyText = "TT";
                            TokenTechnologyValue = tokenTechnology.Trim();
                            AddItemToList(TokenTechnologyText + "|" + TokenTechnologyValue);
                        }

                        var tariffIndex = response.DataResponse.PrepaidElectricityData.TariffIndex;
                        if (!string.IsNullOrWhiteSpace(tariffIndex))
                        {
                            TariffIndexText = "TI";
                            TariffIndexValue = tariffIndex.Trim();
                            AddItemToList(TariffIndexText + "|" + TariffIndexValue);
                        }

                        var saleToken = response.DataResponse.PrepaidElectricityData.SaleToken;
                        if (!string.IsNullOrWhiteSpace(saleToken))
                        {
                            SalesTokenText = "Sales Token";
                            var saleKwh = response.DataResponse.PrepaidElectricityData.SaleKWH;
                            if (!string.IsNullOrWhiteSpace(saleKwh))
                            {
                                // Spaces are stripped, then each run of four characters gets a
                                // space after it, and the kWh value is grouped the same way after
                                // a dash. Example: 1234 5678 9012 3456 becomes 1234567890123456
                                // and then 1234 5678 9012 3456 with a trailing space. With SaleKWH
                                // 25.0 that is followed by a space, a dash, a space and 25.0 with
                                // its own trailing space.
                                SalesTokenValue = Regex.Replace(saleToken.Trim().Replace(" ", ""), ".{4}", "$0 ") + " - " + Regex.Replace(saleKwh.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            else
                            {
                                // With no kWh value, only the grouped token is shown.
                                SalesTokenValue = Regex.Replace(saleToken.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            AddItemToList(SalesTokenText + "|" + SalesTokenValue);
                        }

                        // FBE, OverRec and PwrLmt tokens below use the same four-character
                        // grouping and optional kWh suffix as the sale token.
                        var fbeToken = response.DataResponse.PrepaidElectricityData.FbeToken;
                        if (!string.IsNullOrWhiteSpace(fbeToken))
                        {
                            FbeTokenText = "FBE Token";
                            var fbeKwh = response.DataResponse.PrepaidElectricityData.FbeKWH;
                            if (!string.IsNullOrWhiteSpace(fbeKwh))
                            {
                                FbeTokenValue = Regex.Replace(fbeToken.Trim().Replace(" ", ""), ".{4}", "$0 ") + " - " + Regex.Replace(fbeKwh.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            else
                            {
                                FbeTokenValue = Regex.Replace(fbeToken.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            AddItemToList(FbeTokenText + "|" + FbeTokenValue);
                        }

                        var overRecToken = response.DataResponse.PrepaidElectricityData.OverRecToken;
                        if (!string.IsNullOrWhiteSpace(overRecToken))
                        {
                            OverRecText = "OverRec Token";

                            var overRecKwh = response.DataResponse.PrepaidElectricityData.OverRecKWH;
                            if (!string.IsNullOrWhiteSpace(overRecKwh))
                            {
                                OverRecValue = Regex.Replace(overRecToken.Trim().Replace(" ", ""), ".{4}", "$0 ") + " - " + Regex.Replace(overRecKwh.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            else
                            {
                                OverRecValue = Regex.Replace(overRecToken.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            AddItemToList(OverRecText + "|" + OverRecValue);
                        }

                        var kcToken = response.DataResponse.PrepaidElectricityData.KcToken;
                        if (!string.IsNullOrWhiteSpace(kcToken))
                        {
                            // Several KC tokens come as one comma-separated string. Runs of two or
                            // more spaces collapse to one, and each piece is trimmed and numbered.
                            // Example: AAAA,  BBBB gives KC Token 1|AAAA and KC Token 2|BBBB. An
                            // empty piece, as in A,,B, still adds a numbered entry with an empty
                            // value.
                            if (kcToken.Contains(","))
                            {
                                var i = 1;
                                foreach (var item in Regex.Replace(kcToken, " {2,}", " ").Split(','))
                                {
                                    KCTokenValue = item.Trim();
                                    KCTokenText = "KC Token " + i;
                                    i++;
                                    AddItemToList(KCTokenText + "|" + KCTokenValue);
                                }
                            }
                            else
                            {
                                // Without a comma the token is stored exactly as received, without
                                // trimming or grouping.
                                KCTokenText = "KC Token";
                                KCTokenValue = kcToken;
                                AddItemToList(KCTokenText + "|" + KCTokenValue);
                            }
                        }
                        var pwrLmtToken = response.DataResponse.PrepaidElectricityData.PwrLmtToken;
                        if (!string.IsNullOrWhiteSpace(pwrLmtToken))
                        {
                            PwrLmtTokenText = " PwrLmt Token";
                            var powerLmtKWH = response.DataResponse.PrepaidElectricityData.PwrLmtKWH;
                            if (!string.IsNullOrWhiteSpace(powerLmtKWH))
                            {
                                PwrLmtTokenValue = Regex.Replace(pwrLmtToken.Trim().Replace(" ", ""), ".{4}", "$0 ") + " - " + Regex.Replace(powerLmtKWH.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            else
                            {
                                PwrLmtTokenValue = Regex.Replace(pwrLmtToken.Trim().Replace(" ", ""), ".{4}", "$0 ");
                            }
                            AddItemToList(PwrLmtTokenText + "|" + PwrLmtTokenValue);
                        }

                        var purchaseToken = response.DataResponse.PrepaidElectricityData.Token;
                        // A token containing the text Sale Token is left out; the sale token is
                        // already listed above.
                        if (!string.IsNullOrWhiteSpace(purchaseToken) && !purchaseToken.Contains("Sale Token"))
                        {
                            TokenText = "Token";
                            TokenValue = purchaseToken.Trim();
                            AddItemToList(TokenText + "|" + TokenValue);
                        }

                        // VAT is shown as the trimmed text received, with no number formatting.
                        var vat = response.DataResponse.PrepaidElectricityData.Vat;
                        if (!string.IsNullOrWhiteSpace(vat))
                        {
                            VatAmountText = "Vat Amount";
                            VatAmountValue = vat.Trim();
                            AddItemToList(VatAmountText + "|" + VatAmountValue);
                        }
                        var summaryMessage = response.DataResponse.PrepaidElectricityData.SummaryMessage;
                        if (!string.IsNullOrWhiteSpace(summaryMessage))
                        {
                            SummaryMessageText = "Summary Message";
                            var sum = summaryMessage.Trim();
                            if (!string.IsNullOrEmpty(sum))
                            {
                                // Runs of two or more spaces collapse to one, the text splits on
                                // every dash, and the pieces are joined with blank lines. The
                                // running value is trimmed before each append, so A - B gives A, a
                                // blank line, then B. Text with no dash keeps a leading blank
                                // line. The field is not reset here, so a second load extends the
                                // earlier message.
                                foreach (var item in Regex.Replace(sum, " {2,}", " ").Split('-'))
                                {
                                    SummaryMessageValue = SummaryMessageValue.Trim() + "\n\n" + item.Trim();
                                }
                            }
                            AddItemToList(SummaryMessageText + "|" + SummaryMessageValue);
                        }
                        var rcvrMessage = response.DataResponse.PrepaidElectricityData.RcvrMessage;
                        if (!string.IsNullOrWhiteSpace(rcvrMessage))
                        {
                            ReceiverMessageText = "Receiver Message";
                            var rcv = rcvrMessage.Trim();
                            if (!string.IsNullOrEmpty(rcv))
                            {
                                // Same dash splitting and blank-line joining as the summary
                                // message, with the same carry-over between loads.
                                foreach (var item in Regex.Replace(rcv, " {2,}", " ").Split('-'))
                                {
                                    ReceiverMessageValue = ReceiverMessageValue.Trim() + "\n\n" + item.Trim();
                                }
                            }
                            AddItemToList(ReceiverMessageText + "|" + ReceiverMessageValue);
                        }
                    }
                    
                }
                else if (billType == "TRAFFICFINES" || (response.OrderData != null && response.OrderData.RenrorenUtilityOrderType == "TRAFFICFINES"))
                {
                    // Traffic fines show the biller as Fine Name and the number as Notice Number /
                    // EasyPay Number. Otherwise they match the bill-payment fields, except that
                    // the save option is not touched.
                    TransactionStatus = "Transaction Successfull";
                    var transactionID = response.DataResponse.TransID;
                    if (!string.IsNullOrWhiteSpace(transactionID))
                    {
                        TransactionIDText = "Transaction ID";
                        TransactionIDValue = transactionID;
                        AddItemToList(TransactionIDText + "|" + TransactionIDValue);
                    }
                   
                    var orderDate = response.OrderData.OrderDate;
                    if (!string.IsNullOrWhiteSpace(orderDate))
                    {
                        OrderDateText = "Payment Date";
                        OrderDateValue = orderDate;
                        AddItemToList(OrderDateText + "|" + OrderDateValue);
                    }
                    
                    var utilityBilllerName = response.OrderData.UtilityBillerName;
                    if (!string.IsNullOrWhiteSpace(utilityBilllerName))
                    {
                        NameText = "Fine Name";
                        NameValue = utilityBilllerName;
                        AddItemToList(NameText + "|" + NameValue);
                    }
                    
                    var easypayNumber = response.DataResponse.EasypayNumber;
                    if (!string.IsNullOrWhiteSpace(easypayNumber))
                    {
                        NumberText = "Notice Number / EasyPay Number";
                        NumberValue = easypayNumber;
                        AddItemToList(NumberText + "|" + NumberValue);
                    }
                    var totalAmount = response.OrderData.TotalAmount;
                    if (!string.IsNullOrWhiteSpace(totalAmount))
                    {
                        AmountPaidText = "Amount paid";
                        AmountPaidValue = totalAmount;
                        AddItemToList(AmountPaidText + "|" + AmountPaidValue);
                    }
                }
                else if (billType == "DSTV" || (response.OrderData != null && response.OrderData.RenrorenUtilityOrderType == "DSTV"))
                {
                    // DSTV lists the biller as Vendor first, then transaction ID, payment date,
                    // EasyPay number and amount.
                    TransactionStatus = "Transaction Successfull";
                    var utilityBilllerName = response.OrderData.UtilityBillerName;
                    if (!string.IsNullOrWhiteSpace(utilityBilllerName))
                    {
                        VendorText = "Vendor";
                        VendorValue = utilityBilllerName;
                        AddItemToList(VendorText + "|" + VendorValue);
                    }
                    var transactionID = response.DataResponse.TransID;
                    if (!string.IsNullOrWhiteSpace(transactionID))
                    {
                        TransactionIDText = "Transaction ID";
                        TransactionIDValue = transactionID;
                        AddItemToList(TransactionIDText + "|" + TransactionIDValue);
                    }

                    var orderDate = response.OrderData.OrderDate;
                    if (!string.IsNullOrWhiteSpace(orderDate))
                    {
                        OrderDateText = "Payment Date";
                        OrderDateValue = orderDate;
                        AddItemToList(OrderDateText + "|" + OrderDateValue);
                    }
                    var easypayNumber = response.DataResponse.EasypayNumber;
                    if (!string.IsNullOrWhiteSpace(easypayNumber))
                    {
                        NumberText = "EasyPay Number";
                        NumberValue = easypayNumber;
                        AddItemToList(NumberText + "|" + NumberValue);
                    }
                    
                    var totalAmount = response.OrderData.TotalAmount;
                    if (!string.IsNullOrWhiteSpace(totalAmount))
                    {
                        AmountPaidText = "Amount paid";
                        AmountPaidValue = totalAmount;
                        AddItemToList(AmountPaidText + "|" + AmountPaidValue);
                    }
                }
                // Publishes only after all entries are added. The finally block still clears
                // IsBusy after this return.
                await RefreshViewAsync();
                return;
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

        /// <summary>
        /// Skips only null or empty strings; every caller passes a label|value string.
        /// </summary>
        private void AddItemToList(string responseObj)
        {
            if (!string.IsNullOrEmpty(responseObj))
            {
                TransactionStatusList.Add(responseObj);
            }
        }

        /// <summary>
        /// Waits one second, then publishes RefreshTransactionStatus with this view model as
        /// sender, so subscribers can redraw from TransactionStatusList.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            _messenger.Publish(new RefreshTransactionStatus(this));
        }


        /// <summary>
        /// Runs only when BillNameEntry passes validation. It sends the stored bill type, the typed
        /// name and NumberValue. NumberValue holds the EasyPay number for bill payments, traffic
        /// fines and DSTV, but the meter number after a prepaid electricity load. A reply coded
        /// Success clears the cache and returns to the bill payments home page; anything else shows
        /// an error.
        /// </summary>
        private async Task SaveBillAsync()
        {
            if (Validate())
            {
                IsBusy = true;

                var request = new SaveBillRequest
                {
                    UserEmail = _storedUserDetails.EmailAddress,
                    SaveDataRequest = new SaveBillerData
                    {
                        UtilityType = billType,
                        BillerName = BillNameEntry,
                        EasypayNumber = NumberValue
                    }
                };
                try
                {
                    var response = await _billPaymentsManager?.SaveBillDetailsAsync(request);
                
                    // Cleared before checking the reply so the dialog or navigation that follows
                    // runs without the busy state. The finally block clears it again.
                    IsBusy = false;

                    // The null-conditional makes a null reply take the error path.
                    if (response?.Code == "Success")
                    {
                        await PayAnotherBillAsync();
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
                        return;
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
    }
}
