/*
 * Checks the rules of the pharmacy forms: registration, the script profile, adding a child,
 * medical aid details and submitting a script. Each test breaks the rules, waits for the error
 * texts and checks State for what was or wasn't stored. Store availability, network access, camera
 * permission and camera presence are switched during the tests to reach the error screens. The
 * seeded customer is used except for registration, which uses Sipho, who has no patient record.
 */
using System;
using System.Linq;
using Android.App;
using Android.Widget;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Renroren.Enumerations;
using Renroren.ViewModels;
using Renroren.ViewModels.AlertViewModel;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class PharmacyRuleTests : PharmacyTest
    {
        [Fact]
        public void RegistrationFormRulesAndARefusedRegistration()
        {
            // Sipho isn't registered, so Manage scripts opens registration step 1, with his
            // physical address already filled in.
            PharmacyMenu(Sipho, SiphoPassword);
            Click("Manage your scripts");
            Shown<RegisterMedicalProfileStep1ViewModel>();
            FieldHolds("Physical address line 1", "5 Jan Smuts Ave");

            // 31 characters is one over the 30-character limit, and a 2-digit postcode is refused.
            Type("Physical address line 1", new string('a', 31));
            Type("Postcode", "12");
            Click("Next");
            foreach (var message in new[]
            {
                "Title can't be empty", "Address line 1 must be 30 characters or less", "Pharmacy is required",
                "Postcode is not valid", "Terms & conditions need to be accepted in order to continue."
            })
            {
                WaitForText(message);
            }

            Type("Physical address line 1", "5 Jan Smuts Ave");
            Type("Postcode", "2196");
            Pick("Title", "Mr");
            Click("Select your pharmacy");
            PickPharmacy("Gardens", "Renroren Gardens Centre");
            Shown<RegisterMedicalProfileStep1ViewModel>();
            WaitForText("Renroren Gardens Centre");
            // Picking a pharmacy clears its error before Next is tapped again.
            Assert.DoesNotContain("Pharmacy is required", Texts());
            Click("I accept the terms and conditions");
            // Store 1002 stops being a pharmacy only after the form is valid, so Next gets as far
            // as the API. The refusal then leaves Sipho unregistered, with no patient stored.
            State.FindStore("1002").Pharmacy = false;
            Click("Next");

            Shown<PharmacyErrorViewModel>();
            WaitForText("Pharmacy Error", "0800 000 000");
            Assert.Equal(PharmacyRegistrationStatus.NotRegistered, Settings.PharmacyRegistrationStatus);
            Assert.DoesNotContain(State.Patients, p => p.UserEmail == Sipho);
        }

        [Fact]
        public void ProfileAndChildFormsRefuseWhatTheirRulesForbid()
        {
            ScriptProfile();
            Click("Edit name");
            Type("First name", new string('a', 31));
            Click("Edit cell number");
            // Five digits against the 10-digit rule.
            Type("Cell number", "08212");
            Click("Save");
            WaitForText("First name must be 30 characters or less");
            WaitForText("Cell number must be 10 digits");

            Click("Add a child");
            Shown<EditDependantViewModel>();
            WaitForText("Add a child");
            Click("Save");
            foreach (var message in new[]
            {
                "Title can't be empty", "First name can't be empty", "Last name can't be empty", "Is the child male or female?",
                "SA ID no. is not valid"
            })
            {
                WaitForText(message);
            }

            Pick("Title", "Master");
            Type("First name", "Ayanda");
            Type("Last name", "Nkosi");
            Click("Not a South African resident");
            Click("Female");
            // A non-resident child needs a date of birth instead of an ID number. A date 19 years
            // back is refused, while the title and gender errors are gone.
            PickDate("Date of birth", DateTime.Today.AddYears(-19));
            Click("Save");
            WaitForText("Date of birth is not valid");
            Assert.DoesNotContain("Title can't be empty", Texts());
            Assert.DoesNotContain("Is the child male or female?", Texts());

            // Neither the child nor the edited profile reached the API. The customer still has 2
            // patients, and the cell number is unchanged.
            Assert.Equal(2, State.Patients.Count(p => p.UserEmail == SeededEmail));
            Assert.Equal("0821234567", State.FindPatient("500101").ContactNumber);
        }

        [Fact]
        public void MedicalAidRulesAndCameraErrors()
        {
            ScriptProfile();
            Click("Add a child");
            Shown<EditDependantViewModel>();
            WaitForText("Add a child");
            Click("Medical aid");
            Click("Medical aid details");
            Shown<MedicalAidDetailsViewModel>();

            Click("Submit");
            WaitForText("Medical Aid Scheme can't be empty", "Scheme number can't be empty",
                "Dependent Code can't be empty");
            // Refused submissions record no medical aid update.
            Assert.Empty(State.MedicalAidUpdates);

            // A denied camera permission opens the permission screen instead of the camera.
            CrossPermissions.SetStatus(Permission.Camera, PermissionStatus.Denied);
            Click("Front of card");
            ClickInDialog("Camera");
            Shown<DenyPermissionViewModel>();
            WaitForText("Access to your camera is required");
            Device.Back();

            // try/finally puts the camera back even if a wait fails, so later tests still have
            // one.
            CrossMedia.CameraAvailable = false;
            try
            {
                Shown<MedicalAidDetailsViewModel>();
                Click("Back of card");
                ClickInDialog("Camera");
                Shown<InfoViewModel>();
                WaitForText("Camera error", "Unable to take a photo");
            }
            finally
            {
                CrossMedia.CameraAvailable = true;
            }

            Click("Close");
            Shown<MedicalAidDetailsViewModel>();
            // Neither failed attempt left a card photo.
            Assert.Null(CardPhoto("Front of card"));
            Assert.Null(CardPhoto("Back of card"));
        }

        [Fact]
        public void ScriptSubmissionRulesAndErrors()
        {
            PharmacyMenu();
            Click("Submit a script");
            Shown<SubmitScriptStep1ViewModel>();
            // Next stays disabled until a script photo is added.
            Assert.False(OnMainThread(() => Seen().OfType<Button>().Single(button => button.Text == "Next").Enabled), "Next without a photo");
            PharmacyScriptTests.AddScriptPhoto("Gallery");

            Click("The script is for my child");
            Click("Submit");
            WaitForText("A dependant must be selected");
            WaitForText("Terms & conditions need to be accepted in order to continue.");

            Click("The script is for me");
            Click("I accept the terms and conditions");
            // Offline, the submission stops at the error screen. The connection is restored before
            // Close so the next Submit reaches the API.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Click("Submit");
            Shown<ErrorViewModel>();
            WaitForText("No internet connectivity");
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Click("Close");

            // Store 1001 is the collection pharmacy here, and making it not a pharmacy gets the
            // pharmacy error. No script request is stored.
            State.FindStore("1001").Pharmacy = false;
            Click("Submit");
            Shown<PharmacyErrorViewModel>();
            WaitForText("Pharmacy Error");
            Assert.Empty(State.ScriptRequests);
            Device.Back();

            // For the user, paid in store: the script goes without medical aid. Shown again, the form reloads the patient
            // (and its medical aid) behind a busy indicator, a progress dialog bound to IsBusy, which the user waits out.
            var step2 = Shown<SubmitScriptStep2ViewModel>();
            WaitFor(() => !step2.IsBusy, "the form reloaded");
            State.FindStore("1001").Pharmacy = true;
            Click("Pay in store");
            Click("Submit");
            Shown<ScriptSubmittedViewModel>();
            // Single proves the refused attempts stored nothing and this Submit stored exactly one
            // request.
            var request = State.ScriptRequests.Single();
            WaitForText("RFM-" + request.RequestForMedicineId);
            // The script is for patient 500101, the seeded customer's own record, with one image.
            // Paying in store sends no medical aid.
            Assert.Equal(("Script", "500101", 1), (request.Kind, request.MarconiId, request.ImageCount));
            Assert.Null(request.MedicalAid);
        }
    }
}
