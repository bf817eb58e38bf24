using System;
using System.IO;
using System.Linq;
using Android.App;
using MvvmCross;
using MvvmCross.Navigation;
using Plugin.Media;
using Renroren.Droid.Views;
using RenrorenApi.State;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    public class PharmacyScriptTests : PharmacyTest
    {
        private const string Metformin = "Metformin 500mg tablets";

        /// <summary>Opens Manage scripts from the pharmacy menu and waits for a newly loaded history.</summary>
        private YourScriptsViewModel YourScripts(PharmacyMenuViewModel menu)
        {
            var before = OnScreen().OfType<YourScriptsViewModel>().LastOrDefault();
            Tap(menu.ManageScriptsCommand);
            YourScriptsViewModel scripts = null;
            WaitFor(() => (scripts = OnScreen().OfType<YourScriptsViewModel>().LastOrDefault()) != null && scripts != before
                && scripts.ActiveScripts.Scripts != null, "the script history");
            return scripts;
        }

        /// <summary>Taps an active script's row and waits for its details.</summary>
        private ViewScriptViewModel ViewScript(YourScriptsViewModel scripts, string medication)
        {
            Tap(scripts.ActiveScripts.ViewScriptCommand, scripts.ActiveScripts.Scripts.First(s => s.MedicationName == medication));
            var view = Shown<ViewScriptViewModel>();
            WaitFor(() => view.PrescribedBy != null && view.CollectionPharmacy != "loading...", "the script's details");
            return view;
        }

        private ScriptLine Line(long itemId)
        {
            return State.Scripts.Single(s => s.ScriptNo == 7001001).Lines.Single(l => l.ItemId == itemId);
        }

        [Fact]
        public void SubmittingAScriptForAChildStoresItAndShowsTheReference()
        {
            var step2 = SubmitScriptStep2(PharmacyMenu(), step1 => step1.TakePhotoCommand);
            Assert.Equal(File.ReadAllBytes(CrossMedia.CameraPhotoPath), step2.Image);
            Tap(step2.SetScriptForMeNoCommand);
            OnMainThread(() => step2.SelectedDependant = step2.Dependants.Single(d => d.Title == "Lwazi Nkosi"));
            Tap(step2.SetMedicalAidAsNoCommand);
            Tap(step2.ToggleHasAcceptedTermsAndConditionsCommand);
            Tap(step2.SubmitCommand);

            var submitted = Shown<ScriptSubmittedViewModel>();
            Assert.DoesNotContain(Device.Activities, a => a is SubmitScriptView);
            var request = State.ScriptRequests.Single();
            Assert.Equal(("Script", "500102", "1001", 1), (request.Kind, request.MarconiId, request.StoreId, request.ImageCount));
            Assert.Null(request.MedicalAid);
            Assert.Equal(("Script submitted", "RFM-" + request.RequestForMedicineId), (submitted.Heading, submitted.ReferenceNumber));
            Assert.Equal(("0821234567", "Renroren Sea Point"), (submitted.ContactNumber, submitted.CollectionPharmacyName));

            Tap(submitted.YesCommand);
            Assert.Equal("Thank you for registering for the Renroren Script Management service", Shown<SuccessViewModel>().Heading);
            Assert.True(State.FindPatient("500101").MyMedicinePatient);
        }

        [Fact]
        public void ScriptHistoryListsActiveScriptsByDueDateAndOpensOneSelected()
        {
            var scripts = YourScripts(PharmacyMenu());
            Assert.Equal(new[] { "Salbutamol 100mcg inhaler", Metformin, "Amlodipine 5mg tablets" },
                scripts.ActiveScripts.Scripts.Select(s => s.MedicationName));
            Assert.Equal(("Lwazi Nkosi", 2), (scripts.ActiveScripts.Scripts[0].PatientName, scripts.ActiveScripts.Scripts[0].RepeatsRemaining));
            Assert.Equal("Amoxicillin 500mg capsules", scripts.HistoricalScripts.Scripts.Single().MedicationName);

            Tap(scripts.MoreCommand);
            Tap(scripts.ActiveScripts.SetSelectionCommand, scripts.ActiveScripts.Scripts[1]);
            Tap(scripts.ActiveScripts.SetSelectionCommand, scripts.ActiveScripts.Scripts[2]);
            Assert.Equal(new[] { false, true, false }, scripts.ActiveScripts.Scripts.Select(s => s.IsSelected));
            Assert.Equal("Order", scripts.MoreText);
            Tap(scripts.MoreCommand);

            var view = Shown<ViewScriptViewModel>();
            WaitFor(() => view.PrescribedBy != null, "the script's details");
            Assert.Equal((Metformin, "Dr A. Pillay", 3), (view.MedicationName, view.PrescribedBy, view.RepeatsRemaining));
            Assert.Equal(("In-store", true), (view.PaymentMethod, view.IsRepeatEnabled));
        }

        [Fact]
        public void RepeatWithoutRpsThenOptingIntoRpsShowsInTheHistory()
        {
            var scripts = YourScripts(PharmacyMenu());
            var view = ViewScript(scripts, Metformin);
            Assert.Equal("Renroren Sea Point", view.CollectionPharmacy);
            Tap(view.RequestRepeatCommand);

            var ordered = Shown<NewScriptSubmissionViewModel>();
            var request = State.ScriptRequests.Single();
            Assert.Equal(("Repeat Ordered", "RFM-" + request.RequestForMedicineId, true), (ordered.Heading, ordered.ReferenceNumber, ordered.ShowRepeatPrescriptionView));
            Assert.Equal(("Repeat", "1001", 90011L), (request.Kind, request.StoreId, request.ItemIds.Single()));
            Assert.Equal(3, Line(90011).RepeatNumber);

            Tap(ordered.YesCommand);
            WaitFor(() => Line(90011).RpsFlag == "Y", "the line on the repeat prescription service");

            YourScriptsViewModel refreshed = null;
            WaitFor(() => (refreshed = OnScreen().OfType<YourScriptsViewModel>().LastOrDefault()) != null && refreshed != scripts
                && refreshed.ActiveScripts.Scripts != null, "the script history opened again");
            Assert.Equal(new[] { "GlobalNavigationView", "YourScriptsView" }, Device.Activities.Select(a => a.GetType().Name));
            var metformin = refreshed.ActiveScripts.Scripts.Single(s => s.MedicationName == Metformin);
            Assert.Equal(2, metformin.RepeatsRemaining);
            Assert.Equal(DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), metformin.NextDueDate);
        }

        [Fact]
        public void RepeatConfirmedWithRpsIsStoredAndCannotBeOrderedTwice()
        {
            var menu = PharmacyMenu();
            var scripts = YourScripts(menu);
            Tap(ViewScript(scripts, Metformin).NextViewCommand);
            var confirm = Shown<RPSConfirmationViewModel>();
            WaitFor(() => confirm.CollectionPharmacy != null, "the collection pharmacy");
            OnMainThread(() => confirm.IsRepeatPrescriptionServiceYes = true);
            Tap(confirm.RequestRepeatCommand);

            var ordered = Shown<NewScriptSubmissionViewModel>();
            Assert.Equal(("Repeat Ordered", "Renroren Sea Point", false), (ordered.Heading, ordered.CollectionPharmacyName, ordered.ShowRepeatPrescriptionView));
            Assert.Equal((3, "Y"), (Line(90011).RepeatNumber, Line(90011).RpsFlag));
            Assert.True(Settings.SubmitScriptsData.Single(s => s.ItemId == 90011).IsSubmitted);

            Assert.False(ViewScript(YourScripts(menu), Metformin).IsRepeatEnabled);
        }

        [Fact]
        public void SeveralRepeatsListTheirReferencesAndFailures()
        {
            var scripts = YourScripts(PharmacyMenu());
            Tap(scripts.MoreCommand);
            Tap(scripts.ActiveScripts.SetSelectionCommand, scripts.ActiveScripts.Scripts[0]);
            Tap(scripts.ActiveScripts.SetSelectionCommand, scripts.ActiveScripts.Scripts[1]);
            Tap(scripts.MoreCommand);

            var repeats = Shown<RequestMultipleRepeatsViewModel>();
            WaitFor(() => repeats.PreferredPharmacy != null, "the collection pharmacy");
            Assert.Equal(2, repeats.ScriptSummaries.Count);
            State.Scripts.Single(s => s.ScriptNo == 7001003).Lines.Single().BlockRepeatScript = true;
            Tap(repeats.SubmitCommand);

            var submitted = Shown<ScriptsSubmittedViewModel>();
            var request = State.ScriptRequests.Single();
            Assert.Equal(("Repeats Ordered", "RFM-" + request.RequestForMedicineId), (submitted.Heading, submitted.ReferenceNumbers.Single().ReferenceNumber));
            Assert.Equal("Salbutamol 100mcg inhaler", submitted.ErrorReferenceNumbers.Single().ErrorReferenceNumber);
            Assert.Equal((false, "Renroren Sea Point"), (submitted.HideErrorReferenceView, submitted.CollectionPharmacyName));
            Assert.Equal(3, Line(90011).RepeatNumber);
        }

        [Fact]
        public void OlderRepeatFormAndContactAndPendingScreensShowWhatTheyAreGiven()
        {
            var menu = PharmacyMenu();
            Tap(menu.ContactPharmacyCommand);
            var contact = Shown<PharmacyContactDetailsViewModel>();
            Assert.Equal(("Contact details", false), (contact.Heading, contact.ForPharmacy));
            Device.Back();

            var row = YourScripts(menu).ActiveScripts.Scripts.First(s => s.MedicationName == Metformin);
            OnMainThread(() => Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<RequestRepeatViewModel, object>(row));
            var form = Shown<RequestRepeatViewModel>();
            WaitFor(() => form.PreferredPharmacy != null && form.Name != null, "the script's pharmacy and patient");
            Assert.Equal(("Thandi Nkosi", "0821234567", "Renroren Sea Point"), (form.Name, form.ContactNumber, form.PreferredPharmacy.Name));
            Assert.False(form.IsPaymentMethodMedicalAid);
            Tap(form.SubmitCommand);
            var submitted = Shown<ScriptSubmittedViewModel>();
            Assert.Equal(("Repeat requested", "RFM-" + State.ScriptRequests.Single().RequestForMedicineId), (submitted.Heading, submitted.ReferenceNumber));
        }

    }
}
