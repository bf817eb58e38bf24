using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Droid.Views.BillPayments;
using Renroren.ViewModels;
using Renroren.ViewModels.BillPayments;
using RenrorenApi.State;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class BillPaymentTests : AppTest
    {
        private const string DstvNumber = "ID, smart card or customer number";
        private const string FineNumber = "Notice or EasyPay number";

        [Fact]
        public void BillsHomeListsTheServicesAndOpensEachOne()
        {
            BillsHome();

            Assert.IsType<BillPaymentsHomePageView>(Device.CurrentActivity);
            // Equal on the first text of every row shown: no other list row is on screen.
            Assert.Equal(new[] { "Pay bills", "Prepaid electricity", "Traffic fines", "DSTV and BoxOffice" }, Rows().Select(row => row[0]));
            var shown = Texts();
            Assert.Contains("1", shown);
            Assert.Contains(shown, text => text.StartsWith("Last payment "));

            // "Payment history" is a button, not a list row; Opens taps it with Click.
            Opens("Pay bills", "Enter the EasyPay number printed on your bill.");
            Opens("Prepaid electricity", "Add your meter number to buy a token.");
            Opens("Traffic fines", "Enter the notice number on your fine.");
            Opens("DSTV and BoxOffice", "Enter your ID, smart card or customer number.");
            Opens("Payment history", "Amount: 450.00");

            Click("Close");
            WaitFor(() => Navigated.Last() is GlobalNavigationViewModel, "the home shell");
        }

        [Fact]
        public void PayAnEasyPayBillAndSaveTheBiller()
        {
            Open("Pay bills");
            WaitForRow("Cape Town rates");
            Type("EasyPay number", "91234567890555");
            Click("Verify");

            var bill = Details("Min Amount");
            // The seeded Johannesburg bill has a minimum of 50.00. The 75 typed next is above it.
            Assert.Equal(("City of Johannesburg", "91234567890555", "50.00"), (bill["Vendor Name"], bill["Easypay Number"], bill["Min Amount"]));
            Type("Amount", "75");
            Click("Pay");
            PayBy("Credit card");

            var receipt = Details("Amount paid");
            var payment = Payments().Last();
            Assert.Equal(("Paid", "BILLPAYMENT", "91234567890555", 75m), (payment.Status, payment.Type, payment.Number, payment.Amount));
            WaitForText("Transaction Successfull");
            Assert.Equal((payment.TransId, "91234567890555", "75.00"), (receipt["Transaction ID"], receipt["EasyPay Number"], receipt["Amount paid"]));

            Click("Save biller");
            // The first Save biller has no name and is refused with an error under the field.
            Assert.Equal("Please enter bill name", ErrorOf("Bill name"));
            Type("Bill name", "Joburg rates");
            Click("Save biller");
            Shown<BillPaymentsHomePageViewModel>();
            Assert.Contains(SavedBillers(), b => b.Type == "BILLPAYMENT" && b.Number == "91234567890555" && b.Name == "Joburg rates");
        }

        [Fact]
        public void PayDstv()
        {
            Open("DSTV and BoxOffice");
            Type(DstvNumber, "12345678");
            Click("Add account");

            ClickRow("DSTV-77123");
            Assert.Contains(SavedBillers(), b => b.Type == "DSTV" && b.Number == "12345678" && b.Name == "DSTV-77123");
            var account = Details("Minimum Amount");
            Assert.Equal(("Nkosi", "R100.00"), (account["Surname"], account["Minimum Amount"]));
            Type("Amount", "100");
            Click("Proceed");
            PayBy("Credit card");

            var receipt = Details("Amount paid");
            var payment = Payments().Last();
            Assert.Equal(("Paid", "DSTV", "12345678"), (payment.Status, payment.Type, payment.Number));
            Assert.Equal(("DSTV-77123", payment.TransId, "12345678", "100.00"),
                (receipt["Vendor"], receipt["Transaction ID"], receipt["EasyPay Number"], receipt["Amount paid"]));
            // The account is already saved, so the receipt offers no Save biller.
            Assert.DoesNotContain("Save biller", Texts());
        }

        [Fact]
        public void PayATrafficFineOnlyOnce()
        {
            Open("Traffic fines");
            WaitForText("Fines with a summons cannot be paid here.");
            VerifyFine("0212345678", "Speeding in town");

            var fine = Details("Amount Due");
            Assert.Equal(("Speeding 80 in 60 zone", "CA 123-456", "R500"), (fine["Offence Type"], fine["Vehicle Registration Number"], fine["Amount Due"]));
            Click("Proceed");
            PayBy("Credit card");

            var receipt = Details("Amount paid");
            Assert.Equal(("Speeding in town", "0212345678", "500.00"), (receipt["Fine Name"], receipt["Notice Number / EasyPay Number"], receipt["Amount paid"]));
            Assert.Equal(("Paid", 500m), (Payments().Last().Status, Payments().Last().Amount));

            Click("Pay another bill");
            Shown<BillPaymentsHomePageViewModel>();
            ClickRow("Traffic fines");
            // The same notice with another name is refused once paid.
            VerifyFine("0212345678", "Speeding");
            SeesError("Technical error", "This fine has already been paid");
        }

        [Fact]
        public void BuyPrepaidElectricity()
        {
            Open("Prepaid electricity");
            WaitForRow("Flat");
            Type("Meter name", "Cottage");
            Type("Meter number", "04444444444");
            Click("Add meter");

            WaitForRow("Cottage");
            // The added meter is listed after the seeded one.
            Assert.Equal(new[] { "Flat", "Cottage" }, Rows().Select(row => row[0]));
            Assert.Contains(SavedBillers(), b => b.Type == "PREPAIDELECTRICITY" && b.Number == "04444444444" && b.Name == "Cottage");

            ClickRow("Flat");
            Shown<PrepaidServiceAmountPayViewModel>();
            Assert.Contains("01234567890", Texts());
            Click("R500");
            // A quick-amount button fills the Amount field with the number only. R200 then
            // replaces the 500.
            Assert.Equal("500", FieldText("Amount"));
            Click("R200");
            Click("Pay");
            PayBy("Credit card");

            var receipt = Details("Receiver Message");
            var payment = Payments().Last();
            WaitForText("Transaction Successfull");
            Assert.Equal(("200.00", "01234567890", payment.Prepaid.Token, "26.09", payment.Prepaid.Sequence),
                (receipt["Amount paid"], receipt["Meter Number"], receipt["Token"], receipt["Vat Amount"], receipt["TNS"]));
            Assert.StartsWith(payment.Prepaid.Token, receipt["Sales Token"]);
            Assert.DoesNotContain("Save biller", Texts());
        }

        [Fact]
        public void ChooseAPaymentMethodAndPay()
        {
            // A comma is taken as the decimal separator: "120,50" is recorded as 120.50.
            ToPayment("120,50");

            Click("Pay now");
            SeesError("Error", "Select payment method");
            // A refused Pay now records no payment.
            Assert.Empty(Pending());

            Click("Credit card");
            Click("Instant EFT");
            // The radio buttons are exclusive: picking Instant EFT unchecks Credit card.
            Assert.Equal(new[] { false, true, false }, OnMainThread(() => Seen().OfType<RadioButton>().Select(radio => radio.Checked).ToList()));
            Click("Pay now");

            Shown<OnlineBillPaymentViewModel>();
            var payment = Assert.Single(Pending());
            Assert.Equal(("EFT_PRO", 120.50m, "BILLPAYMENT", "91234567890555", "City of Johannesburg"),
                (payment.PayType, payment.Amount, payment.Type, payment.Number, payment.BillerName));
            // The web view opens PayU with the reference of the pending payment.
            Assert.Equal("https://secure.payu.example/rpp.do?PayUReference=" + payment.PayuReference,
                OnMainThread(() => Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview).Url));
        }

        [Fact]
        public void APaymentTheServerRefusesShowsATechnicalError()
        {
            ToPayment("20");
            Click("Visa Checkout");
            Click("Pay now");
            SeesError("Technical error", "Please try again later.");
            Assert.Empty(Pending());
        }

        [Fact]
        public void PaymentHistoryOpensAReceipt()
        {
            BillsHome();
            Click("Payment history");
            Shown<PaymentHistoryViewModel>();
            ClickRow("City of Cape Town");

            var receipt = Details("Amount paid");
            Assert.IsType<TransactionStatusView>(Device.CurrentActivity);
            // Single: the seeded user starts with exactly one payment, the one listed in the
            // history.
            Assert.Equal(("91234567890123", "450.00", Payments().Single().TransId),
                (receipt["EasyPay Number"], receipt["Amount paid"], receipt["Transaction ID"]));
            Assert.DoesNotContain("Save biller", Texts());

            Click("Close");
            WaitFor(() => Device.CurrentActivity is PaymentHistoryView, "the payment history again");
            Click("Pay a bill");
            Shown<PayBillsViewModel>();
        }

        [Fact]
        public void EasyPayNumbersAndAmountsAreChecked()
        {
            Open("Pay bills");
            Click("Verify");
            Assert.Equal("Please enter EasyPay name", ErrorOf("EasyPay number"));

            Type("EasyPay number", "91234567890999");
            Click("Verify");
            SeesError("Technical error", "EasyPay Number is not payable");

            Type("EasyPay number", "91234567890000");
            Click("Verify");
            SeesError("Technical error", "Invalid EasyPay number");

            // Set on the Connectivity stub; it is restored right after the error, so later lookups
            // go through.
            Connectivity.NetworkAccess = NetworkAccess.None;
            ClickRow("Cape Town rates");
            SeesError("No internet connectivity", "Please check if your mobile data is switched on or you are connected to a Wi-Fi network.");
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            var bills = Shown<PayBillsViewModel>();
            // The lookup that failed offline must have finished, so the next tap is not made while
            // the command cannot run.
            WaitFor(() => bills.BillDetailsCommand.CanExecute(0), "the offline lookup finished");
            ClickRow("Cape Town rates");
            Assert.Equal("City of Cape Town", Details("Min Amount")["Vendor Name"]);
            // Null submits the field as it is, empty here. "R20" is not read as a number and
            // counts as no amount.
            AmountsRefused("Pay",
                (null, "Please enter amount"),
                ("0", "Please enter valid amount"),
                ("R20", "Please enter amount"));
        }

        [Fact]
        public void DstvAccountsAndAmountsAreChecked()
        {
            Open("DSTV and BoxOffice");
            Click("Add account");
            Assert.Equal("ID, Smart Card or Customer Number", ErrorOf(DstvNumber));

            Type(DstvNumber, "87654321");
            Click("Add account");
            SeesError("Technical error", "Customer Number is not payable");

            Type(DstvNumber, "11111111");
            Click("Add account");
            SeesError("Technical error", "Invalid customer number");
            // Refused numbers leave no saved DSTV biller.
            Assert.DoesNotContain(SavedBillers(), b => b.Type == "DSTV");

            Type(DstvNumber, "12345678");
            Click("Add account");
            ClickRow("DSTV-77123");
            Details("Minimum Amount");
            // 99.99 is below the account's minimum of R100.00.
            AmountsRefused("Proceed",
                (null, "Please enter amount"),
                ("0", "Please enter valid amount"),
                ("99.99", "Please enter the amount greater than Minimum Amount"));
        }

        [Fact]
        public void TrafficFineNumbersAreChecked()
        {
            Open("Traffic fines");
            Type(FineNumber, "0212345678");
            Click("Verify");
            Assert.Equal("Please enter EasyPay or Traffic name", ErrorOf("Fine name"));
            // Only the missing fine name is flagged; the number field shows no error.
            Assert.Null(ErrorOf(FineNumber));

            VerifyFine("0299999999", "Red light");
            SeesError("Technical error", "Notice Number / EasyPay Number is not payable");

            VerifyFine("0200000000", "Red light");
            SeesError("Technical error", "Notice number not found");
        }

        [Fact]
        public void MetersAndPrepaidAmountsAreChecked()
        {
            Open("Prepaid electricity");
            Type("Meter name", "Cottage");
            Click("Add meter");
            Assert.Equal("Please enter meter number", ErrorOf("Meter number"));

            Type("Meter number", "09999999999");
            Click("Add meter");
            SeesError("Technical error", "Invalid meter number");
            // The refused meter is not added to the list.
            Assert.Equal(new[] { "Flat" }, Rows().Select(row => row[0]));

            ClickRow("Flat");
            AmountsRefused("Pay",
                (null, "Please enter amount"),
                ("0", "Please enter valid amount"),
                ("-5", "Please enter amount"),
                ("ten", "Please enter amount"));
        }

        [Fact]
        public void AFailedElectricityVendShowsTheRefundAndCloseGoesHome()
        {
            // Set before opening the screen, so the meter's vend fails and the payment is
            // refunded.
            EditApi(state => state.Meters.Single(m => m.Number == "01234567890").VendFails = true);

            Open("Prepaid electricity");
            ClickRow("Flat");
            Click("R100");
            Click("Pay");
            PayBy("Credit card");

            var receipt = Details("Response Code");
            var payment = Payments().Last();
            WaitForText("Transaction failed!");
            Assert.Equal("Refunded", payment.Status);
            Assert.Equal((payment.PayuReference, "Successful", "The electricity token could not be issued. Your payment has been refunded."),
                (receipt["Payu Reference"], receipt["Refund Status"], receipt["Message"]));

            Click("Close");
            // Close on a failed vend goes to the home shell, not back to the bills home.
            Shown<GlobalNavigationViewModel>();
        }

        /// <summary>Signs in and opens the bills home; its list of services is shown.</summary>
        private void BillsHome()
        {
            SignIn();
            Click("Bills & Prepaid Services");
            Shown<BillPaymentsHomePageViewModel>();
            // The last service row shows only once the list has loaded.
            WaitForRow("DSTV and BoxOffice");
        }

        /// <summary>Signs in and taps a service in the bills home.</summary>
        private void Open(string service)
        {
            BillsHome();
            ClickRow(service);
        }

        private void Opens(string label, string shown)
        {
            // The activity instance is kept, so going back must return to this very bills home.
            var home = Device.CurrentActivity;
            if (label == "Payment history")
            {
                Click(label);
            }
            else
            {
                ClickRow(label);
            }

            WaitForText(shown);
            Device.Back();
            WaitFor(() => Device.CurrentActivity == home, "the bills home again");
        }

        private static void VerifyFine(string number, string name)
        {
            Type(FineNumber, number);
            Type("Fine name", name);
            Click("Verify");
        }

        /// <summary>Pays the Johannesburg EasyPay bill up to the payment method screen.</summary>
        private void ToPayment(string amount)
        {
            Open("Pay bills");
            Type("EasyPay number", "91234567890555");
            Click("Verify");
            Type("Amount", amount);
            Click("Pay");
            Shown<SelectPaymentViewModel>();
        }

        /// <summary>Picks the payment method, pays at PayU and taps Done, which shows the transaction status.</summary>
        private void PayBy(string method)
        {
            Shown<SelectPaymentViewModel>();
            Click(method);
            Click("Pay now");
            Shown<OnlineBillPaymentViewModel>();
            Click("Done");
            Shown<TransactionStatusViewModel>();
        }

        private static void WaitForRow(string text)
        {
            // Only the first direct text of each row is compared.
            WaitFor(() => Rows().Any(row => row[0] == text), "a list row " + text);
        }

        /// <summary>The texts of each list row shown.</summary>
        private static List<List<string>> Rows()
        {
            // Only TextViews that are direct children of a row count; texts nested deeper are left
            // out.
            return OnMainThread(() => Seen()
                .Where(view => view.Parent is RecyclerView)
                .OfType<ViewGroup>()
                .Select(row => Enumerable.Range(0, row.ChildCount).Select(row.GetChildAt).OfType<TextView>().Select(text => text.Text).ToList())
                .ToList());
        }

        /// <summary>The detail rows shown (bill details, receipt), heading to value, once a row with the heading is in.</summary>
        private static Dictionary<string, string> Details(string heading)
        {
            var details = new Dictionary<string, string>();
            WaitFor(() =>
            {
                // Rebuilt on every poll, so rows from a screen that has since closed do not
                // linger.
                details.Clear();
                // A detail row has exactly two texts. The heading is trimmed, the value kept as
                // shown, and a repeated heading keeps the later value.
                foreach (var row in Rows().Where(row => row.Count == 2))
                {
                    details[row[0].Trim()] = row[1];
                }

                return details.ContainsKey(heading);
            }, "a detail row " + heading);
            return details;
        }

        /// <summary>The error shown under the field with this hint, or null.</summary>
        private static string ErrorOf(string hint)
        {
            return OnMainThread(() =>
            {
                // Single throws at once when no layout, or more than one, has this hint; there is
                // no wait.
                var field = Seen().OfType<TextInputLayout>().Single(layout => layout.Hint == hint);
                return field.ErrorEnabled ? field.Error : null;
            });
        }

        private static string FieldText(string hint)
        {
            // Unlike Field, only the TextInputLayout's hint is compared.
            var field = Find<EditText>(edit => (edit.Parent as TextInputLayout)?.Hint == hint, $"a field \"{hint}\"");
            return OnMainThread(() => field.Text);
        }

        /// <summary>Each amount typed is refused with its message under the field, and the payment screen does not open.</summary>
        private void AmountsRefused(string submit, params (string Amount, string Message)[] amounts)
        {
            foreach (var (amount, message) in amounts)
            {
                if (amount != null)
                {
                    Type("Amount", amount);
                }

                Click(submit);
                Assert.Equal(message, ErrorOf("Amount"));
            }

            // Checked over everything navigated since the launch, so a refusal that briefly opened
            // the payment screen still fails.
            Assert.DoesNotContain(Navigated, vm => vm is SelectPaymentViewModel);
        }

        /// <summary>
        /// The error screen shows the heading and message; Close takes the user back to the screen, once its busy
        /// indicator (shown while the refused request ran) is gone, as a user waits for it before tapping again.
        /// </summary>
        private void SeesError(string heading, string message)
        {
            Shown<ErrorViewModel>();
            var view = Assert.IsType<ErrorView>(Device.CurrentActivity);
            Assert.Equal((heading, message), OnMainThread(() =>
                (view.FindViewById<TextView>(Resource.Id.heading).Text, view.FindViewById<TextView>(Resource.Id.message).Text)));
            Click("Close");
            // IsBusy is read by reflection; a screen without the property counts as idle.
            WaitFor(() => !(Device.CurrentActivity is ErrorView) && !OnScreen().Any(screen => screen.GetType().GetProperty("IsBusy")?.GetValue(screen) is true),
                "the error closed and the screen idle");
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
