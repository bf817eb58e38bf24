/*
 * Tests the ClubCard screens from sign-in onwards: the card itself, shake-to-show, the rewards
 * tab, points and cashback, partner points, the activity breakdown and the error screens. Each
 * test starts from SignInToHome. Some tests change server data or network access through EditApi
 * and Connectivity before acting. List screens are checked through AssertRows, which polls Rows
 * until the visible text of each row matches. Expected dates are computed from today, either as
 * the current calendar quarter or as day offsets, so the expected values move with the run date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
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
        /// <summary>
        /// The first month of the current quarter is found by integer division: in May, (5 - 1) / 3
        /// * 3 + 1 gives 4, so the quarter starts on 1 April.
        /// </summary>
        private static readonly DateTime QuarterStart = new DateTime(DateTime.Today.Year, ((DateTime.Today.Month - 1) / 3 * 3) + 1, 1);

        /// <summary>
        /// The end is the start plus three months less one day, for example 1 July less a day gives
        /// 30 June; the trailing space must stay, because gauge.Date is compared with this string
        /// exactly.
        /// </summary>
        private static readonly string Quarter = QuarterStart.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " - " +
            QuarterStart.AddMonths(3).AddDays(-1).ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " ";

        /// <summary>
        /// Returns the home view model only after the barcode has become a bitmap and the
        /// unread-message count reads 3, so later steps start from a fully loaded home screen.
        /// </summary>
        private HomeViewModel SignInToHome()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            Find<ImageView>(image => image.Drawable is BitmapDrawable, "the ClubCard barcode");
            WaitForUnreadMessages("3");
            return home;
        }

        /// <summary>Waits until the shown list with this id shows these texts, row by row.</summary>
        private static void AssertRows(int listId, params string[][] expected)
        {
            // Polls every 20 ms until the rows match or Timeout passes, then asserts on the last
            // rows read so a failure shows what was actually on screen.
            var clock = Stopwatch.StartNew();
            string[][] rows;
            // Rows are joined into lines first, because SequenceEqual on string arrays would
            // compare the inner arrays by reference rather than by their contents.
            while (!(rows = Rows(listId)).Select(Line).SequenceEqual(expected.Select(Line)) && clock.Elapsed < Timeout)
            {
                Thread.Sleep(20);
            }

            Assert.Equal(expected, rows);
        }

        private static string Line(string[] row) => string.Join(" | ", row);

        /// <summary>
        /// Uses DateTime's default ToString with the current culture, so expected cells match only
        /// when the screen formats dates the same way.
        /// </summary>
        private static string Day(int days) => DateTime.Today.AddDays(days).ToString();

        private static string[][] Rows(int listId)
        {
            var list = Find<RecyclerView>(view => view.Id == listId, "the list");
            return OnMainThread(() =>
            {
                // When the RecyclerView's child count differs from the adapter's item count,
                // LayoutItems is called first, so the rows read match the adapter's items.
                if (list.GetAdapter() != null && list.ChildCount != list.GetAdapter().ItemCount)
                {
                    list.LayoutItems();
                }

                // Each row is the text of the visible TextViews in one child's subtree, in
                // depth-first order; hidden TextViews are left out, so rows can have fewer cells
                // than views.
                return Enumerable.Range(0, list.ChildCount)
                    .Select(i => Descendants(list.GetChildAt(i)).OfType<TextView>().Where(text => text.Visibility == ViewStates.Visible)
                        .Select(text => text.Text).ToArray())
                    .ToArray();
            });
        }

        private static IEnumerable<View> Descendants(View view)
        {
            yield return view;
            // For a view that is not a ViewGroup the comparison is with null and yields false, so
            // only the view itself is returned.
            for (var i = 0; i < (view as ViewGroup)?.ChildCount; i++)
            {
                foreach (var child in Descendants(((ViewGroup)view).GetChildAt(i)))
                {
                    yield return child;
                }
            }
        }

        [Fact]
        public void TappingTheCardShowsSavedDetailsThenFreshOnes()
        {
            var home = SignInToHome();
            // The server-side surname and the card's segments are changed while the phone is
            // offline, so the first card screen can only show the saved details.
            EditApi(api =>
            {
                api.FindUserByEmail(SeededEmail).LastName = "Mokoena";
                api.FindCard("0212345678901").Segments.Add(100007);
            });

            Connectivity.NetworkAccess = NetworkAccess.None;
            Click("Refresh");
            WaitFor(() => !home.ShowScrollToRefresh, "the refresh to end");
            Opens<ClubCardViewModel>("My ClubCard");
            Assert.IsType<ClubCardView>(Device.CurrentActivity);
            WaitForText("Thandi Nkosi");
            WaitForText("0212345678901");
            Find<ImageView>(image => image.Drawable is BitmapDrawable, "the barcode");
            // While offline, no image on screen may be a ResourceDrawable; the Seniors Club mark
            // appears only after the fresh details load.
            Assert.Empty(Seen().OfType<ImageView>().Where(image => image.Drawable is ResourceDrawable));
            Click("OK");
            Shown<HomeViewModel>();

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            var card = Opens<ClubCardViewModel>("My ClubCard");
            WaitForText("Thandi Mokoena");
            Find<ImageView>(image => image.Drawable is ResourceDrawable, "the Seniors Club mark");
            Assert.Equal(ClubCardAttribute.SeniorsClub, Settings.ClubCardAttributeType);
            // A card opened by tapping must not be flagged as shaken, unlike the one in the shake
            // test.
            Assert.False(card.WasShaken);
        }

        [Fact]
        public void ShakingThePhoneShowsTheCardWhenAllowedInSettings()
        {
            SignInToHome();
            SelectTab<MoreMenuViewModel>(4);
            Click("Settings");
            // The shake setting is first turned off, and a strong sideways reading must then cause
            // no navigation.
            ToggleShake(from: true);
            Device.Back();
            Assert.IsType<GlobalNavigationView>(Device.CurrentActivity);
            var before = Navigated.Count;
            Device.PushSensorEvent(SensorType.Accelerometer, 30f, 5f, SensorManager.GravityEarth);
            Assert.Equal(before, Navigated.Count);

            Click("Settings");
            ToggleShake(from: false);
            Device.Back();
            before = Navigated.Count;
            // With the setting on, a reading with only gravity on the z axis must still not count
            // as a shake.
            Device.PushSensorEvent(SensorType.Accelerometer, 0f, 0f, SensorManager.GravityEarth);
            Assert.Equal(before, Navigated.Count);

            Thread.Sleep(600); // the detector ignores a shake within half a second of the last one
            Device.PushSensorEvent(SensorType.Accelerometer, 30f, 5f, SensorManager.GravityEarth);
            // The card opened by the shake must report WasShaken and be the one shown, in a
            // ClubCardView activity.
            var card = NavigatedTo<ClubCardViewModel>();
            Assert.True(card.WasShaken);
            Assert.Same(card, Shown<ClubCardViewModel>());
            Assert.IsType<ClubCardView>(Device.CurrentActivity);
            WaitForText("0212345678901");
        }

        /// <summary>Taps the Settings screen's shake switch, once it shows the saved setting; waits for the new one saved.</summary>
        private static void ToggleShake(bool from)
        {
            // The switch is found only once it shows the from state, so the click always flips a
            // known state.
            Find<SwitchCompat>(view => view.Text == "Shake to show my ClubCard" && view.Checked == from, "the shake switch " + (from ? "on" : "off"))
                .PerformClick();
            WaitFor(() => Settings.AllowShakeForClubCard == !from, "the shake setting saved");
        }

        /// <summary>The card error screen shows its heading and the number to call; Close closes it.</summary>
        private void SeesCardError()
        {
            // The card error uses the pharmacy error view model; the test checks its heading, the
            // phone number and that Close can be tapped.
            Shown<PharmacyErrorViewModel>();
            Find<TextView>(text => text.Text == "Error", "the error heading");
            WaitForText("0800 000 000");
            Click("Close");
        }

        [Fact]
        public void RewardsTabShowsCashbackPointsQuarterAndBannerAndItsRowsLeadOn()
        {
            SignInToHome();
            SelectTab<MyClubCardRewardsViewModel>(1);
            WaitForText("R152");
            var gauge = Device.CurrentActivity.FindViewById<Circle>(Resource.Id.circleView);
            // The gauge's fields are compared as strings, including the quarter text with its
            // trailing space.
            Assert.Equal("1524", gauge.PointsEarned);
            Assert.Equal(Quarter, gauge.Date);
            Assert.Equal("R250", gauge.MainTopText);
            Assert.Equal("R1000", gauge.MainBottomText);
            AssertRows(Resource.Id.myClubCardReward_view,
                new[] { "Renroren points", "Points earned shopping at Renroren", "150" },
                new[] { "Partner points", "Earn more of our partners", "200" },
                new[] { "Discovery Vitality", "Points earned on HealthyCare products", "320" },
                new[] { "Double points", "Earn Double points after you spend R1000", "844" },
                new[] { "Pharmacy points", "Points earned at Renroren Pharmacies", "210" });
            var banner = Device.CurrentActivity.FindViewById<ImageButton>(Resource.Id.myClubCarRewardsPromotionsImage);
            WaitFor(() => banner.Drawable is BitmapDrawable, "the banner image");
            Assert.Equal("https://retailer.example/clubcard/double-points", OpensWebPage("ClubCard promotion"));

            // Each rewards row leads somewhere different: two open screens, two open web pages
            // with tracking parameters, and Pharmacy points must leave the navigation count
            // unchanged.
            Visits<PointsAndCashBackViewModel>(() => ClickRow("Renroren points"));
            Visits<PartnerPointsViewModel>(() => ClickRow("Partner points"));
            Assert.Equal("https://shop.example/mobileAppContent/partnerdiscoverypage?utm_medium=app&utm_source=app",
                OpensWebPage(() => ClickRow("Discovery Vitality")));
            Assert.Equal("https://shop.example/mobileAppContent/partnerdoublepointpage?utm_medium=app&utm_source=app",
                OpensWebPage(() => ClickRow("Double points")));
            var before = Navigated.Count;
            ClickRow("Pharmacy points");
            Assert.Equal(before, Navigated.Count);
            Visits<ClubCardViewModel>("View my ClubCard");
        }

        [Fact]
        public void PointsAndCashbackListTheCashbackIssuedAndThePointsEarned()
        {
            SignInToHome();
            SelectTab<MyClubCardRewardsViewModel>(1);
            ClickRow("Renroren points");
            Shown<PointsAndCashBackViewModel>();
            WaitForText("Renroren Points", "R152", Quarter);
            Assert.Contains("150", Texts());

            // The cashback list is checked before any tab is picked; selecting tab 0 switches to
            // the per-store points list, and tab 1 brings back a screen showing Date Loaded.
            AssertRows(Resource.Id.recyclerView2,
                new[] { Day(-40), "R100.00", Day(140) },
                new[] { Day(-130), "R62.40", Day(50) });

            var tabs = Device.CurrentActivity.FindViewById<TabLayout>(Resource.Id.tab_layout);
            OnMainThread(() => tabs.GetTabAt(0).Select());
            WaitForText("Click Store");
            AssertRows(Resource.Id.recyclerView1,
                new[] { "Renroren Sea Point", Day(-3), "64", "R320.00" },
                new[] { "Renroren Gardens Centre", Day(-11), "25", "R125.40" },
                new[] { "Renroren online", Day(-24), "110", "R550.00" });
            OnMainThread(() => tabs.GetTabAt(1).Select());
            WaitForText("Date Loaded");
        }

        [Fact]
        public void PartnerPointsShowEachPartnerWithLogoPointsAndLinkAndTheBanner()
        {
            SignInToHome();
            Opens<PartnerPointsViewModel>("Earn ClubCard Points");
            WaitForText("Partner points", "200", Quarter);

            var list = Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.patnerPointsListView);
            WaitFor(() => list.GetAdapter() != null, "the partner list");
            // The view holders are kept so the test can wait for each partner logo and click the
            // second row directly.
            var rows = list.LayoutItems().Cast<PartnerPointsViewHolder>().ToList();
            AssertRows(Resource.Id.patnerPointsListView, new[] { "120" }, new[] { "80" });
            WaitFor(() => rows.All(r => r.Image.Drawable is BitmapDrawable), "the partner logos");

            Assert.Equal("https://retailer.example/partners/flyaway", OpensWebPage(() => rows[1].ItemView.PerformClick()));
            Assert.Equal("https://retailer.example/clubcard/double-points", OpensWebPage("ClubCard promotion"));
        }

        [Fact]
        public void ClubCardActivityBreaksThePointsDownWithTheirTooltips()
        {
            SignInToHome();
            Opens<ClubCardViewModel>("My ClubCard");
            Opens<ClubCardActivityViewModel>("View activity");
            Shown<ClubCardActivityViewModel>();
            // Opening the activity screen from the card must leave no ClubCardView among the open
            // activities.
            Assert.DoesNotContain(Device.Activities, a => a is ClubCardView);

            // The quarter appears here as From start to end, so the same computed text is reused
            // with its separator replaced.
            WaitForText("From " + Quarter.Replace(" - ", " to "), "1524", "R3048.50", "R152.40");
            AssertRows(Resource.Id.cashbackrewards_recyclerview,
                new[] { Day(-40), "R100.00", Day(140) },
                new[] { Day(-130), "R62.40", Day(50) });
            AssertRows(Resource.Id.recyclerView,
                new[] { "Renroren Points", "150", "ClubCard Points earned when shopping at Renroren" },
                new[] { "Partner Points", "200", "ClubCard Points earned when you purchase goods or service from our partners" },
                new[] { "Healthy Care", "320" },
                new[] { "Pharmacy Points", "210", "Pharmacy Points are earned on dispensing fees or clinic services" },
                new[] { "Bonus Points", "844", "Bonus Points are extra points earned, like Double Bonus Points" });

            Opens<RenrorenPointsViewModel>("Renroren Points");
            Visits<PartnerPointsViewModel>("Partner Points");
            var before = Navigated.Count;
            Click("Pharmacy Points");
            Assert.Equal(before, Navigated.Count);
        }

        [Fact]
        public void CardScreensShowTheErrorScreenWhenTheServerRefusesTheCustomer()
        {
            SignInToHome();
            // Clearing the server's tokens makes the next refresh fail, which must show the
            // connection error screen and, after Close, the navigation screen greeting.
            EditApi(api => api.Tokens.Clear());
            Click("Refresh");
            Shown<ErrorViewModel>();
            WaitForText("Connection error");
            WaitForText("Please refresh the screen or try again later.");
            Click("Close");
            Shown<GlobalNavigationViewModel>();
            WaitForText("Hi Thandi!");

            SelectTab<MyClubCardRewardsViewModel>(1);
            SeesCardError();

            // From the rewards tab, View my ClubCard first shows the card error; after it closes,
            // the card screen still shows the saved name.
            Opens<PharmacyErrorViewModel>("View my ClubCard");
            SeesCardError();
            Shown<ClubCardViewModel>();
            WaitForText("Thandi Nkosi");
        }
    }
}
