using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RenrorenApi.State;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using Renroren.ViewModels.AlertViewModel;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class StoreLocatorTests : ShellTest
    {
        private const string EnableLocation = "Enable location access in settings to view stores nearest to you\nor search for one above.";

        /// <summary>Mill Street, Gardens: the seeded Gardens Centre store is nearest, then Sea Point, Claremont ...</summary>
        private static readonly Position Gardens = new Position(-33.93, 18.42);

        [Fact]
        public void StoresNearMeAreListedNearestFirstInTheirTabs()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            var locator = OpenLocator(SignIn());

            WaitFor(() => locator.StoreResultsAll.HasResults, "stores near me");
            Assert.Equal(new[] { 1002, 1001, 1003, 1004, 1006, 1005, 1007 }, Ids(locator.StoreResultsAll));
            Assert.Equal(new[] { "0.6", "3.4", "7.0" }, locator.StoreResultsAll.StoreList.Take(3).Select(s => s.DistanceAway));
            Assert.Equal("Renroren Gardens Centre", locator.StoreResultsAll.StoreList[0].StoreName);
            Assert.Equal("Gardens Centre, Mill Street, Gardens, Cape Town, 8001", locator.StoreResultsAll.StoreList[0].AddressSummary);
            Assert.Equal(new[] { 1002, 1001, 1003, 1005, 1007 }, Ids(locator.StoreResultsPharmacy));
            Assert.Equal(new[] { 1001, 1003, 1005 }, Ids(locator.StoreResultsClinic));
            Assert.Equal(7, locator.TotalResults);
        }

        [Fact]
        public void NextPageAddsTheFollowingStores()
        {
            lock (State.Sync)
            {
                for (var i = 0; i < 5; i++)
                {
                    State.Stores.Add(new Store { Id = 2001 + i, DisplayName = "Renroren Polokwane " + i, Town = "Polokwane", Latitude = -23.9 - i, Longitude = 29.45 });
                }
            }

            CrossGeolocator.CurrentPosition = Gardens;
            var locator = OpenLocator(SignIn());
            WaitFor(() => locator.StoreResultsAll.HasResults, "the first page");
            Assert.Equal(10, locator.StoreResultsAll.StoreList.Count);
            Assert.Equal(12, locator.TotalResults);

            Tap(locator.StoreResultsAll.NextPageCommand);

            WaitFor(() => locator.StoreResultsAll.StoreList.Count == 12, "the second page");
            Assert.Equal(new[] { 2002, 2001 }, Ids(locator.StoreResultsAll).Skip(10));
            Assert.Equal(1, locator.CurrentPageNumber);
        }

        [Fact]
        public void LocationOffTimeoutAndNoPermissionAreHandled()
        {
            var home = SignIn();

            // Location off: the info message, and the results tabs take the user to the app's settings.
            CrossGeolocator.GeolocationEnabled = false;
            try
            {
                var locator = OpenLocator(home);
                Assert.Equal(EnableLocation, Shown<InfoViewModel>().Message);
                Device.Back();
                Tap(locator.StoreResultsAll.GoToSettingsCommand);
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
            OpenLocator(Shown<GlobalNavigationViewModel>());
            Assert.Equal("Unable to detect your current location. Try searching instead.", Shown<InfoViewModel>().Message);
            Device.Back();
            Device.Back();

            // Permission denied: the view asks for it and searches only once Android reports it granted.
            CrossGeolocator.PositionError = null;
            CrossGeolocator.CurrentPosition = Gardens;
            CrossPermissions.SetStatus(Permission.Location, PermissionStatus.Denied);
            var infos = Navigated.OfType<InfoViewModel>().Count();
            var denied = OpenLocator(Shown<GlobalNavigationViewModel>());
            Assert.Empty(denied.StoreResultsAll.StoreList);
            Assert.Equal(infos, Navigated.OfType<InfoViewModel>().Count());
            CrossPermissions.SetStatus(Permission.Location, PermissionStatus.Granted);
            var view = (StoreLocatorView)Device.CurrentActivity;
            OnMainThread(() => view.OnRequestPermissionsResult(
                1, new[] { "android.permission.ACCESS_FINE_LOCATION" }, new[] { Android.Content.PM.Permission.Granted }));
            WaitFor(() => denied.StoreResultsAll.HasResults, "stores near me once granted");
        }

        [Fact]
        public void OfflineShowsTheLastResultsAndCachedDetails()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            var home = SignIn();
            var online = OpenLocator(home);
            WaitFor(() => online.StoreResultsAll.HasResults, "stores near me");
            Tap(online.StoreResultsAll.StoreClickedCommand, online.StoreResultsAll.StoreList[1]);
            WaitFor(() => Shown<StoreDetailViewModel>().StoreDetails.Any(), "the store's details");
            Device.Back();
            Device.Back();

            Connectivity.NetworkAccess = NetworkAccess.None;
            var offline = OpenLocator(Shown<GlobalNavigationViewModel>());

            Assert.NotSame(online, offline);
            WaitFor(() => offline.StoreResultsAll.HasResults, "the last results");
            Assert.Equal(Ids(online.StoreResultsAll), Ids(offline.StoreResultsAll));
            Assert.Equal(Ids(online.StoreResultsClinic), Ids(offline.StoreResultsClinic));
            Tap(offline.StoreResultsAll.StoreClickedCommand, offline.StoreResultsAll.StoreList[1]);
            var detail = Shown<StoreDetailViewModel>();
            WaitFor(() => detail.StoreDetails.Any(), "the cached details");
            Assert.Equal("Renroren Sea Point", detail.StoreName);
        }

        [Fact]
        public void StoresFoundByTextAreListed()
        {
            var locator = OpenLocator(SignIn());

            OnMainThread(() => locator.SearchCriteria = " Johannesburg ");
            Tap(locator.SearchCommand);

            WaitFor(() => locator.StoreResultsAll.HasResults, "the matching stores");
            Assert.Equal(new[] { "Renroren Rosebank Mall", "Renroren Sandton City" }, locator.StoreResultsAll.StoreList.Select(s => s.StoreName));
            Assert.Equal(new[] { 1005 }, Ids(locator.StoreResultsPharmacy));
            Assert.Equal("We found these stores near Johannesburg", locator.StoreResultsAll.FoundStores);
        }

        [Fact]
        public void TextSearchNeedsThreeCharactersAndTheNetwork()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            var locator = OpenLocator(SignIn());
            WaitFor(() => locator.StoreResultsAll.HasResults, "stores near me");

            OnMainThread(() => locator.SearchCriteria = "Ca ");
            Tap(locator.SearchCommand);
            Assert.Equal("At least 3 characters are required", locator.Errors["SearchCriteria"].Message);
            Assert.Equal(7, locator.StoreResultsAll.StoreList.Count);

            OnMainThread(() => locator.SearchCriteria = "Nowhere");
            Tap(locator.SearchCommand);
            WaitFor(() => locator.StoreResultsAll.NoResultsFound, "no results");
            Assert.Empty(locator.StoreResultsAll.StoreList);
            Assert.Empty(locator.Errors);

            Connectivity.NetworkAccess = NetworkAccess.None;
            OnMainThread(() => locator.SearchCriteria = "Claremont");
            Tap(locator.SearchCommand);
            var error = Shown<ErrorViewModel>();
            Assert.Equal("No internet connectivity", error.Heading);
        }

        [Fact]
        public void StoreDetailsShowHoursAndPhonesAndOpenTheMap()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            var locator = OpenLocator(SignIn());
            WaitFor(() => locator.StoreResultsAll.HasResults, "stores near me");

            Tap(locator.StoreResultsAll.StoreClickedCommand, locator.StoreResultsAll.StoreList[1]);

            var detail = Shown<StoreDetailViewModel>();
            Assert.IsType<StoreDetailView>(Device.CurrentActivity);
            WaitFor(() => detail.StoreDetails.OfType<StoreDetailHeading>().Count() == 2, "the store's details");
            Assert.Equal("Renroren Sea Point", detail.StoreName);
            Assert.Equal("Adelphi Centre, Main Road, Sea Point, Cape Town, 8005", detail.AddressSummary);
            Assert.False(detail.IsSelectingPharmacy);
            var lines = detail.StoreDetails.Where(l => !(l is StoreDetailSpace)).Select(l => l.Description + "=" + l.Value).ToList();
            Assert.Equal("Store & pharmacy=", lines[0]);
            Assert.Equal("Mon=08:00 - 20:00", lines[1]);
            Assert.Contains("Christmas Day=Closed", lines);
            Assert.Equal(new[] { "Store telelphone=021 439 1234", "Pharmacy tel=021 439 1235", "Pharmacy fax=021 439 1236" },
                lines.SkipWhile(l => !l.StartsWith("Store tel")).Take(3));
            Assert.Equal(new[] { "Clinic=", "Mon=08:30 - 16:30" }, lines.SkipWhile(l => l != "Clinic=").Take(2));
            Assert.Equal("Sun=Closed", lines.SkipWhile(l => l != "Clinic=").ElementAt(7));
            Assert.True(detail.StoreDetails.OfType<StoreDetailPhoneNumber>().Single(p => p.Description == "Pharmacy tel").CanCall);

            Tap(detail.ViewMapCommand);

            var map = Device.ExternalIntents.Last();
            Assert.Equal(Intent.ActionView, map.Action);
            Assert.StartsWith("geo:-33.917999,18.386?q=-33.917999%2C18.386%28Northwind%20Renroren%20Sea%20Point%2C%20Adelphi", map.Data.ToString());
        }

        [Fact]
        public void UnknownStoreGivesAnError()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            var locator = OpenLocator(SignIn());
            WaitFor(() => locator.StoreResultsAll.HasResults, "stores near me");
            lock (State.Sync)
            {
                State.Stores.RemoveAll(s => s.Id == 1002);
            }

            Tap(locator.StoreResultsAll.StoreClickedCommand, locator.StoreResultsAll.StoreList[0]);

            var error = Shown<ErrorViewModel>();
            Assert.Equal("Unexpected error", error.Heading);
            Assert.Equal("Unable to retrieve store details.", error.Message);
        }

        [Fact]
        public void PickedPharmacyReachesTheScriptProfile()
        {
            CrossGeolocator.CurrentPosition = Gardens;
            Tap(SignIn().ShowPharmacyMenuCommand);
            Tap(Shown<PharmacyMenuViewModel>().ScriptProfileCommand);
            var profile = Shown<ScriptProfileViewModel>();
            WaitFor(() => profile.PreferredPharmacy != null, "the script profile");

            Tap(profile.SelectPharmacyCommand);
            var pharmacies = Shown<StoreResultsPharmacyViewModel>();
            WaitFor(() => pharmacies.HasResults, "pharmacies near me");
            var all = Shown<StoreLocatorViewModel>().StoreResultsAll;
            Tap(all.StoreClickedCommand, all.StoreList.Single(s => s.Id == 1004));
            Assert.False(Shown<StoreDetailViewModel>().IsSelectingPharmacy);
            Device.Back();
            Tap(pharmacies.StoreClickedCommand, pharmacies.StoreList.Single(s => s.Id == 1003));
            var detail = Shown<StoreDetailViewModel>();
            WaitFor(() => detail.IsSelectingPharmacy, "a pharmacy to pick");

            Tap(detail.SelectPharmacyCommand);

            Assert.Same(profile, Shown<ScriptProfileViewModel>());
            Assert.Equal("1003", profile.PreferredPharmacy.Id);
            Assert.Equal("Renroren Claremont", profile.PreferredPharmacy.Name);
            Assert.Equal("Cavendish Square, Dreyer Street, Claremont, Cape Town, 7708", profile.PreferredPharmacy.Address);
            Assert.DoesNotContain(Device.Activities, a => a is StoreLocatorView || a is StoreDetailView);
        }

        private StoreLocatorViewModel OpenLocator(GlobalNavigationViewModel from)
        {
            return Opens<StoreLocatorViewModel>(from.StoreLocatorCommand);
        }

        private static int[] Ids(StoreResultsBaseViewModel tab)
        {
            return tab.StoreList.Select(s => s.Id).ToArray();
        }
    }
}
