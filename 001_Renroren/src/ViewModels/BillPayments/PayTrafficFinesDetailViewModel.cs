/*
 * Turns one verified traffic fine and its notice number into a list of "label|value" strings for
 * the detail screen, and sends the amount due to the payment page. Prepare checks each field,
 * skips those that are null or whitespace, and appends the rest in a fixed order. The list ends
 * with the amount, which is divided by 100 and given an "R" prefix. It then publishes a refresh
 * message after a one-second delay. ProceedAsync needs that amount text from Prepare and passes it
 * on without the prefix.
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
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Renroren.ViewModels.BillPayments
{
    /// <summary>
    /// The navigation parameter is a tuple: Item1 holds the verified fine data, and Item2 holds the
    /// notice number the user entered.
    /// </summary>
    public class PayTrafficFinesDetailViewModel : BaseViewModel<Tuple<VerifyResponseData, string>>
    {
        private readonly IMvxNavigationService _navigationService;
        private IMvxMessenger _messenger;
        private ObservableCollection<string> _TrafficFineDetailsList;
        private IMvxAsyncCommand _ProceedCommand;
        /// <summary>
        /// Each Text/Value pair holds a row label and its value. Both stay empty when the matching
        /// field is missing.
        /// </summary>
        string CorrectAmountText = string.Empty;
        string CorrectAmountValue = string.Empty;
        string DueDateText = string.Empty;
        string DueDateValue = string.Empty;
        string LacIDText = string.Empty;
        string LacIDValue = string.Empty;
        string LacReferenceText = string.Empty;
        string LacReferenceValue = string.Empty;
        string OffenceDateText = string.Empty;
        public string OffenceDateValue = string.Empty;
        string OffenceStatusText = string.Empty;
        string OffenceStatusValue = string.Empty;
        string OffenceTypeText = string.Empty;
        string OffenceTypeValue = string.Empty;
        string TransTypeText = string.Empty;
        string TransTypeValue = string.Empty;
        string ReceiverNameText = string.Empty;
        string ReceiverNameValue = string.Empty;
        string VehicleRegistrationNumberText = string.Empty;
        string VehicleRegistrationNumberValue = string.Empty;
        string NoticeEasypayNumberText = string.Empty;
        string NoticeEasypayNumberValue = string.Empty;
        public PayTrafficFinesDetailViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IAuthenticationManager authenticationManager, IEventLogger eventLogger, IMvxMessenger messenger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _messenger = messenger;
        }
        public ObservableCollection<string> TrafficFineDetailsList
        {
            // Created empty on first use, so AddItemToList can append without a null check.
            get => _TrafficFineDetailsList ?? (_TrafficFineDetailsList = new ObservableCollection<string>());
            set
            {
                _TrafficFineDetailsList = value;
                RaisePropertyChanged(nameof(TrafficFineDetailsList));
            }
        }
        public IMvxAsyncCommand ProceedCommand => _ProceedCommand ?? (_ProceedCommand = new MvxAsyncCommand(ProceedAsync));
        public override string AnalyticsPageTitle => "Pay Traffic Fines";
        public override void Start()
        {
            base.Start();
        }
        /// <summary>
        /// Prepare is async void, so navigation continues while RefreshViewAsync waits. The view
        /// gets its refresh message about one second later.
        /// </summary>
        public async override void Prepare(Tuple<VerifyResponseData, string> parameter)
        {

            // The receiver name row uses the UtilityBiller field of the verified data.
            var receiverName = parameter.Item1.UtilityBiller;
            if (!string.IsNullOrWhiteSpace(receiverName))
            {
                ReceiverNameText = "Receiver Name ";
                ReceiverNameValue = receiverName;

                // The label and value are joined with "|" into one string, for example "Receiver
                // Name |Some Biller".
                AddItemToList(ReceiverNameText + "|" + ReceiverNameValue);
            }

            var offenceDate = parameter.Item1.OffenceDate;
            if (!string.IsNullOrWhiteSpace(offenceDate))
            {
                OffenceDateText = "Offence Date ";
                OffenceDateValue = offenceDate;
                AddItemToList(OffenceDateText + "|" + OffenceDateValue);
            }

            var vehicleRegistrationNumber = parameter.Item1.VehicleRegistrationNumber;
            if (!string.IsNullOrWhiteSpace(vehicleRegistrationNumber))
            {
                VehicleRegistrationNumberText = "Vehicle Registration Number ";
                VehicleRegistrationNumberValue = vehicleRegistrationNumber;

                AddItemToList(VehicleRegistrationNumberText + "|" + VehicleRegistrationNumberValue);
            }

            // The notice number comes from the tuple's second item, not from the verified data.
            var noticeEasypayNumber = parameter.Item2;
            if (!string.IsNullOrWhiteSpace(noticeEasypayNumber))
            {
                NoticeEasypayNumberText = "Notice Number / EasyPay Number ";
                NoticeEasypayNumberValue = noticeEasypayNumber;

                AddItemToList(NoticeEasypayNumberText + "|" + NoticeEasypayNumberValue);
            }

            var lacID = parameter.Item1.LacID;
            if (!string.IsNullOrWhiteSpace(lacID))
            {
                LacIDText = "LAC ID Number ";
                LacIDValue = lacID;

                AddItemToList(LacIDText + "|" + LacIDValue);
            }

            var lacReference = parameter.Item1.LacReference;
            if (!string.IsNullOrWhiteSpace(lacReference))
            {
                LacReferenceText = "Lac Reference ";
                LacReferenceValue = lacReference;

                AddItemToList(LacReferenceText + "|" + LacReferenceValue);
            }

            var offenceType = parameter.Item1.OffenceType;
            if (!string.IsNullOrWhiteSpace(offenceType))
            {
                OffenceTypeText = "Offence Type ";
                OffenceTypeValue = offenceType;

                AddItemToList(OffenceTypeText + "|" + OffenceTypeValue);
            }

            var transType = parameter.Item1.TransType;
            if (!string.IsNullOrWhiteSpace(transType))
            {
                TransTypeText = "TransType ";
                TransTypeValue = transType;

                AddItemToList(TransTypeText + "|" + TransTypeValue);
            }

            var dueDate = parameter.Item1.DueDate;
            if (!string.IsNullOrWhiteSpace(dueDate))
            {
                DueDateText = "Due Date ";
                DueDateValue = dueDate;
                AddItemToList(DueDateText + "|" + DueDateValue);
            }

            var offenceStatus = parameter.Item1.OffenceStatus;
            if (!string.IsNullOrWhiteSpace(offenceStatus))
            {
                OffenceStatusText = "Offence Status ";
                OffenceStatusValue = offenceStatus;

                AddItemToList(OffenceStatusText + "|" + OffenceStatusValue);
            }

            // The amount is added last, so it is always the final row when present.
            var correctAmount = parameter.Item1.CorrectAmount;
            if (!string.IsNullOrWhiteSpace(correctAmount))
            {
                // double.Parse and ToString use the current culture. For example, "12550" parses
                // to 12550, becomes 125.5 after dividing by 100, and shows as "R125.5".
                var amount = double.Parse(correctAmount);
                amount = amount / 100;

                CorrectAmountText = "Amount Due ";
                CorrectAmountValue = "R" + amount.ToString();

                if(!string.IsNullOrEmpty(CorrectAmountValue))
                    AddItemToList(CorrectAmountText + "|" + CorrectAmountValue);
            }

            await RefreshViewAsync();
        }
        /// <summary>
        /// Null or empty strings are ignored, so only non-empty rows reach the bound list.
        /// </summary>
        private void AddItemToList(string responseObj)
        {
            if (!string.IsNullOrEmpty(responseObj))
            {
                TrafficFineDetailsList.Add(responseObj);
            }
        }
        /// <summary>
        /// Needs the amount set by Prepare. If the fine had no CorrectAmount, the value stays empty
        /// and an error is shown instead of navigating.
        /// </summary>
        private async Task ProceedAsync()
        {
            if (!string.IsNullOrWhiteSpace(CorrectAmountValue))
            {
                // Replace removes the "R" prefix, so "R125.5" is passed to the payment page as
                // "125.5".
                await _navigationService.Navigate<SelectPaymentViewModel, string>(CorrectAmountValue.Replace("R",""));
            }
            else
            {
                ShowError("Technical error", "Invalid Amount");
            }
        }
        /// <summary>
        /// Waits one second and then publishes RefreshTrafficFineDetailView with this view model as
        /// the sender.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshTrafficFineDetailView(this));
        }
    }
}
