using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.Support.V7.Widget;
using Android.Widget;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Enumerations;
using Renroren.ViewModels;
using RenrorenApi;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class ClubCardTests : ShellTest
    {
        private static readonly DateTime QuarterStart = new DateTime(DateTime.Today.Year, ((DateTime.Today.Month - 1) / 3 * 3) + 1, 1);

        private static readonly string Quarter = QuarterStart.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " - " +
            QuarterStart.AddMonths(3).AddDays(-1).ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " ";

        private HomeViewModel SignInToHome()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            WaitFor(() => home.HasClubCard && home.MessageCount == 3, "the home dashboard");
            return home;
        }

        [Fact]
        public void TappingTheCardShowsSavedDetailsThenFreshOnes()
        {
            var home = SignInToHome();
            EditApi(api =>
            {
                api.FindUserByEmail(SeededEmail).LastName = "Mokoena";
                api.FindCard("0212345678901").Segments.Add(100007);
            });

            Connectivity.NetworkAccess = NetworkAccess.None;
            Tap(home.ScrollToRefreshCommand);
            WaitFor(() => !home.ShowScrollToRefresh, "the refresh to end");
            var card = Opens<ClubCardViewModel>(home.ViewClubCardCommand);
            Assert.Same(card, Shown<ClubCardViewModel>());
            Assert.Equal("Thandi Nkosi", card.FullName);
            Assert.Equal("0212345678901", card.ClubCardNumber);
            Assert.Equal(Convert.FromBase64String(Settings.ClubCardBarcode), card.BarcodeImage);
            Assert.Equal(ClubCardAttribute.None, card.ClubCardAttribute);
            Device.Back();

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            card = Opens<ClubCardViewModel>(home.ViewClubCardCommand);
            WaitFor(() => card.FullName == "Thandi Mokoena", "the fresh details");
            Assert.Equal(ClubCardAttribute.SeniorsClub, card.ClubCardAttribute);
            Assert.Equal(ClubCardAttribute.SeniorsClub, Settings.ClubCardAttributeType);
            Assert.False(card.WasShaken);
        }

        [Fact]
        public void ShakingThePhoneShowsTheCardWhenAllowedInSettings()
        {
            SignInToHome();
            var more = SelectTab<MoreMenuViewModel>(4);
            var settings = Opens<SettingsViewModel>(more.SettingsCommand);
            OnMainThread(() => settings.AllowShake = false);
            Device.Back();
            Assert.IsType<GlobalNavigationView>(Device.CurrentActivity);
            var before = Navigated.Count;
            Device.PushSensorEvent(SensorType.Accelerometer, 30f, 5f, SensorManager.GravityEarth);
            Assert.Equal(before, Navigated.Count);

            settings = Opens<SettingsViewModel>(more.SettingsCommand);
            OnMainThread(() => settings.AllowShake = true);
            Assert.True(Settings.AllowShakeForClubCard);
            Device.Back();
            before = Navigated.Count;
            Device.PushSensorEvent(SensorType.Accelerometer, 0f, 0f, SensorManager.GravityEarth);
            Assert.Equal(before, Navigated.Count);

            Thread.Sleep(600); // the detector ignores a shake within half a second of the last one
            Device.PushSensorEvent(SensorType.Accelerometer, 30f, 5f, SensorManager.GravityEarth);
            var card = NavigatedTo<ClubCardViewModel>();
            Assert.True(card.WasShaken);
            Assert.Same(card, Shown<ClubCardViewModel>());
            Assert.IsType<ClubCardView>(Device.CurrentActivity);
        }

        [Fact]
        public void RewardsTabShowsCashbackPointsQuarterAndBanner()
        {
            SignInToHome();
            var rewards = SelectTab<MyClubCardRewardsViewModel>(1);
            WaitFor(() => rewards.IsPromotionalBannerImageLoaded, "the ClubCard banner");

            Assert.Equal(152.40m, rewards.Cashback);
            Assert.Equal("R152", rewards.CashbackValue);
            Assert.Equal(new[] { "150", "200", "320", "844", "210" }, rewards.ClubCardRewardsList.Select(r => r.Points));
            Assert.Equal(1524, rewards.PointsActivityTotal);
            Assert.Equal(3048.50m, rewards.AmountSpentInAQuarter);
            Assert.Equal(Quarter, rewards.PointsActivityPeriod);
            Assert.Equal(Api.Address() + "/media/banners/clubcard.png", rewards.PromotionalBannerResponse.BannerImageUrl);
            var banner = Device.CurrentActivity.FindViewById<ImageButton>(Resource.Id.myClubCarRewardsPromotionsImage);
            WaitFor(() => banner.Drawable is BitmapDrawable, "the banner image");
            Assert.Equal("https://retailer.example/clubcard/double-points", OpensWebPage(rewards.OpenPromotionalBannerCommand));

            var rows = rewards.ClubCardRewardsList.ToDictionary(r => r.Title);
            Opens<PointsAndCashBackViewModel>(rewards.ClubCardRewardsCommand, rows["Renroren points"]);
            Opens<PartnerPointsViewModel>(rewards.ClubCardRewardsCommand, rows["Partner points"]);
            Assert.Equal("https://shop.example/mobileAppContent/partnerdiscoverypage?utm_medium=app&utm_source=app",
                OpensWebPage(rewards.ClubCardRewardsCommand, rows["Discovery Vitality"]));
            Assert.Equal("https://shop.example/mobileAppContent/partnerdoublepointpage?utm_medium=app&utm_source=app",
                OpensWebPage(rewards.ClubCardRewardsCommand, rows["Double points"]));
            var before = Navigated.Count;
            Tap(rewards.ClubCardRewardsCommand, rows["Pharmacy points"]);
            Assert.Equal(before, Navigated.Count);
            Opens<ClubCardViewModel>(rewards.ViewClubCardCommand);
        }

        [Fact]
        public void PointsAndCashbackListTheCashbackIssuedAndThePointsEarned()
        {
            SignInToHome();
            var points = Opens<PointsAndCashBackViewModel>(SelectTab<MyClubCardRewardsViewModel>(1).RenrorenPointsCommand);
            WaitFor(() => points.IsDataLoaded && points.RenrorenPointsList != null, "the points and cashback");

            Assert.Equal("R152", points.CashbackValue);
            Assert.Equal(152.40m, points.CashbackRewards.Cashback);
            Assert.Equal(new[] { 100.00m, 62.40m }, points.CashbackRewards.CashbackRewards.Select(c => c.Amount));
            Assert.Equal(new DateTime?[] { DateTime.Today.AddDays(-40), DateTime.Today.AddDays(-130) }, points.CashbackRewards.CashbackRewards.Select(c => c.IssueDate));
            Assert.Equal(new DateTime?[] { DateTime.Today.AddDays(140), DateTime.Today.AddDays(50) }, points.CashbackRewards.CashbackRewards.Select(c => c.ExpiryDate));
            Assert.Equal("150", points.PointsActivityTotalValue);
            Assert.Equal(Quarter, points.PointsActivityPeriod);
            var earned = points.RenrorenPointsActivity.RenrorenPoints;
            Assert.Equal(new[] { "Renroren Sea Point", "Renroren Gardens Centre", "Renroren online" }, earned.Select(p => p.Location));
            Assert.Equal(new[] { 64, 25, 110 }, earned.Select(p => p.Points));
            Assert.Equal(new[] { 320.00m, 125.40m, 550.00m }, earned.Select(p => p.Spent));
            Assert.Equal(DateTime.Today.AddDays(-3), earned[0].Date);
        }

        [Fact]
        public void PartnerPointsShowEachPartnerWithLogoPointsAndLinkAndTheBanner()
        {
            var home = SignInToHome();
            var partners = Opens<PartnerPointsViewModel>(home.EarnClubCardPointsCommand);
            WaitFor(() => partners.IsCustomerDataLoaded && partners.IsPromotionalBannerImageLoaded, "the partners and the banner");

            Assert.Equal(new[] { "Discovery Vitality", "FlyAway Miles" }, partners.PartnerPoints.Select(p => p.Name));
            Assert.Equal(new[] { 120, 80 }, partners.PartnerPoints.Select(p => p.Value));
            Assert.Equal(Api.Address() + "/media/partners/vitality.png", partners.PartnerPoints[0].PartnerLogoImageUrl);
            Assert.Equal("200", partners.PointsActivityTotalValue);

            var list = Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.patnerPointsListView);
            WaitFor(() => list.GetAdapter() != null, "the partner list");
            var rows = list.LayoutItems().Cast<PartnerPointsViewHolder>().ToList();
            Assert.Equal(new[] { "120", "80" }, rows.Select(r => r.Caption.Text));
            WaitFor(() => rows.All(r => r.Image.Drawable is BitmapDrawable), "the partner logos");

            Assert.Equal("https://retailer.example/partners/flyaway", OpensWebPage(new MvvmCross.Commands.MvxCommand(() => rows[1].ItemView.PerformClick())));
            Assert.Equal("https://retailer.example/clubcard/double-points", OpensWebPage(partners.OpenPromotionalBannerCommand));
        }

        [Fact]
        public void ClubCardActivityBreaksThePointsDownWithTheirTooltips()
        {
            var home = SignInToHome();
            var card = Opens<ClubCardViewModel>(home.ViewClubCardCommand);
            var activity = Opens<ClubCardActivityViewModel>(card.ViewActivityCommand);
            Assert.DoesNotContain(Device.Activities, a => a is ClubCardView);
            WaitFor(() => activity.PointsActivity.PointsBreakdown != null, "the points breakdown");

            var points = activity.PointsActivity;
            Assert.Equal(1524, points.PointsEarned);
            Assert.Equal(1524, points.PointsActivityTotal);
            Assert.Equal(3048.50m, points.AmountSpent);
            Assert.Equal(152.4m, points.EquivalentCashback);
            Assert.Equal("From " + Quarter.Replace(" - ", " to "), points.PointsActivityPeriod);
            Assert.Equal(152.40m, activity.CashbackRewards.Cashback);
            Assert.Equal(2, activity.CashbackRewards.CashbackRewards.Count);

            var rows = points.PointsBreakdown;
            Assert.Equal(new[] { "Renroren Points", "Partner Points", "Healthy Care", "Pharmacy Points", "Bonus Points" }, rows.Select(r => r.Name));
            Assert.Equal(new[] { "150", "200", "320", "210", "844" }, rows.Select(r => r.Value));
            Assert.Equal(new[] { true, true, false, true, true }, rows.Select(r => r.HasTooltip));
            Assert.Equal("Pharmacy Points are earned on dispensing fees or clinic services", rows[3].Tooltip);
            Assert.Equal(new[] { true, true, false, false, false }, rows.Select(r => r.ViewBreakdownCommand.CanExecute(null)));

            Opens<RenrorenPointsViewModel>(rows[0].ViewBreakdownCommand);
            Opens<PartnerPointsViewModel>(rows[1].ViewBreakdownCommand);
        }

        [Fact]
        public void CardScreensShowTheErrorScreenWhenTheServerRefusesTheCustomer()
        {
            var home = SignInToHome();
            EditApi(api => api.Tokens.Clear());
            Tap(home.ScrollToRefreshCommand);
            var refreshError = Shown<ErrorViewModel>();
            Assert.Equal("Connection error", refreshError.Heading);
            Assert.Equal("Please refresh the screen or try again later.", refreshError.Message);
            Assert.Equal("Hi Thandi!", home.Greeting);
            Device.Back();
            Shown<GlobalNavigationViewModel>();

            var before = Navigated.Count;
            SelectTab<MyClubCardRewardsViewModel>(1);
            WaitFor(() => Navigated.Skip(before).OfType<PharmacyErrorViewModel>().Any(e => e.Heading == "Error"), "the rewards error");

            var error = Opens<PharmacyErrorViewModel>(home.ViewClubCardCommand);
            Assert.Equal("Error", error.Heading);
            Assert.Equal("0800 000 000", error.LocalNumberMessage);
            Assert.Equal("Thandi Nkosi", NavigatedTo<ClubCardViewModel>().FullName);
        }
    }
}
