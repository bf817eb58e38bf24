/*
 * End-to-end tests of the store locator. They cover stores near the device's position or found by
 * text, paging on scroll, and the All, Pharmacy and Clinic tabs. They also cover offline results,
 * location failures, store details and picking a pharmacy for the script profile. Tests set the
 * position, the location state and the permission through CrossGeolocator and CrossPermissions.
 * They add or remove API stores with EditApi. The private helpers at the end read the screen: List
 * selects a tab and returns its recycler view, Rows turns each row into its texts through TextsIn,
 * and DetailLines does the same for the store detail list. These helpers touch views only inside
 * OnMainThread.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RenrorenApi.State;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Enumerations;
using Renroren.ViewModels;
using Renroren.ViewModels.AlertViewModel;
using Xamarin.Essentials;
using Xunit;
using Fragment = Android.Support.V4.App.Fragment;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace Renroren.Tests
{
    public class StoreLocatorTests : ShellTest
    {
        /// <summary>
        /// The message contains a line break, so WaitForText must match it including the "\n".
        /// </summary>
        private const string EnableLocation = "Enable location access in settings to view stores nearest to you\nor search for one above.";

        private const string SearchField = "Search by town, suburb or store";

        /// <summary>Mill Street, Gardens: the seeded Gardens Centre store is nearest, then Sea Point, Claremont ...</summary>
        private static readonly Position Gardens = new Position(-33.93, 18.42);

        [Fact]
        public void StoresNearMeAreListedNearestFirstInTheirTabs()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            SignInToTheLocator();

            WaitForText("Renroren Gardens Centre");
            // Rows(0) is the All tab, and row[0] is each store's name; the seven seeded stores are
            // listed nearest first.
            Assert.Equal(new[] { "Renroren Gardens Centre", "Renroren Sea Point", "Renroren Claremont", "Renroren Tyger Valley",
                "Renroren Rosebank Mall", "Renroren Sandton City", "Renroren Gateway" }, Rows(0).Select(row => row[0]));
            // A row's texts are the name, the full address and the distance with one decimal.
            Assert.Equal(new[] { "Renroren Gardens Centre", "Gardens Centre, Mill Street, Gardens, Cape Town, 8001", "0.6" }, Rows(0)[0]);
            Assert.Equal(new[] { "3.4", "7.0" }, Rows(0).Skip(1).Take(2).Select(row => row[2]));
            // The Pharmacy and Clinic tabs list only the subset of the same stores that offer each
            // service, keeping the same order.
            Assert.Equal(new[] { "Renroren Gardens Centre", "Renroren Sea Point", "Renroren Claremont", "Renroren Sandton City", "Renroren Gateway" },
                Rows(1).Select(row => row[0]));
            Assert.Equal(new[] { "Renroren Sea Point", "Renroren Claremont", "Renroren Sandton City" }, Rows(2).Select(row => row[0]));
        }

        [Fact]
        public void ScrollingToTheEndAddsTheFollowingStores()
        {
            // The added latitudes run from -23.9 (i = 0) to -27.9 (i = 4), so a higher i lies
            // nearer to Gardens. With the seven seeded stores this makes twelve, and only ten fit
            // on the first page.
            EditApi(state =>
            {
                for (var i = 0; i < 5; i++)
                {
                    state.Stores.Add(new Store { Id = 2001 + i, DisplayName = "Renroren Polokwane " + i, Town = "Polokwane", Latitude = -23.9 - i, Longitude = 29.45 });
                }
            });

            CrossGeolocator.CurrentPosition = Gardens;
            SignInToTheLocator();
            WaitForText("Renroren Gardens Centre");
            Assert.Equal(10, Rows(0).Length);

            // Scrolling to the end of the list loads the next page. It brings the last two stores,
            // Polokwane 1 and then Polokwane 0, which are the farthest.
            OnMainThread(() => List(0).ScrollBy(0, 500));

            WaitForText("Renroren Polokwane 1");
            Assert.Equal(new[] { "Renroren Polokwane 1", "Renroren Polokwane 0" }, Rows(0).Skip(10).Select(row => row[0]));
        }

        [Fact]
        public void LocationOffTimeoutAndNoPermissionAreHandled()
        {
            SignInToTheMoreMenu();

            // Location off: the info message, and the results tabs take the user to the app's settings.
            CrossGeolocator.GeolocationEnabled = false;
            // CrossGeolocator is static, so finally turns location back on even if a step fails;
            // later steps need it.
            try
            {
                OpenLocator();
                Shown<InfoViewModel>();
                WaitForText(EnableLocation);
                Device.Back();
                Shown<StoreLocatorViewModel>();
                Click("Location settings");
                // With location off, Location settings opens the app's details page in the system
                // settings, addressed as package:<name>.
                var settings = Device.ExternalIntents.Last();
                Assert.Equal(Android.Provider.Settings.ActionApplicationDetailsSettings, settings.Action);
                Assert.Equal("package:" + Device.PackageName, settings.Data.ToString());
                Device.Back();
            }
            finally
            {
                CrossGeolocator.GeolocationEnabled = true;
            }

            // No fix in time.
            CrossGeolocator.PositionError = new TaskCanceledException();
            OpenLocator();
            Shown<InfoViewModel>();
            WaitForText("Unable to detect your current location. Try searching instead.");
            Device.Back();
            // The first Back closes the message and the second closes the locator, leaving the
            // More menu for the next OpenLocator.
            Device.Back();

            // Permission denied: the view asks for it and searches only once Android reports it granted.
            CrossGeolocator.PositionError = null;
            CrossGeolocator.CurrentPosition = Gardens;
            CrossPermissions.SetStatus(Permission.Location, PermissionStatus.Denied);
            // Infos are counted before opening, so the check below proves that a denied permission
            // shows no message and searches nothing.
            var infos = Navigated.OfType<InfoViewModel>().Count();
            OpenLocator();
            Shown<StoreLocatorViewModel>();
            Assert.Empty(Rows(0));
            Assert.Equal(infos, Navigated.OfType<InfoViewModel>().Count());
            CrossPermissions.SetStatus(Permission.Location, PermissionStatus.Granted);
            var view = (StoreLocatorView)Device.CurrentActivity;
            // The grant result is delivered the way Android would, on the main thread. Only then
            // does the locator search and list the stores.
            OnMainThread(() => view.OnRequestPermissionsResult(
                1, new[] { "android.permission.ACCESS_FINE_LOCATION" }, new[] { Android.Content.PM.Permission.Granted }));
            WaitForText("Renroren Gardens Centre");
        }

        [Fact]
        public void OfflineShowsTheLastResultsAndCachedDetails()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            SignInToTheLocator();
            WaitForText("Renroren Gardens Centre");
            // The names in all three tabs are kept, and Sea Point's details are opened online, so
            // both can be compared once offline.
            var online = Enumerable.Range(0, 3).Select(tab => Rows(tab).Select(row => row[0]).ToArray()).ToArray();
            ClickRow("Renroren Sea Point");
            WaitForText("Store & pharmacy");
            Device.Back();
            Device.Back();

            Connectivity.NetworkAccess = NetworkAccess.None;
            OpenLocator();

            WaitForText("Renroren Gardens Centre");
            // Offline, the tabs show the last results again and Sea Point's details still load,
            // unlike the offline text search in TextSearchNeedsThreeCharactersAndTheNetwork.
            Assert.Equal(online, Enumerable.Range(0, 3).Select(tab => Rows(tab).Select(row => row[0]).ToArray()));
            ClickRow("Renroren Sea Point");
            WaitForText("Store & pharmacy");
            Assert.Contains("Adelphi Centre, Main Road, Sea Point, Cape Town, 8005", Texts());
        }

        [Fact]
        public void StoresFoundByTextAreListed()
        {
            SignInToTheLocator();

            // The surrounding spaces are trimmed, as the "near Johannesburg" heading shows.
            Type(SearchField, " Johannesburg ");
            Click("Search");

            WaitForText("Renroren Sandton City");
            Assert.Contains("We found these stores near Johannesburg", Texts());
            Assert.Equal(new[] { "Renroren Rosebank Mall", "Renroren Sandton City" }, Rows(0).Select(row => row[0]));
            Assert.Equal(new[] { "Renroren Sandton City" }, Rows(1).Select(row => row[0]));
        }

        [Fact]
        public void ScrollingAfterATextSearchAddsTheFollowingStores()
        {
            // Twelve matching stores give one page of ten, and a scroll brings the remaining two.
            EditApi(state =>
            {
                for (var i = 0; i < 12; i++)
                {
                    state.Stores.Add(new Store { Id = 2001 + i, DisplayName = "Renroren Polokwane " + i, Town = "Polokwane", Latitude = -23.9, Longitude = 29.45 });
                }
            });

            SignInToTheLocator();
            Type(SearchField, "Polokwane");
            Click("Search");
            WaitFor(() => Rows(0).Length == 10, "the first page of stores");

            OnMainThread(() => List(0).ScrollBy(0, 500));

            WaitFor(() => Rows(0).Length == 12, "the second page of stores");
        }

        [Fact]
        public void TextSearchNeedsThreeCharactersAndTheNetwork()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            SignInToTheLocator();
            WaitForText("Renroren Gardens Centre");

            // The keyboard's action key searches too.
            Type(SearchField, "Ca ");
            PressKeyboardAction(SearchField);
            WaitForText("At least 3 characters are required");
            Assert.Equal(7, Rows(0).Length);

            Type(SearchField, "Nowhere");
            Click("Search");
            // A search with no match empties the list and removes the length message.
            WaitForText("No stores found");
            Assert.Empty(Rows(0));
            Assert.DoesNotContain("At least 3 characters are required", Texts());

            // Unlike the offline nearby search, an offline text search shows the connectivity
            // error.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Type(SearchField, "Claremont");
            Click("Search");
            Shown<ErrorViewModel>();
            WaitForText("No internet connectivity");
        }

        [Fact]
        public void StoreDetailsShowHoursAndPhonesAndOpenTheMapOrCall()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            SignInToTheLocator();

            ClickRow("Renroren Sea Point");

            Shown<StoreDetailViewModel>();
            Assert.IsType<StoreDetailView>(Device.CurrentActivity);
            WaitForText("Clinic");
            Assert.Contains("Renroren Sea Point", Texts());
            Assert.Contains("Adelphi Centre, Main Road, Sea Point, Cape Town, 8005", Texts());
            Assert.DoesNotContain("Select this pharmacy", Texts());
            // Each detail line is its texts joined by "=", such as "Mon=08:00 - 20:00" for a day
            // and its hours.
            var lines = DetailLines();
            Assert.Equal("Store & pharmacy", lines[0]);
            Assert.Equal("Mon=08:00 - 20:00", lines[1]);
            Assert.Contains("Christmas Day=Closed", lines);
            Assert.Equal(new[] { "Store telelphone=021 439 1234", "Pharmacy tel=021 439 1235", "Pharmacy fax=021 439 1236" },
                lines.SkipWhile(l => !l.StartsWith("Store tel")).Take(3));
            Assert.Equal(new[] { "Clinic", "Mon=08:30 - 16:30" }, lines.SkipWhile(l => l != "Clinic").Take(2));
            // The Clinic heading is followed by the days Mon to Sun, so index 7 is Sunday.
            Assert.Equal("Sun=Closed", lines.SkipWhile(l => l != "Clinic").ElementAt(7));

            // The phone numbers can be called, the fax cannot.
            Click("021 439 1235");
            var call = Device.ExternalIntents.Last();
            // The number opens a tel: URI with its spaces removed.
            Assert.Equal((Intent.ActionView, "tel:0214391235"), (call.Action, call.Data.ToString()));
            Click("021 439 1236");
            // Tapping the fax number adds no intent, so the last intent is still the call.
            Assert.Same(call, Device.ExternalIntents.Last());

            Click("Directions");

            var map = Device.ExternalIntents.Last();
            Assert.Equal(Intent.ActionView, map.Action);
            // The geo: URI carries the store's coordinates, and its encoded query repeats them
            // with a label.
            Assert.StartsWith("geo:-33.917999,18.386?q=-33.917999%2C18.386%28Northwind%20Renroren%20Sea%20Point%2C%20Adelphi", map.Data.ToString());
        }

        [Fact]
        public void UnknownStoreGivesAnError()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            SignInToTheLocator();
            WaitForText("Renroren Gardens Centre");
            // The list already shows the store, so only the detail request finds it gone.
            EditApi(state => state.Stores.RemoveAll(s => s.Id == 1002));

            ClickRow("Renroren Gardens Centre");

            Shown<ErrorViewModel>();
            WaitForText("Unexpected error", "Unable to retrieve store details.");
        }

        [Fact]
        public void PickedPharmacyReachesTheScriptProfile()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            SignIn();
            // The script profile needs the pharmacy status that the home loads after sign-in.
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredAndValidated, "the pharmacy status");
            SelectTab<PharmacyMenuViewModel>(2);
            Click("Script profile");
            var profile = Shown<ScriptProfileViewModel>();
            WaitForText("Renroren Sea Point");

            Click("Select a different pharmacy");
            Shown<StoreLocatorViewModel>();
            WaitForText("Renroren Claremont");

            // A store without a pharmacy cannot be picked.
            ClickRow("Renroren Tyger Valley");
            WaitForText("Willie van Schoor Drive");
            Assert.DoesNotContain("Select this pharmacy", Texts());
            Device.Back();
            ClickRow("Renroren Claremont");
            WaitForText("Select this pharmacy");

            Click("Select this pharmacy");

            // Selecting the pharmacy returns to the same profile instance and closes both the
            // locator and the detail screens.
            Assert.Same(profile, Shown<ScriptProfileViewModel>());
            WaitForText("Renroren Claremont", "Cavendish Square, Dreyer Street, Claremont, Cape Town, 7708");
            Assert.DoesNotContain(Device.Activities, a => a is StoreLocatorView || a is StoreDetailView);
            Click("Save");
            WaitForText("Your details have been updated.");
            // Saving appends the chosen store's id as the patient's last preferred pharmacy.
            Assert.Equal("1003", State.FindPatient("500101").PreferredPharmacies.Last());
        }

        /// <summary>Signs in and shows the More menu, which holds the way to the store locator.</summary>
        private void SignInToTheMoreMenu()
        {
            SignIn();
            SelectTab<MoreMenuViewModel>(4);
        }

        /// <summary>Signs in and opens the store locator from the More menu.</summary>
        private void SignInToTheLocator()
        {
            SignInToTheMoreMenu();
            OpenLocator();
        }

        /// <summary>On the More menu: taps Store locator (the locator opens, and may show a message on top).</summary>
        private void OpenLocator()
        {
            Opens<StoreLocatorViewModel>("Store locator");
        }

        /// <summary>The results list of a tab (0 All, 1 Pharmacy, 2 Clinic), showing that tab as a tap on it does.</summary>
        private static MvxRecyclerView List(int tab)
        {
            // The tab is selected first, as a tap would do, before its page's fragment view is
            // searched for the results list.
            return OnMainThread(() =>
            {
                var activity = Device.CurrentActivity;
                activity.FindViewById<TabLayout>(Resource.Id.tabLayouty).GetTabAt(tab).Select();
                var page = (Fragment)activity.FindViewById<ViewPager>(Resource.Id.viewPager).Pages[tab];
                return page.View.FindViewById<MvxRecyclerView>(Resource.Id.retailerSearchResults_storeSearchResultsRecylerView);
            });
        }

        /// <summary>The stores a tab lists: each row's texts (name, address, distance).</summary>
        private static string[][] Rows(int tab)
        {
            var list = List(tab);
            // The list is fetched first, because List runs its own OnMainThread; the rows are then
            // read in a second call on the main thread.
            return OnMainThread(() => list.LayoutItems().Select(holder => TextsIn(holder.ItemView)).ToArray());
        }

        /// <summary>The store's detail lines shown: each line's texts joined by "=", blank lines left out.</summary>
        private static string[] DetailLines()
        {
            // Rows whose texts are all empty join to "" and are dropped, so the indexes used by
            // the tests skip blank rows.
            return OnMainThread(() => Device.CurrentActivity.FindViewById<MvxRecyclerView>(Resource.Id.storeDetailsClubCardOffers_recyclerView)
                .LayoutItems().Select(holder => string.Join("=", TextsIn(holder.ItemView))).Where(line => line.Length > 0).ToArray());
        }

        /// <summary>
        /// Collects texts depth first in child order. A TextView, and so also a Button, gives its
        /// own text. A ViewGroup gives its children's texts, and any other view gives none.
        /// </summary>
        private static string[] TextsIn(View view)
        {
            return view is TextView text ? new[] { text.Text }
                : Enumerable.Range(0, (view as ViewGroup)?.ChildCount ?? 0).SelectMany(i => TextsIn(((ViewGroup)view).GetChildAt(i))).ToArray();
        }
    }
}
