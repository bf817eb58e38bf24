/*
 * Drives the donate-cashback screens through their Android views and checks both what they show
 * and what ends up in the API's State. OpenCharities signs in, opens the charity list and waits
 * for the seeded balance of R152.40; OpenCharity then opens one charity's details. Each test reads
 * or changes State only inside State.Sync. Donation history rows are read back through Donations
 * and compared in order by WaitForDonations.
 */
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Widget;
using RenrorenApi.State;
using Renroren.Droid;
using Renroren.Droid.Views.DonateCashback;
using Renroren.ViewModels.DonateCashback;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class DonateCashbackTests : WishListAppTest
    {
        /// <summary>
        /// The signed-in customer's card, looked up in State to check its cashback balance after a
        /// donation.
        /// </summary>
        private const string CardNumber = "0212345678901";

        [Fact]
        public void DonatingCashbackToACharityShowsTheNewTotalsAndTheDonationInItsHistory()
        {
            OpenCharities();
            // R10.00 is the customer's donations total before this test, from the Ocean Care
            // donation already in State.
            Assert.Subset(Texts().ToHashSet(), new[] { "R10.00", "Donate your cashback", "Give your ClubCard cashback to a charity of your choice." }.ToHashSet());
            foreach (var charity in new[] { "Helping Hand Trust", "Ocean Care", "Animal Rescue SA" })
            {
                WaitForText(charity);
            }

            OpenCharity("Helping Hand Trust");
            WaitForText("Feeds and clothes children in need across South Africa.");
            Type("Amount to donate", "20.50");
            Click("Donate");

            WaitForText("Thank you for your donation");
            // The new balance is 152.40 - 20.50 = 131.90.
            WaitForText("R131.90");
            // The total donated rises from R10.00 to 10.00 + 20.50 = R30.50.
            Assert.Contains("R30.50", Texts());
            Assert.DoesNotContain("Donate", Texts());
            lock (State.Sync)
            {
                Assert.Equal(131.90m, State.FindCard(CardNumber).CashbackBalance);
                // Single also proves that only one R01 donation exists, so this is the donation
                // just made. The next test shows R01 listed as Helping Hand Trust.
                Assert.Equal(20.50m, State.Donations.Single(d => d.ReasonCode == "R01").Amount);
            }

            Click("Share");
            Assert.Equal("Brightway", Share.Requests.Last().Title);

            Click("Donation history");
            Shown<DonationHistoryViewModel>();
            WaitForDonations("Helping Hand Trust Amount: R20.50");

            // The first Back leaves the history for the charity's details, and the second leaves
            // the details for the charity list. The list must still show the new balance and
            // total.
            Device.Back();
            Device.Back();
            Shown<DonateCashbackHomePageViewModel>();
            WaitForText("R131.90");
            Assert.Contains("R30.50", Texts());
        }

        [Fact]
        public void DonationNeedsAnAmountWithinTheCashbackAndAConnection()
        {
            OpenCharities();
            OpenCharity("Ocean Care");

            Click("Donate");
            WaitForText("Please enter cashback value");
            // 152.41 is one cent over the 152.40 balance.
            Donate("152.41");
            WaitForText("Insufficient cashback available");
            // Zero is refused with its own message, separate from the empty-field one.
            Donate("0");
            WaitForText("Please enter valid cashback value");

            Connectivity.NetworkAccess = NetworkAccess.None;
            Donate("5");
            WaitForText("No internet connectivity");
            lock (State.Sync)
            {
                // None of the refused or offline attempts moved money. The balance stays at the
                // seeded value, and Donations still holds only its one seeded entry.
                Assert.Equal(152.40m, State.FindCard(CardNumber).CashbackBalance);
                Assert.Single(State.Donations);
            }
        }

        [Fact]
        public void DonationHistoryIsFilteredByCharity()
        {
            lock (State.Sync)
            {
                // Adds a second donation, so the history has two charities to filter between.
                State.Donations.Add(new Donation { ClubCardNumber = CardNumber, ReasonCode = "R01", Amount = 5m, DaysAgo = 2 });
            }

            OpenCharities();
            Click("Donation history");
            Shown<DonationHistoryViewModel>();
            // Ocean Care's R10.00 is listed before the R5.00 added above.
            WaitForDonations("Ocean Care Amount: R10.00", "Helping Hand Trust Amount: R5.00");
            Assert.Equal(new[] { "All charities", "Helping Hand Trust", "Ocean Care" }, SpinnerItems(Find<Spinner>(s => true, "the charity filter")));

            PickFromSpinner("Ocean Care");
            WaitForDonations("Ocean Care Amount: R10.00");
            PickFromSpinner("All charities");
            WaitForDonations("Ocean Care Amount: R10.00", "Helping Hand Trust Amount: R5.00");

            // A charity's own history opens filtered on it.
            Device.Back();
            OpenCharity("Helping Hand Trust");
            Click("Donation history");
            // A Count of 2 means a second history screen was opened, not the list-wide one from
            // earlier in this test.
            WaitFor(() => Navigated.OfType<DonationHistoryViewModel>().Count() == 2, "the charity's history");
            WaitForDonations("Helping Hand Trust Amount: R5.00");
        }

        private void OpenCharities()
        {
            SignInToHome();
            Click("Donate Cashback");
            Shown<DonateCashbackHomePageViewModel>();
            WaitForText("R152.40");
        }

        /// <summary>Taps the charity's row and waits for its details.</summary>
        private void OpenCharity(string name)
        {
            ClickRow(name);
            // Each charity's details use the same view model, Ocean Care's included.
            Shown<HelpingHandTrustViewModel>();
            WaitForText(name);
        }

        private static void Donate(string amount)
        {
            Type("Amount to donate", amount);
            Click("Donate");
        }

        /// <summary>Waits until the history lists these donations (charity and amount), in order.</summary>
        private static void WaitForDonations(params string[] donations)
        {
            // SequenceEqual makes order and count matter, so an extra or missing row keeps the
            // wait going.
            WaitFor(() => Donations().SequenceEqual(donations), "the donations " + string.Join(", ", donations));
        }

        private static string[] Donations()
        {
            // Until the history's recycler is on the current activity, this returns an empty list
            // instead of throwing, so WaitFor keeps polling.
            var list = Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.donation_recycler);
            return list == null ? new string[0] : list.LayoutItems()
                .Cast<DonationHistoryView.DonationRecyclerViewHolder>()
                .Select(row => row.DonationName.Text + " " + row.DonationAmount.Text)
                .ToArray();
        }
    }
}
