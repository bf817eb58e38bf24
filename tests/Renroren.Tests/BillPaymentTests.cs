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

            Opens<PayBillsViewModel>(() => home.BillTypeCommand.Execute(EasyPay), vm => vm.DescriptionTxt, "Enter the EasyPay number printed on your bill.");
            Opens<PrepaidViewModel>(() => home.BillTypeCommand.Execute(Electricity), vm => vm.DescriptionTxt, "Add your meter number to buy a token.");
            Opens<PayTrafficFineViewModel>(() => home.BillTypeCommand.Execute(TrafficFines), vm => vm.DescriptionTxt, "Enter the notice number on your fine.");
            Opens<PayDstvViewModel>(() => home.BillTypeCommand.Execute(Dstv), vm => vm.DescriptionTxt, "Enter your ID, smart card or customer number.");
            Opens<PaymentHistoryViewModel>(() => home.HistoryCommand.Execute(), vm => vm.BillPaymentHistoryList.Count.ToString(), "1");

            home.FinishCommand.Execute();
            WaitFor(() => Navigated.Last() is GlobalNavigationViewModel, "the home shell");
        }

        [Fact]
        public void PayAnEasyPayBill()
        {
            var bills = Open<PayBillsViewModel>(EasyPay);
            WaitFor(() => bills.BillList.Count == 1, "the saved billers");
            Assert.Equal("Cape Town rates", bills.BillList[0].BillerCustomName);
            Assert.Equal("Enter the EasyPay number printed on your bill.", bills.DescriptionTxt);

            bills.EasyPayEntry = "91234567890555";
            bills.VerifyBillCommand.Execute();

            var verify = Shown<VerifyBillViewModel>();
            Assert.Equal(new[] { "Vendor Name |City of Johannesburg", "Easypay Number  |91234567890555", "Min Amount |50.00" }, verify.BillDetailsList);
            verify.AddAmountEntry = "75";
            verify.SubmitAmountCommand.Execute();
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void PayDstv()
        {
            var dstv = Open<PayDstvViewModel>(Dstv);
            WaitFor(() => dstv.DescriptionTxt != null, "the DSTV screen loaded");
            Assert.Empty(dstv.DstvList);

            dstv.IDNumber = "12345678";
            dstv.AddAccountCommand.Execute();
            WaitFor(() => dstv.DstvList.Count == 1, "the account listed");
            Assert.Equal("DSTV-77123", dstv.DstvList[0].BillerCustomName);
            Assert.Contains(SavedBillers(), b => b.Type == "DSTV" && b.Number == "12345678" && b.Name == "DSTV-77123");

            dstv.DstvDetailsCommand.Execute(0);
            var detail = Shown<PayDstvAndBoxofficeDetailViewModel>();
            Assert.Contains("Surname |Nkosi", detail.DSTVDetailsList);
            Assert.Contains("Minimum Amount |R100.00", detail.DSTVDetailsList);
            detail.AddAmountEntry = "100";
            detail.ProceedCommand.Execute();
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void PayATrafficFine()
        {
            var fine = Open<PayTrafficFineViewModel>(TrafficFines);
            WaitFor(() => fine.NoteTxt != null, "the traffic fines screen loaded");
            Assert.Equal("Fines with a summons cannot be paid here.", fine.NoteTxt);

            fine.TrafficFineNumber = "0212345678";
            fine.TrafficFineName = "Speeding in town";
            fine.VerifyFineCommand.Execute();

            var detail = Shown<PayTrafficFinesDetailViewModel>();
            Assert.Contains("Offence Type |Speeding 80 in 60 zone", detail.TrafficFineDetailsList);
            Assert.Contains("Vehicle Registration Number |CA 123-456", detail.TrafficFineDetailsList);
            Assert.Equal("Amount Due |R500", detail.TrafficFineDetailsList.Last());
            detail.ProceedCommand.Execute();
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void BuyPrepaidElectricity()
        {
            var prepaid = Open<PrepaidViewModel>(Electricity);
            WaitFor(() => prepaid.MeterList.Count == 1, "the saved meter");

            prepaid.MeterName = "Cottage";
            prepaid.MeterNumber = "04444444444";
            prepaid.AddMeterCommand.Execute();
            WaitFor(() => prepaid.MeterList.Count == 2, "the new meter listed");
            Assert.Equal(new[] { "Flat", "Cottage" }, prepaid.MeterList.Select(m => m.BillerCustomName));
            Assert.Contains(SavedBillers(), b => b.Type == "PREPAIDELECTRICITY" && b.Number == "04444444444" && b.Name == "Cottage");

            prepaid.PayBillCommand.Execute(0);
            var amount = Shown<PrepaidServiceAmountPayViewModel>();
            Assert.Equal("Flat", amount.MeterName);
            Assert.Equal("01234567890", amount.MeterNumber);
            amount.Add500Command.Execute();
            Assert.Equal("500", amount.AddAmountEntry);
            amount.AddAmountEntry = "250";
            amount.SubmitAmountCommand.Execute();
            Shown<SelectPaymentViewModel>();
        }

        [Fact]
        public void ChooseAPaymentMethodAndPay()
        {
            var select = ToPayment("120,50");

            Tap(select.PayNowCommand.ExecuteAsync());
            SeesError("Error", "Select payment method");
            Assert.Empty(Pending());

            select.IsEftChecked = true;
            select.EftCommand.Execute();
            select.PayNowCommand.Execute();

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

            Tap(status.SaveBillCommand.ExecuteAsync());
            Assert.Equal("Please enter bill name", status.Errors["BillNameEntry"].Message);

            status.BillNameEntry = "Beach flat";
            status.SaveBillCommand.Execute();
            Shown<BillPaymentsHomePageViewModel>();
            Assert.Contains(SavedBillers(), b => b.Number == "01234567890" && b.Name == "Beach flat");
        }

        [Fact]
        public void PaymentHistoryOpensAReceipt()
        {
            BillsHome().HistoryCommand.Execute();
            var history = Shown<PaymentHistoryViewModel>();
            WaitFor(() => history.BillPaymentHistoryList.Count == 1, "the seeded order");
            Assert.Equal(("City of Cape Town", "450.00"), (history.BillPaymentHistoryList[0].BillName, history.BillPaymentHistoryList[0].TotalAmount));

            history.HistoryDetailsCommand.Execute(0);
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

            Tap(bills.VerifyBillCommand.ExecuteAsync());
            Assert.Equal("Please enter EasyPay name", bills.Errors["EasyPayEntry"].Message);

            bills.EasyPayEntry = "91234567890999";
            Refused(bills.VerifyBillCommand.ExecuteAsync(), "EasyPay Number is not payable");

            bills.EasyPayEntry = "91234567890000";
            Refused(bills.VerifyBillCommand.ExecuteAsync(), "Invalid EasyPay number");

            Connectivity.NetworkAccess = NetworkAccess.None;
            Tap(bills.BillDetailsCommand.ExecuteAsync(0));
            SeesError("No internet connectivity", "Please check if your mobile data is switched on or you are connected to a Wi-Fi network.");
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            bills.BillDetailsCommand.Execute(0);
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

            Tap(dstv.AddAccountCommand.ExecuteAsync());
            Assert.Equal("ID, Smart Card or Customer Number", dstv.Errors["IDNumber"].Message);

            dstv.IDNumber = "87654321";
            Refused(dstv.AddAccountCommand.ExecuteAsync(), "Customer Number is not payable");

            dstv.IDNumber = "11111111";
            Refused(dstv.AddAccountCommand.ExecuteAsync(), "Invalid customer number");
            Assert.DoesNotContain(SavedBillers(), b => b.Type == "DSTV");

            dstv.IDNumber = "12345678";
            dstv.AddAccountCommand.Execute();
            WaitFor(() => dstv.DstvList.Count == 1, "the account listed");
            dstv.DstvDetailsCommand.Execute(0);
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

            fine.TrafficFineNumber = "0212345678";
            Tap(fine.VerifyFineCommand.ExecuteAsync());
            Assert.Equal("Please enter EasyPay or Traffic name", fine.Errors["TrafficFineName"].Message);
            Assert.False(fine.Errors.ContainsKey("TrafficFineNumber"));

            fine.TrafficFineName = "Red light";
            fine.TrafficFineNumber = "0299999999";
            Refused(fine.VerifyFineCommand.ExecuteAsync(), "Notice Number / EasyPay Number is not payable");

            fine.TrafficFineNumber = "0200000000";
            Refused(fine.VerifyFineCommand.ExecuteAsync(), "Notice number not found");

            fine.TrafficFineNumber = "0212345678";
            fine.VerifyFineCommand.Execute();
            Shown<PayTrafficFinesDetailViewModel>().ProceedCommand.Execute();
            var status = PayByCard();
            var receipt = Receipt(status, "Amount paid");
            Assert.Equal("Red light", receipt["Fine Name"]);
            Assert.Equal("500.00", receipt["Amount paid"]);

            status.PayAnotherBillCommand.Execute();
            var home = Shown<BillPaymentsHomePageViewModel>();
            WaitFor(() => home.BillPaymentList.Count == 4, "the bill-pay services");
            home.BillTypeCommand.Execute(TrafficFines);
            fine = Shown<PayTrafficFineViewModel>();
            fine.TrafficFineNumber = "0212345678";
            fine.TrafficFineName = "Speeding";
            Refused(fine.VerifyFineCommand.ExecuteAsync(), "This fine has already been paid");
        }

        [Fact]
        public void MetersAndPrepaidAmountsAreChecked()
        {
            var prepaid = Open<PrepaidViewModel>(Electricity);
            RulesSet(prepaid);

            prepaid.MeterName = "Cottage";
            Tap(prepaid.AddMeterCommand.ExecuteAsync());
            Assert.Equal("Please enter meter number", prepaid.Errors["MeterNumber"].Message);

            prepaid.MeterNumber = "09999999999";
            Refused(prepaid.AddMeterCommand.ExecuteAsync(), "Invalid meter number");
            Assert.Single(prepaid.MeterList);

            prepaid.PayBillCommand.Execute(0);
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

            status.PaymentFinishCommand.Execute();
            Shown<GlobalNavigationViewModel>();
        }

        [Fact]
        public void APaymentTheServerRefusesShowsATechnicalError()
        {
            var select = ToPayment("20");
            select.IsVisaChecked = true;
            select.VisaCommand.Execute();
            Refused(select.PayNowCommand.ExecuteAsync(), "Please try again later.");
            Assert.Empty(Pending());
        }

        private BillPaymentsHomePageViewModel BillsHome()
        {
            SignIn();
            Shown<HomeViewModel>().BillAndPrepaidServiceCommand.Execute();
            var home = Shown<BillPaymentsHomePageViewModel>();
            WaitFor(() => home.BillPaymentList.Count == 4, "the bill-pay services");
            return home;
        }

        /// <summary>Signs in and opens a bill-pay service from the bills home.</summary>
        private TViewModel Open<TViewModel>(int service) where TViewModel : class, IMvxViewModel
        {
            BillsHome().BillTypeCommand.Execute(service);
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
            bills.EasyPayEntry = "91234567890555";
            bills.VerifyBillCommand.Execute();
            var verify = Shown<VerifyBillViewModel>();
            verify.AddAmountEntry = amount;
            verify.SubmitAmountCommand.Execute();
            return Shown<SelectPaymentViewModel>();
        }

        /// <summary>Buys electricity for the saved meter "Flat" with a quick amount, paid by card.</summary>
        private TransactionStatusViewModel BuyElectricityForTheFlat(Func<PrepaidServiceAmountPayViewModel, IMvxCommand> quickAmount)
        {
            var prepaid = Open<PrepaidViewModel>(Electricity);
            WaitFor(() => prepaid.MeterList.Count == 1, "the saved meter");
            prepaid.PayBillCommand.Execute(0);
            var amount = Shown<PrepaidServiceAmountPayViewModel>();
            quickAmount(amount).Execute();
            amount.SubmitAmountCommand.Execute();
            return PayByCard();
        }

        /// <summary>Pays by credit card at PayU and comes back to the transaction status.</summary>
        private TransactionStatusViewModel PayByCard()
        {
            var select = Shown<SelectPaymentViewModel>();
            select.IsCreditCardChecked = true;
            select.CreditCardCommand.Execute();
            select.PayNowCommand.Execute();
            Shown<OnlineBillPaymentViewModel>().TransactionStatusCommand.Execute();
            return Shown<TransactionStatusViewModel>();
        }

        /// <summary>The receipt lines, heading to value, once its last line is in.</summary>
        private static Dictionary<string, string> Receipt(TransactionStatusViewModel status, string lastHeading)
        {
            WaitFor(() => status.TransactionStatusList.ToList().Any(line => line.StartsWith(lastHeading + "|")), "the receipt");
            return status.TransactionStatusList.Select(line => line.Split('|')).ToDictionary(p => p[0], p => p[1]);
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
                enter(amount);
                Tap(submit.ExecuteAsync());
                Assert.Equal(message, screen.Errors["AddAmountEntry"].Message);
            }

            Assert.DoesNotContain(Navigated, vm => vm is SelectPaymentViewModel);
        }

        /// <summary>Presses a button and waits for what it does, so the next press is not ignored.</summary>
        private static void Tap(Task press)
        {
            Assert.True(press.Wait(Timeout), "the command did not finish");
        }

        /// <summary>Presses a button whose request the server or the app refuses with a technical error.</summary>
        private void Refused(Task press, string message)
        {
            Tap(press);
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
