using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmValidation;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Droid.Views.BillPayments;
using Renroren.Models.BillPayment;
using Renroren.ViewModels;
using Renroren.ViewModels.BillPayments;
using RenrorenApi.State;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class BillPaymentTests : AppTest
    {
        private const int EasyPay = 0;
        private const int Electricity = 1;
        private const int TrafficFines = 2;
        private const int Dstv = 3;

        [Fact]
        public void BillsHomeListsTheServicesAndOpensEachOne()
        {
            var home = BillsHome();

            Assert.IsType<BillPaymentsHomePageView>(Device.CurrentActivity);
            Assert.Equal(new[] { "Pay bills", "Prepaid electricity", "Traffic fines", "DSTV and BoxOffice" }, home.BillPaymentList.Select(s => s.Title));
            Assert.Equal("Payment history", home.PaymentHistoryText);
            Assert.Equal("1", home.PaymentHistoryCount);
            Assert.StartsWith("Last payment ", home.LastUpdated);

            Opens<PayBillsViewModel>(() => Tap(home.BillTypeCommand, EasyPay), vm => vm.DescriptionTxt, "Enter the EasyPay number printed on your bill.");
            Opens<PrepaidViewModel>(() => Tap(home.BillTypeCommand, Electricity), vm => vm.DescriptionTxt, "Add your meter number to buy a token.");
            Opens<PayTrafficFineViewModel>(() => Tap(home.BillTypeCommand, TrafficFines), vm => vm.DescriptionTxt, "Enter the notice number on your fine.");
            Opens<PayDstvViewModel>(() => Tap(home.BillTypeCommand, Dstv), vm => vm.DescriptionTxt, "Enter your ID, smart card or customer number.");
            Opens<PaymentHistoryViewModel>(() => Tap(home.HistoryCommand), vm => vm.BillPaymentHistoryList.Count.ToString(), "1");

            Tap(home.FinishCommand);
            WaitFor(() => Navigated.Last() is GlobalNavigationViewModel, "the home shell");
        }

        [Fact]
        public void PayAnEasyPayBill()
        {
            var bills = Open<PayBillsViewModel>(EasyPay);
            WaitFor(() => bills.BillList.Count == 1, "the saved billers");
            Assert.Equal("Cape Town rates", bills.BillList[0].BillerCustomName);
            Assert.Equal("Enter the EasyPay number printed on your bill.", bills.DescriptionTxt);

            OnMainThread(() => bills.EasyPayEntry = "91234567890555");
            Tap(bills.VerifyBillCommand);

            var verify = Shown<VerifyBillViewModel>();
            Assert.Equal(new[] { "Vendor Name |City of Johannesburg", "Easypay Number  |91234567890555", "Min Amount |50.00" }, verify.BillDetailsList);
            OnMainThread(() => verify.AddAmountEntry = "75");
            Tap(verify.SubmitAmountCommand);
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void PayDstv()
        {
            var dstv = Open<PayDstvViewModel>(Dstv);
            WaitFor(() => dstv.DescriptionTxt != null, "the DSTV screen loaded");
            Assert.Empty(dstv.DstvList);

            OnMainThread(() => dstv.IDNumber = "12345678");
            Tap(dstv.AddAccountCommand);
            WaitFor(() => dstv.DstvList.Count == 1, "the account listed");
            Assert.Equal("DSTV-77123", dstv.DstvList[0].BillerCustomName);
            Assert.Contains(SavedBillers(), b => b.Type == "DSTV" && b.Number == "12345678" && b.Name == "DSTV-77123");

            Tap(dstv.DstvDetailsCommand, 0);
            var detail = Shown<PayDstvAndBoxofficeDetailViewModel>();
            Assert.Contains("Surname |Nkosi", detail.DSTVDetailsList);
            Assert.Contains("Minimum Amount |R100.00", detail.DSTVDetailsList);
            OnMainThread(() => detail.AddAmountEntry = "100");
            Tap(detail.ProceedCommand);
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void PayATrafficFine()
        {
            var fine = Open<PayTrafficFineViewModel>(TrafficFines);
            WaitFor(() => fine.NoteTxt != null, "the traffic fines screen loaded");
            Assert.Equal("Fines with a summons cannot be paid here.", fine.NoteTxt);

            OnMainThread(() =>
            {
                fine.TrafficFineNumber = "0212345678";
                fine.TrafficFineName = "Speeding in town";
            });
            Tap(fine.VerifyFineCommand);

            var detail = Shown<PayTrafficFinesDetailViewModel>();
            Assert.Contains("Offence Type |Speeding 80 in 60 zone", detail.TrafficFineDetailsList);
            Assert.Contains("Vehicle Registration Number |CA 123-456", detail.TrafficFineDetailsList);
            Assert.Equal("Amount Due |R500", detail.TrafficFineDetailsList.Last());
            Tap(detail.ProceedCommand);
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void BuyPrepaidElectricity()
        {
            var prepaid = Open<PrepaidViewModel>(Electricity);
            WaitFor(() => prepaid.MeterList.Count == 1, "the saved meter");

            OnMainThread(() =>
            {
                prepaid.MeterName = "Cottage";
                prepaid.MeterNumber = "04444444444";
            });
            Tap(prepaid.AddMeterCommand);
            WaitFor(() => prepaid.MeterList.Count == 2, "the new meter listed");
            Assert.Equal(new[] { "Flat", "Cottage" }, prepaid.MeterList.Select(m => m.BillerCustomName));
            Assert.Contains(SavedBillers(), b => b.Type == "PREPAIDELECTRICITY" && b.Number == "04444444444" && b.Name == "Cottage");

            Tap(prepaid.PayBillCommand, 0);
            var amount = Shown<PrepaidServiceAmountPayViewModel>();
            Assert.Equal("Flat", amount.MeterName);
            Assert.Equal("01234567890", amount.MeterNumber);
            Tap(amount.Add500Command);
            Assert.Equal("500", amount.AddAmountEntry);
            OnMainThread(() => amount.AddAmountEntry = "250");
            Tap(amount.SubmitAmountCommand);
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void ChooseAPaymentMethodAndPay()
        {
            var select = ToPayment("120,50");

            TapAndWait(() => select.PayNowCommand.ExecuteAsync());
            SeesError("Error", "Select payment method");
            Assert.Empty(Pending());

            OnMainThread(() => select.IsEftChecked = true);
            Tap(select.EftCommand);
            Tap(select.PayNowCommand);

            var online = Shown<OnlineBillPaymentViewModel>();
            var payment = Assert.Single(Pending());
            Assert.Equal(("EFT_PRO", 120.50m, "BILLPAYMENT", "91234567890555", "City of Johannesburg"),
                (payment.PayType, payment.Amount, payment.Type, payment.Number, payment.BillerName));
            Assert.Equal("https://secure.payu.example/rpp.do?PayUReference=" + payment.PayuReference, online.WebsiteUrl);
            Assert.Equal(online.WebsiteUrl, Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview).Url);
        }

        [Fact]
        public void SeeTheResultAndSaveTheBiller()
        {
            var status = BuyElectricityForTheFlat(amount => amount.Add200Command);

            var receipt = Receipt(status, "Receiver Message");
            var payment = Payments().Last();
            Assert.Equal("Transaction Successfull", status.TransactionStatus);
            Assert.Equal("200.00", receipt["Amount paid"]);
            Assert.Equal("01234567890", receipt["Meter Number"]);
            Assert.Equal(payment.Prepaid.Token, receipt["Token"]);
            Assert.StartsWith(payment.Prepaid.Token, receipt["Sales Token"]);
            Assert.Equal("26.09", receipt["Vat Amount"]);
            Assert.Equal(payment.Prepaid.Sequence, receipt["TNS"]);

            TapAndWait(() => status.SaveBillCommand.ExecuteAsync());
            Assert.Equal("Please enter bill name", status.Errors["BillNameEntry"].Message);

            OnMainThread(() => status.BillNameEntry = "Beach flat");
            Tap(status.SaveBillCommand);
            Shown<BillPaymentsHomePageViewModel>();
            Assert.Contains(SavedBillers(), b => b.Number == "01234567890" && b.Name == "Beach flat");
        }

        [Fact]
        public void PaymentHistoryOpensAReceipt()
        {
            Tap(BillsHome().HistoryCommand);
            var history = Shown<PaymentHistoryViewModel>();
            WaitFor(() => history.BillPaymentHistoryList.Count == 1, "the seeded order");
            Assert.Equal(("City of Cape Town", "450.00"), (history.BillPaymentHistoryList[0].BillName, history.BillPaymentHistoryList[0].TotalAmount));

            Tap(history.HistoryDetailsCommand, 0);
            var status = Shown<TransactionStatusViewModel>();
            var receipt = Receipt(status, "Amount paid");
            Assert.Equal("historyPage", status.page);
            Assert.False(status.IsSaveBillVisible);
            Assert.Equal("91234567890123", receipt["EasyPay Number"]);
            Assert.Equal("450.00", receipt["Amount paid"]);
            Assert.Equal(Payments().Single().TransId, receipt["Transaction ID"]);
        }

        [Fact]
        public void EasyPayNumbersAndAmountsAreChecked()
        {
            var bills = Open<PayBillsViewModel>(EasyPay);
            RulesSet(bills);

            TapAndWait(() => bills.VerifyBillCommand.ExecuteAsync());
            Assert.Equal("Please enter EasyPay name", bills.Errors["EasyPayEntry"].Message);

            OnMainThread(() => bills.EasyPayEntry = "91234567890999");
            Refused(() => bills.VerifyBillCommand.ExecuteAsync(), "EasyPay Number is not payable");

            OnMainThread(() => bills.EasyPayEntry = "91234567890000");
            Refused(() => bills.VerifyBillCommand.ExecuteAsync(), "Invalid EasyPay number");

            Connectivity.NetworkAccess = NetworkAccess.None;
            TapAndWait(() => bills.BillDetailsCommand.ExecuteAsync(0));
            SeesError("No internet connectivity", "Please check if your mobile data is switched on or you are connected to a Wi-Fi network.");
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            Tap(bills.BillDetailsCommand, 0);
            var verify = Shown<VerifyBillViewModel>();
            Assert.Contains("Vendor Name |City of Cape Town", verify.BillDetailsList);
            AmountsRefused(verify, entry => verify.AddAmountEntry = entry, verify.SubmitAmountCommand,
                (null, "Please enter amount"),
                ("0", "Please enter valid amount"),
                ("R20", "Please enter valid amount"));
        }

        [Fact]
        public void DstvAccountsAndAmountsAreChecked()
        {
            var dstv = Open<PayDstvViewModel>(Dstv);
            RulesSet(dstv);

            TapAndWait(() => dstv.AddAccountCommand.ExecuteAsync());
            Assert.Equal("ID, Smart Card or Customer Number", dstv.Errors["IDNumber"].Message);

            OnMainThread(() => dstv.IDNumber = "87654321");
            Refused(() => dstv.AddAccountCommand.ExecuteAsync(), "Customer Number is not payable");

            OnMainThread(() => dstv.IDNumber = "11111111");
            Refused(() => dstv.AddAccountCommand.ExecuteAsync(), "Invalid customer number");
            Assert.DoesNotContain(SavedBillers(), b => b.Type == "DSTV");

            OnMainThread(() => dstv.IDNumber = "12345678");
            Tap(dstv.AddAccountCommand);
            WaitFor(() => dstv.DstvList.Count == 1, "the account listed");
            Tap(dstv.DstvDetailsCommand, 0);
            var detail = Shown<PayDstvAndBoxofficeDetailViewModel>();
            AmountsRefused(detail, entry => detail.AddAmountEntry = entry, detail.ProceedCommand,
                (null, "Please enter amount"),
                ("0", "Please enter valid amount"),
                ("99.99", "Please enter the amount greater than Minimum Amount"));
        }

        [Fact]
        public void TrafficFinesAreCheckedAndPaidOnce()
        {
            var fine = Open<PayTrafficFineViewModel>(TrafficFines);
            RulesSet(fine);

            OnMainThread(() => fine.TrafficFineNumber = "0212345678");
            TapAndWait(() => fine.VerifyFineCommand.ExecuteAsync());
            Assert.Equal("Please enter EasyPay or Traffic name", fine.Errors["TrafficFineName"].Message);
            Assert.False(fine.Errors.ContainsKey("TrafficFineNumber"));

            OnMainThread(() =>
            {
                fine.TrafficFineName = "Red light";
                fine.TrafficFineNumber = "0299999999";
            });
            Refused(() => fine.VerifyFineCommand.ExecuteAsync(), "Notice Number / EasyPay Number is not payable");

            OnMainThread(() => fine.TrafficFineNumber = "0200000000");
            Refused(() => fine.VerifyFineCommand.ExecuteAsync(), "Notice number not found");

            OnMainThread(() => fine.TrafficFineNumber = "0212345678");
            Tap(fine.VerifyFineCommand);
            Tap(Shown<PayTrafficFinesDetailViewModel>().ProceedCommand);
            var status = PayByCard();
            var receipt = Receipt(status, "Amount paid");
            Assert.Equal("Red light", receipt["Fine Name"]);
            Assert.Equal("500.00", receipt["Amount paid"]);

            Tap(status.PayAnotherBillCommand);
            var home = Shown<BillPaymentsHomePageViewModel>();
            WaitFor(() => home.BillPaymentList.Count == 4, "the bill-pay services");
            Tap(home.BillTypeCommand, TrafficFines);
            fine = Shown<PayTrafficFineViewModel>();
            OnMainThread(() =>
            {
                fine.TrafficFineNumber = "0212345678";
                fine.TrafficFineName = "Speeding";
            });
            Refused(() => fine.VerifyFineCommand.ExecuteAsync(), "This fine has already been paid");
        }

        [Fact]
        public void MetersAndPrepaidAmountsAreChecked()
        {
            var prepaid = Open<PrepaidViewModel>(Electricity);
            RulesSet(prepaid);

            OnMainThread(() => prepaid.MeterName = "Cottage");
            TapAndWait(() => prepaid.AddMeterCommand.ExecuteAsync());
            Assert.Equal("Please enter meter number", prepaid.Errors["MeterNumber"].Message);

            OnMainThread(() => prepaid.MeterNumber = "09999999999");
            Refused(() => prepaid.AddMeterCommand.ExecuteAsync(), "Invalid meter number");
            Assert.Single(prepaid.MeterList);

            Tap(prepaid.PayBillCommand, 0);
            var amount = Shown<PrepaidServiceAmountPayViewModel>();
            AmountsRefused(amount, entry => amount.AddAmountEntry = entry, amount.SubmitAmountCommand,
                (null, "Please enter amount"),
                ("-5", "Please enter valid amount"),
                ("ten", "Please enter valid amount"));
        }

        [Fact]
        public void AFailedElectricityVendShowsTheRefundAndFinishGoesHome()
        {
            lock (State.Sync)
            {
                State.Meters.Single(m => m.Number == "01234567890").VendFails = true;
            }

            var status = BuyElectricityForTheFlat(amount => amount.Add100Command);

            var receipt = Receipt(status, "Response Code");
            var payment = Payments().Last();
            Assert.Equal("Refunded", payment.Status);
            Assert.Equal("Transaction failed!", status.TransactionStatus);
            Assert.Equal(payment.PayuReference, receipt["Payu Reference"]);
            Assert.Equal("Successful", receipt["Refund Status"]);
            Assert.Equal("The electricity token could not be issued. Your payment has been refunded.", receipt["Message"]);

            Tap(status.PaymentFinishCommand);
            Shown<GlobalNavigationViewModel>();
        }

        [Fact]
        public void APaymentTheServerRefusesShowsATechnicalError()
        {
            var select = ToPayment("20");
            OnMainThread(() => select.IsVisaChecked = true);
            Tap(select.VisaCommand);
            Refused(() => select.PayNowCommand.ExecuteAsync(), "Please try again later.");
            Assert.Empty(Pending());
        }

        private BillPaymentsHomePageViewModel BillsHome()
        {
            SignIn();
            Tap(Shown<HomeViewModel>().BillAndPrepaidServiceCommand);
            var home = Shown<BillPaymentsHomePageViewModel>();
            WaitFor(() => home.BillPaymentList.Count == 4, "the bill-pay services");
            return home;
        }

        /// <summary>Signs in and opens a bill-pay service from the bills home.</summary>
        private TViewModel Open<TViewModel>(int service) where TViewModel : class, IMvxViewModel
        {
            Tap(BillsHome().BillTypeCommand, service);
            return Shown<TViewModel>();
        }

        private void Opens<TViewModel>(Action open, Func<TViewModel, string> seen, string expected)
            where TViewModel : class, IMvxViewModel
        {
            var home = Device.CurrentActivity;
            open();
            var screen = Shown<TViewModel>();
            WaitFor(() => seen(screen) == expected, typeof(TViewModel).Name + " showing " + expected);
            Device.Back();
            WaitFor(() => Device.CurrentActivity == home, "the bills home again");
        }

        /// <summary>Pays the Johannesburg EasyPay bill up to the payment method screen.</summary>
        private SelectPaymentViewModel ToPayment(string amount)
        {
            var bills = Open<PayBillsViewModel>(EasyPay);
            OnMainThread(() => bills.EasyPayEntry = "91234567890555");
            Tap(bills.VerifyBillCommand);
            var verify = Shown<VerifyBillViewModel>();
            OnMainThread(() => verify.AddAmountEntry = amount);
            Tap(verify.SubmitAmountCommand);
            return Shown<SelectPaymentViewModel>();
        }

        /// <summary>Buys electricity for the saved meter "Flat" with a quick amount, paid by card.</summary>
        private TransactionStatusViewModel BuyElectricityForTheFlat(Func<PrepaidServiceAmountPayViewModel, IMvxCommand> quickAmount)
        {
            var prepaid = Open<PrepaidViewModel>(Electricity);
            WaitFor(() => prepaid.MeterList.Count == 1, "the saved meter");
            Tap(prepaid.PayBillCommand, 0);
            var amount = Shown<PrepaidServiceAmountPayViewModel>();
            Tap(quickAmount(amount));
            Tap(amount.SubmitAmountCommand);
            return PayByCard();
        }

        /// <summary>Pays by credit card at PayU and comes back to the transaction status.</summary>
        private TransactionStatusViewModel PayByCard()
        {
            var select = Shown<SelectPaymentViewModel>();
            OnMainThread(() => select.IsCreditCardChecked = true);
            Tap(select.CreditCardCommand);
            Tap(select.PayNowCommand);
            Tap(Shown<OnlineBillPaymentViewModel>().TransactionStatusCommand);
            return Shown<TransactionStatusViewModel>();
        }

        /// <summary>The receipt lines, heading to value, once its last line is in.</summary>
        private static Dictionary<string, string> Receipt(TransactionStatusViewModel status, string lastHeading)
        {
            WaitFor(() => status.TransactionStatusList.ToList().Any(line => line.StartsWith(lastHeading + "|")), "the receipt");
            return OnMainThread(() => status.TransactionStatusList.Select(line => line.Split('|')).ToDictionary(p => p[0], p => p[1]));
        }

        /// <summary>
        /// Waits for the screen's rules: its Start sets them up only once its data is loaded and shown.
        /// </summary>
        private static void RulesSet<T>(BaseValidationViewModel<T> screen)
        {
            var validator = (ValidationHelper)typeof(BaseValidationViewModel<T>)
                .GetProperty("Validator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            WaitFor(() => !validator.ValidateAll().IsValid, screen.GetType().Name + " rules");
        }

        /// <summary>Each amount is refused with its message, and the payment screen does not open.</summary>
        private void AmountsRefused(BaseValidationViewModel<VerifyResponseData> screen, Action<string> enter, IMvxAsyncCommand submit,
            params (string Amount, string Message)[] amounts)
        {
            foreach (var (amount, message) in amounts)
            {
                OnMainThread(() => enter(amount));
                TapAndWait(() => submit.ExecuteAsync());
                Assert.Equal(message, screen.Errors["AddAmountEntry"].Message);
            }

            Assert.DoesNotContain(Navigated, vm => vm is SelectPaymentViewModel);
        }

        /// <summary>Taps a button and waits for what it does, so the next tap is not ignored.</summary>
        private static void TapAndWait(Func<Task> press)
        {
            var pressed = OnMainThread(press);
            Assert.True(pressed.Wait(Timeout), "the command did not finish");
        }

        /// <summary>Taps a button whose request the server or the app refuses with a technical error.</summary>
        private void Refused(Func<Task> press, string message)
        {
            TapAndWait(press);
            SeesError("Technical error", message);
        }

        private void SeesError(string heading, string message)
        {
            Shown<ErrorViewModel>();
            var view = Assert.IsType<ErrorView>(Device.CurrentActivity);
            Assert.Equal((heading, message), (view.FindViewById<TextView>(Resource.Id.heading).Text, view.FindViewById<TextView>(Resource.Id.message).Text));
            view.FindViewById<Button>(Resource.Id.close_view).PerformClick();
            WaitFor(() => !(Device.CurrentActivity is ErrorView), "the error closed");
        }

        private List<SavedBiller> SavedBillers()
        {
            lock (State.Sync)
            {
                return State.FindUserByEmail(SeededEmail).SavedBillers.ToList();
            }
        }

        private List<Payment> Payments()
        {
            lock (State.Sync)
            {
                return State.Payments.ToList();
            }
        }

        private List<Payment> Pending() => Payments().Where(p => p.Status == "Pending").ToList();
    }
}
