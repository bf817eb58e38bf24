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
            Tap(PharmacyMenu(Sipho, SiphoPassword).ManageScriptsCommand);
            var step1 = Shown<RegisterMedicalProfileStep1ViewModel>();
            WaitFor(() => step1.AreTitlesLoaded && step1.Address.AddressLine1 != null, "customer details and titles");

            OnMainThread(() =>
            {
                step1.Address.AddressLine1 = new string('a', 31);
                step1.Address.Postcode = "12";
            });
            Tap(step1.SaveCommand);
            Assert.Equal(new[]
            {
                "Title can't be empty", "Address line 1 must be 30 characters or less", "Pharmacy is required",
                "Postcode is not valid", "Terms & conditions need to be accepted in order to continue."
            }.OrderBy(m => m), Messages(step1.Errors).OrderBy(m => m));

            OnMainThread(() =>
            {
                step1.Address.AddressLine1 = "5 Jan Smuts Ave";
                step1.Address.Postcode = "2196";
                step1.SelectedTitle = step1.Titles.First();
            });
            Tap(step1.SelectPharmacyCommand);
            PickPharmacy("Gardens");
            WaitFor(() => step1.PreferredPharmacy != null && OnScreen().Contains(step1), "the pharmacy picked");
            Tap(step1.ToggleHasAcceptedTermsAndConditionsCommand);
            State.FindStore("1002").Pharmacy = false;
            Tap(step1.SaveCommand);

            var error = Shown<PharmacyErrorViewModel>();
            Assert.Equal(("Pharmacy Error", "0800 000 000"), (error.Heading, error.LocalNumberMessage));
            Assert.Equal(PharmacyRegistrationStatus.NotRegistered, Settings.PharmacyRegistrationStatus);
            Assert.DoesNotContain(State.Patients, p => p.UserEmail == Sipho);
        }

        [Fact]
        public void ProfileAndChildFormsRefuseWhatTheirRulesForbid()
        {
            var profile = ScriptProfile();
            OnMainThread(() =>
            {
                profile.FirstName = new string('a', 31);
                profile.CellNumber = "08212";
            });
            Tap(profile.SaveCommand);
            Assert.Equal(new[] { "Cell number must be 10 digits", "First name must be 30 characters or less" },
                Messages(profile.Errors).OrderBy(m => m));

            Tap(profile.AddDependantCommand);
            var child = Shown<EditDependantViewModel>();
            WaitFor(() => child.AreTitlesLoaded && !child.IsBusy, "the new child's form");
            Assert.Equal("Add a child", child.Heading);
            Tap(child.SaveDependantCommand);
            Assert.Equal(new[]
            {
                "First name can't be empty", "Is the child male or female?", "Last name can't be empty", "SA ID no. is not valid",
                "Title can't be empty"
            }, Messages(child.Errors).OrderBy(m => m));

            OnMainThread(() =>
            {
                child.SelectedTitle = child.Titles.First();
                child.FirstName = "Ayanda";
                child.LastName = "Nkosi";
            });
            Tap(child.SetResidentAsNoCommand);
            Tap(child.SetGenderAsFemaleCommand);
            OnMainThread(() => child.DateOfBirth = DateTime.Today.AddYears(-19));
            Tap(child.SaveDependantCommand);
            Assert.Equal(new[] { "Date of birth is not valid" }, Messages(child.Errors));

            Assert.Equal(2, State.Patients.Count(p => p.UserEmail == SeededEmail));
            Assert.Equal("0821234567", State.FindPatient("500101").ContactNumber);
        }

        [Fact]
        public void MedicalAidRulesAndCameraErrors()
        {
            Tap(ScriptProfile().AddDependantCommand);
            var child = Shown<EditDependantViewModel>();
            WaitFor(() => !child.IsBusy, "the new child's form");
            Tap(child.SetPaymentMethodMedicalAid);
            var aid = Shown<MedicalAidDetailsViewModel>();

            Tap(aid.UpdateMedicalAidCommand);
            Assert.Equal(new[] { "Dependent Code can't be empty", "Medical Aid Scheme can't be empty", "Scheme number can't be empty" },
                Messages(aid.Errors).OrderBy(m => m));
            Assert.Empty(State.MedicalAidUpdates);

            CrossPermissions.SetStatus(Permission.Camera, PermissionStatus.Denied);
            Tap(aid.TakeFrontSideCardPhotoCommand);
            Assert.Equal("Access to your camera is required", NavigatedTo<DenyPermissionViewModel>().Heading);

            CrossMedia.CameraAvailable = false;
            try
            {
                Tap(aid.TakeBackSideCardPhotoCommand);
                var info = NavigatedTo<InfoViewModel>();
                Assert.Equal(("Camera error", "Unable to take a photo"), (info.Heading, info.Message));
            }
            finally
            {
                CrossMedia.CameraAvailable = true;
            }

            Assert.Null(aid.FrontSideMedicalCardImage);
            Assert.Null(aid.BackSideMedicalCardImage);
        }

        [Fact]
        public void ScriptSubmissionRulesAndErrors()
        {
            Tap(PharmacyMenu().SubmitAScriptCommand);
            Shown<SubmitScriptStep1ViewModel>();
            Assert.False(OnMainThread(() => Seen().OfType<Button>().Single(button => button.Text == "Next").Enabled), "Next without a photo");
            PharmacyScriptTests.AddScriptPhoto("Gallery");

            Click("The script is for my child");
            Click("Submit");
            WaitForText("A dependant must be selected");
            WaitForText("Terms & conditions need to be accepted in order to continue.");

            Click("The script is for me");
            Click("I accept the terms and conditions");
            Connectivity.NetworkAccess = NetworkAccess.None;
            Click("Submit");
            Shown<ErrorViewModel>();
            WaitForText("No internet connectivity");
            Click("Close");

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            State.FindStore("1001").Pharmacy = false;
            Click("Submit");
            Assert.Equal("Pharmacy Error", Shown<PharmacyErrorViewModel>().Heading);
            Assert.Empty(State.ScriptRequests);
            Device.Back();

            // For the user, paid in store: the script goes without medical aid.
            State.FindStore("1001").Pharmacy = true;
            Click("Pay in store");
            Click("Submit");
            Shown<ScriptSubmittedViewModel>();
            var request = State.ScriptRequests.Single();
            WaitForText("RFM-" + request.RequestForMedicineId);
            Assert.Equal(("Script", "500101", 1), (request.Kind, request.MarconiId, request.ImageCount));
            Assert.Null(request.MedicalAid);
        }
    }
}
