using System;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Renroren.Droid;
using Renroren.Droid.Controls;
using Renroren.Droid.Views.BabyClub;
using Renroren.ViewModels;
using Renroren.ViewModels.BabyClub;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Baby Club: screens only (no manager or service), each opened from where the code opens it.
    /// </summary>
    public class BabyClubTests : AppTest
    {
        [Fact]
        public void OptingInAsPregnantShowsTheExpectedDateAndEachHubEntryOpensTheStampCards()
        {
            var decision = OpenDecision();

            Tap(decision.CurrentPragnantCommand);
            var pregnant = Shown<OtpInCurrentlyPregnantViewModel>();
            Assert.IsType<OtpInCurrentlyPregnantView>(Device.CurrentActivity);
            PickDate(Resource.Id.dateExpectedSelect, 2027, 0, 15);
            Assert.Equal(new DateTime(2027, 1, 15), pregnant.ExpectedDate);
            Assert.Equal("15 Jan 2027", pregnant.ExpectedDateFormatted);

            Tap(pregnant.OptInCommand);
            var hub = Shown<BabyClubHomeViewModel>();
            Assert.IsType<BabyClubHomeView>(Device.CurrentActivity);
            Assert.Equal(
                new[] { "Your Stamp Cards", "Shop Mother and Baby", "Clinic Booking", "Milestone Monitor", "Baby Hub", "My BabyClub Profile" },
                MenuRows().Select(row => row.FindViewById<RenrorenTextView>(Resource.Id.tvBabyClubMenuTitle).Text));

            for (var row = 0; row < 6; row++)
            {
                var before = Navigated.OfType<YourStampCardViewModel>().Count();
                MenuRows()[row].PerformClick();
                WaitFor(() => Navigated.OfType<YourStampCardViewModel>().Count() == before + 1, "the stamp cards from row " + row);
                Assert.IsType<YourStampCardView>(Device.CurrentActivity);
                if (row < 5)
                {
                    Device.Back();
                    Assert.Same(hub, Shown<BabyClubHomeViewModel>());
                }
            }

            var stampCards = Shown<YourStampCardViewModel>();
            Tap(stampCards.BrandACommand);
            Assert.Equal("BabyClub", Shown<BrandAViewModel>().Heading);
            Assert.IsType<BrandAView>(Device.CurrentActivity);
            Device.Back();
            Tap(Shown<YourStampCardViewModel>().BrandBCommand);
            Shown<BrandBViewModel>();
            Assert.IsType<BrandBView>(Device.CurrentActivity);
        }

        [Fact]
        public void OptingInWithAChildShowsTheChildsDetailsAndOpensTheHub()
        {
            Tap(OpenDecision().AlreadyPragnantCommand);
            var parent = Shown<OptInAlreadyPregnantViewModel>();
            var view = Assert.IsType<OptInAlreadyPregnantView>(Device.CurrentActivity);
            var children = view.FindViewById<RecyclerView>(Resource.Id.recylerView__addChildDetail);
            Assert.Single(children.LayoutItems());

            // The date and gender of a child are set up by "add child", which adds a second child's row.
            view.FindViewById<TextView>(Resource.Id.btn_addChild).PerformClick();
            Assert.Equal(2, children.LayoutItems().Count);
            Assert.Equal(new[] { "Not sure yet", "Boy", "Girl" }, SpinnerItems(view.FindViewById<Spinner>(Resource.Id.spinner)));
            PickDate(Resource.Id.dateSelect, 2025, 2, 9);
            OnMainThread(() =>
            {
                parent.ChildNameEntry = "Lwazi";
                parent.ChildSurnameEntry = "Nkosi";
            });
            Assert.Equal(("Lwazi", "Nkosi", "09 Mar 2025"), (parent.ChildNameEntry, parent.ChildSurnameEntry, parent.DobOrExpectedDateFormatted));

            Tap(parent.OptInCommand);
            Shown<BabyClubHomeViewModel>();
        }

        private OptInPragnantDecisionViewModel OpenDecision()
        {
            SignIn();
            Tap(Shown<HomeViewModel>().BabyClubServiceCommand);
            var optIn = Shown<OptInHomePageViewModel>();
            Assert.IsType<OptInHomePageView>(Device.CurrentActivity);
            Assert.Equal("BabyClub", optIn.Heading);
            Tap(optIn.OptInCommand);
            var decision = Shown<OptInPragnantDecisionViewModel>();
            Assert.IsType<OptInPragnantDecisionView>(Device.CurrentActivity);
            return decision;
        }

        /// <summary>Taps the date field and picks the date (month from 0) in the picker it opens on today.</summary>
        private static void PickDate(int fieldId, int year, int month, int day)
        {
            Device.CurrentActivity.FindViewById<EditText>(fieldId).PerformClick();
            var picker = Assert.IsType<DatePickerDialog>(Device.Dialogs.Last());
            Assert.Equal(DateTime.Today, new DateTime(picker.DatePicker.Year, picker.DatePicker.Month + 1, picker.DatePicker.DayOfMonth));
            OnMainThread(() => picker.UpdateDate(year, month, day));
            picker.GetButton((int)DialogButtonType.Positive).PerformClick();
        }

        private static string[] SpinnerItems(Spinner spinner)
        {
            return Enumerable.Range(0, spinner.Adapter.Count).Select(i => spinner.Adapter.GetItem(i).ToString()).ToArray();
        }

        private static View[] MenuRows()
        {
            var menu = Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.babyclub_menu_recyclerview);
            return menu.LayoutItems().Select(row => row.ItemView).ToArray();
        }
    }
}
