using System.Linq;
using Android.App;
using RenrorenApi.State;
using Renroren.ViewModels;
using Renroren.ViewModels.DonateCashback;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class DonateCashbackTests : WishListAppTest
    {
        private const string CardNumber = "0212345678901";

        [Fact]
        public void DonatingCashbackToACharityShowsTheNewTotals()
        {
            var charities = OpenCharities();
            Assert.Equal(("R152.40", "R10.00"), (charities.Cashback, charities.CashbackDonated));
            Assert.Equal(new[] { "Helping Hand Trust", "Ocean Care", "Animal Rescue SA" }, charities.Charities.Select(c => c.CharityName));

            var charity = OpenCharity(charities, 0);
            Assert.Equal("Feeds and clothes children in need across South Africa.", charity.CharityDescription);
            OnMainThread(() => charity.AmountToDonateEntry = "20.50");
            Tap(charity.DonateCommand);

            WaitFor(() => charity.IsTransactionSucessVisibility, "the donation to go through");
            Assert.False(charity.IsDonateVisibility);
            Assert.Equal(("R131.90", "R30.50"), (charity.CashbackAvailableToDonate, charity.CashbackDonated));
            lock (State.Sync)
            {
                Assert.Equal(131.90m, State.FindCard(CardNumber).CashbackBalance);
                Assert.Equal(20.50m, State.Donations.Single(d => d.ReasonCode == "R01").Amount);
            }

            Tap(charity.ShareCommand);
            Assert.Equal("Brightway", Share.Requests.Last().Title);
        }

        [Fact]
        public void DonationNeedsAnAmountWithinTheCashbackAndAConnection()
        {
            var charity = OpenCharity(OpenCharities(), 1);

            Assert.Equal("Please enter cashback value", DonationError(charity, null));
            Assert.Equal("Insufficient cashback available", DonationError(charity, "152.41"));
            Assert.Equal("Please enter valid cashback value", DonationError(charity, "0"));

            Connectivity.NetworkAccess = NetworkAccess.None;
            OnMainThread(() => charity.AmountToDonateEntry = "5");
            Tap(charity.DonateCommand);
            var error = Shown<ErrorViewModel>();
            Assert.Equal("No internet connectivity", error.Heading);

            lock (State.Sync)
            {
                Assert.Equal(152.40m, State.FindCard(CardNumber).CashbackBalance);
                Assert.Single(State.Donations);
            }
        }

        [Fact]
        public void DonationHistoryIsFilteredByCharity()
        {
            lock (State.Sync)
            {
                State.Donations.Add(new Donation { ClubCardNumber = CardNumber, ReasonCode = "R01", Amount = 5m, DaysAgo = 2 });
            }

            var charities = OpenCharities();
            Tap(charities.TotalCashbackCommand);
            var history = OpenHistory();
            Assert.Equal(new[] { "All charities", "Helping Hand Trust", "Ocean Care" }, history.CharityDetailsMaps.Select(m => m.Value));
            Assert.Equal(new[] { "Ocean Care:R10.00", "Helping Hand Trust:R5.00" }, Listed(history));

            OnMainThread(() => history.SelectedCharityAsync(2));
            Assert.Equal(new[] { "Ocean Care:R10.00" }, Listed(history));
            OnMainThread(() => history.SelectedCharityAsync(0));
            Assert.Equal(2, history.CharityHistoryList.Count);

            Device.Back();
            var charity = OpenCharity(charities, 0);
            Tap(charity.DonationHistoryViewCommand, charity.CharityName);

            WaitFor(() => Navigated.OfType<DonationHistoryViewModel>().Count() == 2, "the charity's history");
            Assert.Equal(new[] { "Helping Hand Trust:R5.00" }, Listed(OpenHistory()));
        }

        private DonateCashbackHomePageViewModel OpenCharities()
        {
            Tap(SignInToHome().DonateCashbackServiceCommand);
            var charities = Shown<DonateCashbackHomePageViewModel>();
            WaitFor(() => charities.IsDataLoaded, "the charities");
            return charities;
        }

        private HelpingHandTrustViewModel OpenCharity(DonateCashbackHomePageViewModel charities, int index)
        {
            Tap(charities.HelpingHandTrustServiceCommand, index);
            var charity = Shown<HelpingHandTrustViewModel>();
            WaitFor(() => charity.CharityName == charities.Charities[index].CharityName, "the charity's details");
            return charity;
        }

        private DonationHistoryViewModel OpenHistory()
        {
            var history = Shown<DonationHistoryViewModel>();
            WaitFor(() => history.CharityDetailsMaps.Count > 0, "the donation history");
            return history;
        }

        private static string DonationError(HelpingHandTrustViewModel charity, string amount)
        {
            OnMainThread(() => charity.AmountToDonateEntry = amount);
            Tap(charity.DonateCommand);
            return charity.Errors["AmountToDonateEntry"].Message;
        }

        private static string[] Listed(DonationHistoryViewModel history)
        {
            return history.CharityHistoryList.Select(d => d.CharityName + ":" + d.Amount).ToArray();
        }
    }
}
