/*
 * Covers submitting a script and ordering repeats from the script history. Each test checks the
 * screens and then the ScriptRequest and ScriptLine stored in State. Tests reach the history
 * through PharmacyMenu and YourScripts and open a script with ViewScript. Request expects exactly
 * one stored request. Line finds a line by item ID across every script.
 */
using System;
using System.Linq;
using Android.App;
using Android.Support.Design.Widget;
using Android.Widget;
using MvvmCross;
using MvvmCross.Navigation;
using Plugin.Media;
using Renroren.Droid;
using Renroren.Droid.Views;
using RenrorenApi.State;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    public class PharmacyScriptTests : PharmacyTest
    {
        private const string Metformin = "Metformin 500mg tablets";

        private const string Salbutamol = "Salbutamol 100mcg inhaler";

        private const string Amlodipine = "Amlodipine 5mg tablets";

        /// <summary>
        /// On step 1 of submitting a script: adds a photo of the script from the camera or the gallery (the label of the
        /// picker's button) and goes on to step 2, once it shows the collection pharmacy.
        /// </summary>
        internal static void AddScriptPhoto(string from)
        {
            // Both the camera and the gallery return the same photo, so either button in the
            // picker dialog works.
            CrossMedia.CameraPhotoPath = CrossMedia.GalleryPhotoPath = Photo("script");
            Click("Add a photo of your script");
            ClickInDialog(from);
            Click("Next");
            // Waits for the collection pharmacy to show, which marks step 2 as loaded.
            WaitForText("Renroren Sea Point");
        }

        /// <summary>Taps Manage scripts on the pharmacy menu and waits for the history to list the active scripts.</summary>
        private void YourScripts()
        {
            Click("Manage your scripts");
            Shown<YourScriptsViewModel>();
            WaitForText(Metformin);
        }

        /// <summary>Taps an active script's row and waits for its details.</summary>
        private void ViewScript(string medication)
        {
            ClickRow(medication);
            Shown<ViewScriptViewModel>();
            WaitForText("Dr A. Pillay");
            WaitForText("Renroren Sea Point");
        }

        private ScriptLine Line(long itemId)
        {
            // Single throws if no line, or more than one, has this item ID.
            return State.Scripts.SelectMany(s => s.Lines).Single(l => l.ItemId == itemId);
        }

        private ScriptRequest Request()
        {
            lock (State.Sync)
            {
                // Each test expects exactly one stored request, so Single fails on none or
                // several.
                return State.ScriptRequests.Single();
            }
        }

        [Fact]
        public void SubmittingAScriptForAChildWithMedicalAidStoresItAndShowsTheReference()
        {
            PharmacyMenu();
            Click("Submit a script");
            AddScriptPhoto("Camera");
            Click("The script is for my child");
            Pick("Select a dependant", "Lwazi Nkosi");
            // Picking the child fills in the child's medical aid scheme. Only the number is typed.
            WaitForText("Discovery Health");
            Type("Medical aid number", "987654321");
            Click("I accept the terms and conditions");
            Click("Submit");

            Shown<ScriptSubmittedViewModel>();
            var request = Request();
            WaitForText("Script submitted", "RFM-" + request.RequestForMedicineId, "0821234567", "Renroren Sea Point");
            // After submitting, no submit-script activity is left in the stack.
            Assert.DoesNotContain(Device.Activities, a => a is SubmitScriptView);
            // The request is for the child's patient record 500102, at store 1001, with one image.
            // Its medical aid carries the scheme's code and dependant code 1.
            Assert.Equal(("Script", "500102", "1001", 1), (request.Kind, request.MarconiId, request.StoreId, request.ImageCount));
            Assert.Equal(("Discovery Health", "DH", "987654321", 1),
                (request.MedicalAid.Name, request.MedicalAid.Code, request.MedicalAid.Number, request.MedicalAid.DependantCode));

            Click("Yes");
            Shown<SuccessViewModel>();
            WaitForText("Thank you for registering for the Renroren Script Management service");
            // Yes registers the customer's own patient 500101 for script management.
            Assert.True(State.FindPatient("500101").MyMedicinePatient);
        }

        [Fact]
        public void ScriptHistoryListsActiveScriptsByDueDateAndOpensOneSelected()
        {
            PharmacyMenu();
            YourScripts();
            WaitForText(Amlodipine);
            Assert.Equal(new[] { Salbutamol, Metformin, Amlodipine },
                Texts().Where(new[] { Salbutamol, Metformin, Amlodipine }.Contains));
            Assert.Equal(new[] { Salbutamol, "Lwazi Nkosi", "2", "Repeats left", "Next due date: " + DateTime.Today.AddDays(5).ToString("dd/MM/yyyy") },
                RowTexts(Salbutamol));
            Assert.Contains("On the repeat prescription service", RowTexts(Amlodipine));

            // Tab 1 lists a script last collected 95 days ago, with a last collection date instead
            // of a due date. The selection below happens back on tab 0.
            OnMainThread(() => Device.CurrentActivity.FindViewById<TabLayout>(Resource.Id.tabLayout).GetTabAt(1).Select());
            Assert.Equal(new[] { "Amoxicillin 500mg capsules", "Thandi Nkosi", "Last collection: " + DateTime.Today.AddDays(-95).ToString("dd/MM/yyyy") },
                RowTexts("Amoxicillin 500mg capsules"));
            OnMainThread(() => Device.CurrentActivity.FindViewById<TabLayout>(Resource.Id.tabLayout).GetTabAt(0).Select());

            // In selection mode a tap selects a row; a script on the repeat prescription service cannot be selected.
            Click("Select");
            ClickRow(Metformin);
            // The tap on Amlodipine, which is on the repeat prescription service, selects nothing,
            // so Order has a single script.
            ClickRow(Amlodipine);
            Click("Order");

            // One script selected: its details, not the several-repeats form.
            Shown<ViewScriptViewModel>();
            WaitForText("Dr A. Pillay", Metformin, "021 434 1000", "In-store");
            Assert.Contains("3", Texts());
            Find<Button>(button => button.Text == "Order repeat", "the repeat button, enabled");
        }

        [Fact]
        public void RepeatWithoutRpsThenOptingIntoRpsShowsInTheHistory()
        {
            PharmacyMenu();
            YourScripts();
            ViewScript(Metformin);
            Type("Special instructions", "Half the tablets, please");
            Click("Order repeat");

            Shown<NewScriptSubmissionViewModel>();
            var request = Request();
            WaitForText("Repeat Ordered");
            WaitForText("RFM-" + request.RequestForMedicineId);
            // A repeat stores the one Metformin line, item 90011, and the line's repeat number
            // becomes 3.
            Assert.Equal(("Repeat", "1001", 90011L), (request.Kind, request.StoreId, request.ItemIds.Single()));
            // StartsWith allows the stored comments to carry more after the typed instructions.
            Assert.StartsWith("Half the tablets, please", request.Comments);
            Assert.Equal(3, Line(90011).RepeatNumber);

            // Yes puts the line on the repeat prescription service and goes back to the history, loaded afresh.
            Click("Yes");
            WaitForText("Next due date: " + DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"));
            Assert.Equal("Y", Line(90011).RpsFlag);
            // The activity stack is just the tab shell and the reloaded history, with nothing from
            // the repeat flow left above it.
            Assert.Equal(new[] { "GlobalNavigationView", "YourScriptsView" }, Device.Activities.Select(a => a.GetType().Name));
            Assert.Equal(new[] { Metformin, "Thandi Nkosi", "2", "Repeats left", "Next due date: " + DateTime.Today.AddDays(30).ToString("dd/MM/yyyy") },
                RowTexts(Metformin));
        }

        [Fact]
        public void RepeatConfirmedWithRpsIsStoredAndCannotBeOrderedTwice()
        {
            PharmacyMenu();
            YourScripts();
            ViewScript(Metformin);
            Click("Next");

            Shown<RPSConfirmationViewModel>();
            WaitForText("Renroren Sea Point");
            Click("Use the repeat prescription service");
            Click("Order repeat");

            Shown<NewScriptSubmissionViewModel>();
            WaitForText("Repeat Ordered");
            WaitForText("RFM-" + Request().RequestForMedicineId);
            // Having opted in on the confirmation screen, no Yes prompt is offered. The line is
            // already on the service after the order.
            Assert.DoesNotContain("Yes", Texts());
            Assert.Equal((3, "Y"), (Line(90011).RepeatNumber, Line(90011).RpsFlag));

            // Done opens the home on a new tab shell.
            Click("Done");
            Shown<HomeViewModel>();
            SelectTab<PharmacyMenuViewModel>(2);
            YourScripts();
            ViewScript(Metformin);
            // The line, now ordered and on the service, can't be ordered again from either button.
            Assert.False(OnMainThread(() => Seen().OfType<Button>().Single(button => button.Text == "Order repeat").Enabled));
            Assert.False(OnMainThread(() => Seen().OfType<Button>().Single(button => button.Text == "Next").Enabled));
        }

        [Fact]
        public void SeveralRepeatsListTheirReferencesAndFailures()
        {
            PharmacyMenu();
            YourScripts();
            Click("Select");
            ClickRow(Salbutamol);
            ClickRow(Metformin);
            Click("Order");

            Shown<RequestMultipleRepeatsViewModel>();
            WaitForText("Renroren Sea Point");
            Assert.Equal(new[] { Salbutamol, "Lwazi Nkosi" }, RowTexts(Salbutamol));
            Assert.Equal(new[] { Metformin, "Thandi Nkosi" }, RowTexts(Metformin));
            // Script 7001003 is blocked from repeats after both rows are selected. Only Salbutamol
            // fails, and only item 90011 is sent.
            State.Scripts.Single(s => s.ScriptNo == 7001003).Lines.Single().BlockRepeatScript = true;
            Type("Special instructions", "Deliver together");
            Click("Order repeats");

            Shown<ScriptsSubmittedViewModel>();
            var request = Request();
            WaitForText("Repeats Ordered", "RFM-" + request.RequestForMedicineId, "Could not be ordered:", Salbutamol,
                "Renroren Sea Point");
            // The instructions are stored exactly as typed here.
            Assert.Equal(("Deliver together", 90011L), (request.Comments, request.ItemIds.Single()));
            Assert.Equal(3, Line(90011).RepeatNumber);
        }

        [Fact]
        public void OlderRepeatFormAndContactScreenShowWhatTheyAreGiven()
        {
            PharmacyMenu();
            Click("Contact the pharmacy");
            var contact = Shown<PharmacyContactDetailsViewModel>();
            WaitForText("Contact details");
            Assert.False(contact.ForPharmacy);
            Device.Back();

            // Nothing in the app opens the older repeat form any more: it is opened for a script row as its callers did.
            YourScripts();
            // The row is taken from the history's view model that is on screen. It is passed as
            // the navigation parameter.
            var row = OnScreen().OfType<YourScriptsViewModel>().Last().ActiveScripts.Scripts.First(s => s.MedicationName == Metformin);
            // Navigation runs on the main thread through the app's IoC navigation service.
            OnMainThread(() => Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<RequestRepeatViewModel, object>(row));
            Shown<RequestRepeatViewModel>();
            WaitForText("Thandi Nkosi", "0821234567", "Renroren Sea Point");
            Click("Request repeat");

            Shown<ScriptSubmittedViewModel>();
            WaitForText("Repeat requested");
            WaitForText("RFM-" + Request().RequestForMedicineId);
            // This older form sends its request with no medical aid.
            Assert.Null(Request().MedicalAid);
        }
    }
}
