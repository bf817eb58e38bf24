using System;
using System.IO;
using System.Linq;
using Android.App;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.Media;
using Renroren.Enumerations;
using Renroren.Droid.Views;
using Renroren.Helpers;
using Renroren.Models;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Helpers for the pharmacy tests: the pharmacy tab, a pharmacy picked through the store locator, the script profile,
    /// the way to step 2 of submitting a script, a photo file.
    /// </summary>
    public abstract class PharmacyTest : AppTest
    {
        /// <summary>The second seeded user, not registered for script management.</summary>
        protected const string Sipho = "sipho@example.com";

        protected const string SiphoPassword = "Password2";

        /// <summary>Signs in, waits for the home screen to learn the pharmacy status, then opens the Pharmacy tab.</summary>
        protected PharmacyMenuViewModel PharmacyMenu(string email = SeededEmail, string password = SeededPassword)
        {
            var shell = SignIn(email, password);
            WaitFor(() => Settings.PharmacyRegistrationStatus != PharmacyRegistrationStatus.Unknown, "the pharmacy status");
            Tap(shell.ShowPharmacyMenuCommand);
            return Shown<PharmacyMenuViewModel>();
        }

        /// <summary>On the store locator just opened: searches, opens the first pharmacy found and selects it.</summary>
        protected void PickPharmacy(string query)
        {
            var locator = Shown<StoreLocatorViewModel>();
            OnMainThread(() => locator.SearchCriteria = query);
            Tap(locator.SearchCommand);
            WaitFor(() => locator.StoreResultsPharmacy.StoreList.Count > 0, "pharmacies found");
            Tap(locator.StoreResultsPharmacy.StoreClickedCommand, locator.StoreResultsPharmacy.StoreList[0]);
            var detail = Shown<StoreDetailViewModel>();
            WaitFor(() => detail.StoreName != null, "the store's details");
            Tap(detail.SelectPharmacyCommand);
        }

        /// <summary>Opens the script profile of the seeded patient and waits for it to load.</summary>
        protected ScriptProfileViewModel ScriptProfile()
        {
            Tap(PharmacyMenu().ScriptProfileCommand);
            var profile = Shown<ScriptProfileViewModel>();
            WaitFor(() => profile.SelectedTitle != null && profile.PreferredPharmacy != null, "the script profile");
            return profile;
        }

        /// <summary>
        /// Submit a script from the menu: adds the photo (camera or gallery) with the step-1 command given, goes on and
        /// waits for step 2 to load the patient and the collection pharmacy.
        /// </summary>
        protected SubmitScriptStep2ViewModel SubmitScriptStep2(PharmacyMenuViewModel menu, Func<SubmitScriptStep1ViewModel, IMvxCommand> addPhoto)
        {
            Tap(menu.SubmitAScriptCommand);
            var step1 = Shown<SubmitScriptStep1ViewModel>();
            CrossMedia.CameraPhotoPath = CrossMedia.GalleryPhotoPath = Photo("script");
            Tap(addPhoto(step1));
            WaitFor(() => step1.IsImageChosen, "the script photo");
            Tap(step1.NextCommand);
            var step2 = Shown<SubmitScriptStep2ViewModel>();
            WaitFor(() => step2.AreDependantsLoaded && step2.CollectionPharmacy != null, "the patient and the pharmacy");
            return step2;
        }

        /// <summary>A photo file on the device, as the camera or the gallery leaves it.</summary>
        protected static string Photo(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "renroren-" + Environment.ProcessId + "-" + name + ".jpg");
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 });
            return path;
        }

        protected static string[] Messages(ObservableDictionary<string, TValidationError> errors)
        {
            return errors.Values.Select(e => e.Message).ToArray();
        }
    }

    public class PharmacyTests : PharmacyTest
    {
        [Fact]
        public void RegisteringForScriptManagementStoresThePatientAndItsChild()
        {
            var menu = PharmacyMenu(Sipho, SiphoPassword);
            Tap(menu.ManageScriptsCommand);
            var step1 = Shown<RegisterMedicalProfileStep1ViewModel>();
            WaitFor(() => step1.AreTitlesLoaded && step1.Address.AddressLine1 != null, "customer details and titles");
            Assert.Equal("5 Jan Smuts Ave", step1.Address.AddressLine1);

            OnMainThread(() => step1.SelectedTitle = step1.Titles.First(t => t.Id == "MR"));
            Tap(step1.SelectPharmacyCommand);
            PickPharmacy("Gardens");
            WaitFor(() => step1.PreferredPharmacy != null, "the pharmacy picked");
            Assert.Equal("Renroren Gardens Centre", step1.PreferredPharmacy.Name);
            Tap(step1.ToggleHasAcceptedTermsAndConditionsCommand);
            Tap(step1.SaveCommand);

            var step2 = Shown<RegisterMedicalProfileStep2ViewModel>();
            var patient = State.Patients.Single(p => p.UserEmail == Sipho);
            Assert.Equal(PharmacyRegistrationStatus.RegisteredButNotValidated, Settings.PharmacyRegistrationStatus);
            Assert.Equal(patient.MarconiId, Settings.MarconiId);
            Assert.False(patient.Validated);
            Assert.Equal("1002", patient.PreferredPharmacies.Last());

            Tap(step2.AddDependantCommand);
            var child = Shown<EditDependantViewModel>();
            WaitFor(() => child.AreTitlesLoaded && !child.IsBusy, "the new child's form");
            OnMainThread(() =>
            {
                child.SelectedTitle = child.Titles.First(t => t.Id == "MSTR");
                child.FirstName = "Musa";
                child.LastName = "Dlamini";
                child.IdNumber = "1803125123089";
            });
            Tap(child.SaveDependantCommand);

            WaitFor(() => step2.Dependants?.Count == 1 && OnScreen().Contains(step2), "the child listed in step 2");
            Assert.Equal("Musa Dlamini", step2.Dependants[0].Name);
            var stored = State.Patients.Single(p => p.LinkedMarconiId == patient.MarconiId);
            Assert.Equal(("M", "2018-03-12"), (stored.Gender, stored.DateOfBirth));

            Tap(step2.Dependants[0].EditDependantCommand);
            var edit = Shown<EditDependantViewModel>();
            WaitFor(() => edit.FirstName != null, "the child's details");
            Assert.Equal(("Edit child", "Musa"), (edit.Heading, edit.FirstName));
            Device.Back();

            Tap(Shown<RegisterMedicalProfileStep2ViewModel>().NextCommand);
            Assert.Equal("Thank you for registering for the Medora Script Management service", Shown<SuccessViewModel>().Heading);
            Assert.DoesNotContain(Device.Activities, a => a is RegisterMedicalProfileView);

            Tap(menu.ManageScriptsCommand);
            var pending = Shown<ValidationPendingErrorViewModel>();
            Assert.Equal(("Validation pending", "0800 000 001"), (pending.Heading, pending.LocalNumberMessage));
        }


        [Fact]
        public void ScriptProfileLoadsThePatientAndSavesEdits()
        {
            var profile = ScriptProfile();
            Assert.Equal(("Thandi", "MS", "0821234567"), (profile.FirstName, profile.SelectedTitle.Id, profile.CellNumber));
            Assert.Equal("Renroren Sea Point", profile.PreferredPharmacy.Name);
            Assert.Equal("Lwazi Nkosi", profile.Dependants.Single().Name);

            OnMainThread(() => profile.CellNumber = "0837778888");
            Tap(profile.SelectPharmacyCommand);
            PickPharmacy("Gardens");
            WaitFor(() => profile.PreferredPharmacy.Id == "1002" && OnScreen().Contains(profile), "the new pharmacy");
            Tap(profile.SaveCommand);

            Assert.Equal("Your details have been updated.", Shown<SuccessViewModel>().Message);
            var patient = State.FindPatient("500101");
            Assert.Equal(("0837778888", "1002", "1990-07-15"), (patient.ContactNumber, patient.PreferredPharmacies.Last(), patient.DateOfBirth));
        }

        [Fact]
        public void EditingAChildStoresItAndListsItBack()
        {
            var profile = ScriptProfile();
            Tap(profile.Dependants[0].EditDependantCommand);
            var child = Shown<EditDependantViewModel>();
            WaitFor(() => child.SelectedTitle != null, "the child's details");
            Assert.Equal(("Edit child", "Lwazi", true, "1506045001083"), (child.Heading, child.FirstName, child.IsMale, child.IdNumber));

            OnMainThread(() => child.FirstName = "Lwandle");
            Tap(child.SaveDependantCommand);

            Assert.Equal("The dependant's details have been updated.", Shown<SuccessViewModel>().Message);
            Assert.Equal("Lwandle Nkosi", profile.Dependants[0].Name);
            Assert.Equal(("Lwandle", "500101"), (State.FindPatient("500102").FirstName, State.FindPatient("500102").LinkedMarconiId));
        }

        [Fact]
        public void MedicalAidDetailsWithCardPhotosAreSentAndStored()
        {
            var profile = ScriptProfile();
            Tap(profile.SetPaymentMethodMedicalAid);
            var aid = Shown<SavedMedicalAidDetailsViewModel>();
            Assert.Contains("Discovery Health", aid.SavedMedicalAidSchemeName);

            CrossMedia.CameraPhotoPath = Photo("front");
            Tap(aid.TakeFrontSideCardPhotoCommand);
            WaitFor(() => aid.FrontSideMedicalCardImage != null, "the front photo");
            CrossMedia.GalleryPhotoPath = Photo("back");
            Tap(aid.SelectBackSidePhotoFromGalleryCommand);
            WaitFor(() => aid.BackSideMedicalCardImage != null, "the back photo");
            OnMainThread(() =>
            {
                aid.MedicalAidSchemeName = "Bonitas";
                aid.MedicalAidSchemeNumber = "987654321";
                aid.DependantCode = 2;
            });
            Tap(aid.UpdateMedicalAidCommand);

            WaitFor(() => State.MedicalAidUpdates.Count == 1, "the medical aid sent");
            var update = State.MedicalAidUpdates[0];
            Assert.Equal(("500101", "Discovery Health", "Bonitas", 2), (update.MarconiId, update.OldMedicalAid.Name, update.NewMedicalAid.Name, update.CardImageCount));
            Assert.Equal("987654321", State.FindPatient("500101").MedicalAid.Number);
            Assert.Equal("Bonitas", Settings.MedicalAidName);
            WaitFor(() => OnScreen().Contains(profile), "back on the profile");
        }
}
}
