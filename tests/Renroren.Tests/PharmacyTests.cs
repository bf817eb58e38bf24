/*
 * Drives the app's pharmacy screens end to end, then checks the saved settings and the state read
 * back through State. PharmacyTest holds shared steps, and later steps rely on earlier ones:
 * PharmacyMenu signs in and opens the Pharmacy tab, and ScriptProfile builds on it to reach the
 * seeded patient's profile. PickPharmacy finishes the store-locator round trip that several
 * screens start. The tests go through registration, profile and dependant edits, and medical aid
 * submission, and then compare the screens and stored records against fixed seeded values.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Support.Design.Widget;
using Android.Widget;
using Plugin.Media;
using Renroren.Enumerations;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Helpers for the pharmacy tests: the pharmacy tab, a pharmacy picked through the store locator, the script profile,
    /// a medical aid card's photo, a photo file.
    /// </summary>
    public abstract class PharmacyTest : AppTest
    {
        /// <summary>The second seeded user, not registered for script management.</summary>
        protected const string Sipho = "sipho@example.com";

        protected const string SiphoPassword = "Password2";

        /// <summary>Signs in, waits for the home screen to learn the pharmacy status, then taps the Pharmacy tab.</summary>
        protected void PharmacyMenu(string email = SeededEmail, string password = SeededPassword)
        {
            SignIn(email, password);
            // Opening the tab only once the status has left Unknown matters because the seeded
            // user and Sipho differ in that status. Without the wait, the tab could open before
            // either status is known.
            WaitFor(() => Settings.PharmacyRegistrationStatus != PharmacyRegistrationStatus.Unknown, "the pharmacy status");
            SelectTab<PharmacyMenuViewModel>(2);
        }

        /// <summary>
        /// On the store locator just opened to pick a pharmacy: searches for the text, taps the pharmacy's row, selects it
        /// and waits for the locator to close.
        /// </summary>
        protected void PickPharmacy(string search, string pharmacy)
        {
            Type("Search by town, suburb or store", search);
            Click("Search");
            ClickRow(pharmacy);
            Click("Select this pharmacy");
            // Waits until neither the locator nor the store detail page is on screen. Checking
            // only the locator would pass while the detail page pushed above it is still open.
            WaitFor(() => !OnScreen().Any(shown => shown is StoreLocatorViewModel || shown is StoreDetailViewModel), "the store locator closed");
        }

        /// <summary>Opens the script profile of the seeded patient and waits for it to show the patient and the pharmacy.</summary>
        protected void ScriptProfile()
        {
            PharmacyMenu();
            Click("Script profile");
            Shown<ScriptProfileViewModel>();
            // Both texts must appear because the profile fills in after it is shown. Fields read
            // straight after Shown could still be empty.
            WaitForText("Renroren Sea Point", "Ms Thandi Nkosi");
        }

        /// <summary>Waits until the shown field with this hint (its own or its TextInputLayout's) holds the text.</summary>
        protected static void FieldHolds(string hint, string text)
        {
            // The hint may sit on the EditText itself or on its TextInputLayout parent, so both
            // are compared. Polling instead of reading once allows for values that load late.
            WaitFor(() => Seen().OfType<EditText>().Any(field => (field.Hint == hint || (field.Parent as TextInputLayout)?.Hint == hint)
                && field.Text == text), $"the field \"{hint}\" holding \"{text}\"");
        }

        /// <summary>The photo the medical aid card image labelled so shows, if any.</summary>
        protected static Android.Graphics.Bitmap CardPhoto(string side)
        {
            var photo = Find<ImageView>(image => image.ContentDescription == side, side);
            // Views are read on the main thread. Any drawable that is not a BitmapDrawable,
            // including none, yields null, which is what the "no photo" check relies on.
            return OnMainThread(() => photo.Drawable is Android.Graphics.Drawables.BitmapDrawable drawn ? drawn.Bitmap : null);
        }

        /// <summary>A photo file on the device, as the camera or the gallery leaves it.</summary>
        protected static string Photo(string name)
        {
            // The process id and the name keep files from different test processes apart. Calling
            // again with the same name in one process overwrites that file.
            var path = Path.Combine(Path.GetTempPath(), "renroren-" + Environment.ProcessId + "-" + name + ".jpg");
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 });
            return path;
        }
    }

    public class PharmacyTests : PharmacyTest
    {
        [Fact]
        public void RegisteringForScriptManagementStoresThePatientAndItsChild()
        {
            PharmacyMenu(Sipho, SiphoPassword);
            Click("Manage your scripts");
            Shown<RegisterMedicalProfileStep1ViewModel>();
            WaitForText("Let's create your Script Management service account");
            // The address already filled in shows that step 1 prefills from the signed-in user's
            // account.
            FieldHolds("Physical address line 1", "5 Jan Smuts Ave");

            Pick("Title", "Mr");
            Click("Select your pharmacy");
            PickPharmacy("Gardens", "Renroren Gardens Centre");
            WaitForText("Renroren Gardens Centre");
            Click("I accept the terms and conditions");
            Click("Next");

            Shown<RegisterMedicalProfileStep2ViewModel>();
            var patient = State.Patients.Single(p => p.UserEmail == Sipho);
            Assert.Equal(PharmacyRegistrationStatus.RegisteredButNotValidated, Settings.PharmacyRegistrationStatus);
            Assert.Equal(patient.MarconiId, Settings.MarconiId);
            Assert.False(patient.Validated);
            // The picked title "Mr" is stored as "MR". "1002" is the code the tests expect for
            // Renroren Gardens Centre, which must be appended as the newest preferred pharmacy.
            Assert.Equal(("MR", "1002"), (patient.Title, patient.PreferredPharmacies.Last()));

            Click("Add a child");
            Shown<EditDependantViewModel>();
            Pick("Title", "Master");
            Type("First name", "Musa");
            Type("Last name", "Dlamini");
            Type("SA ID no.", "1803125123089");
            Click("Save");

            Shown<RegisterMedicalProfileStep2ViewModel>();
            WaitForText("Musa Dlamini");
            // The child is found through its link to the parent's MarconiId, not by name.
            var stored = State.Patients.Single(p => p.LinkedMarconiId == patient.MarconiId);
            // Neither value was typed. The date matches the ID's first six digits, so 180312
            // becomes 2018-03-12.
            Assert.Equal(("M", "2018-03-12"), (stored.Gender, stored.DateOfBirth));

            Click("Musa Dlamini");
            Shown<EditDependantViewModel>();
            WaitForText("Edit child");
            FieldHolds("First name", "Musa");
            // Going back without saving returns to step 2 unchanged.
            Device.Back();

            Shown<RegisterMedicalProfileStep2ViewModel>();
            Click("Finish");
            Shown<SuccessViewModel>();
            WaitForText("Thank you for registering for the Medora Script Management service");
            // The registration activity has left the back stack, so the Back below skips past it
            // rather than landing in the form.
            Assert.DoesNotContain(Device.Activities, a => a is RegisterMedicalProfileView);

            Device.Back();
            Click("Manage your scripts");
            // The patient was stored with Validated false, so managing scripts now leads to the
            // pending screen instead of registration.
            Shown<ValidationPendingErrorViewModel>();
            WaitForText("Validation pending", "0800 000 001");
        }

        [Fact]
        public void ScriptProfileLoadsThePatientAndSavesEdits()
        {
            ScriptProfile();
            FieldHolds("First name", "Thandi");
            FieldHolds("Cell number", "0821234567");
            WaitForText("Lwazi Nkosi");
            WaitForText("Medical aid: Discovery Health 123456789");

            Click("Edit cell number");
            Type("Cell number", "0837778888");
            Click("Select a different pharmacy");
            PickPharmacy("Gardens", "Renroren Gardens Centre");
            Shown<ScriptProfileViewModel>();
            WaitForText("Renroren Gardens Centre");
            Click("Save");

            Shown<SuccessViewModel>();
            WaitForText("Your details have been updated.");
            // 500101 is the seeded patient's MarconiId.
            var patient = State.FindPatient("500101");
            // The date of birth was not edited and is checked to show that saving leaves untouched
            // fields as they were.
            Assert.Equal(("0837778888", "1002", "1990-07-15"), (patient.ContactNumber, patient.PreferredPharmacies.Last(), patient.DateOfBirth));
        }

        [Fact]
        public void AChildAddedOnMedicalAidGetsTheMembersMedicalAid()
        {
            ScriptProfile();
            WaitForText("Medical aid: Discovery Health 123456789");
            Click("Add a child");
            Shown<EditDependantViewModel>();
            Pick("Title", "Master");
            Type("First name", "Musa");
            Type("Last name", "Nkosi");
            Type("SA ID no.", "1803125123089");
            // Selecting this option should make the child take the member's medical aid, which was
            // shown above as Discovery Health 123456789.
            Click("Medical aid");
            Click("Save");

            // No screen marks the end of the save, so the test polls the stored patients instead.
            WaitFor(() => State.Patients.Any(p => p.FirstName == "Musa"), "the child stored");
            var aid = State.Patients.Single(p => p.FirstName == "Musa").MedicalAid;
            // The null-conditional reads make a child without medical aid fail the comparison
            // instead of throwing.
            Assert.Equal(("Discovery Health", "123456789"), (aid?.Name, aid?.Number));
        }

        [Fact]
        public void EditingAChildStoresItAndListsItBack()
        {
            ScriptProfile();
            Click("Lwazi Nkosi");
            Shown<EditDependantViewModel>();
            WaitForText("Edit child");
            FieldHolds("Title", "Master");
            FieldHolds("SA ID no.", "1506045001083");
            // The Male option must be checked from the stored child's gender when the form opens.
            Assert.True(Find<RadioButton>(button => button.Text == "Male", "male").Checked);

            Type("First name", "Lwandle");
            Click("Save");

            Shown<SuccessViewModel>();
            WaitForText("The dependant's details have been updated.");
            Device.Back();
            Shown<ScriptProfileViewModel>();
            WaitForText("Lwandle Nkosi");
            // 500102 is Lwazi's id. After the rename the child must still be linked to parent
            // 500101.
            Assert.Equal(("Lwandle", "500101"), (State.FindPatient("500102").FirstName, State.FindPatient("500102").LinkedMarconiId));
        }

        [Fact]
        public void MedicalAidDetailsWithCardPhotosAreSentAndStored()
        {
            ScriptProfile();
            Click("Medical aid details");
            Shown<SavedMedicalAidDetailsViewModel>();
            WaitForText("Discovery Health");

            // The camera returns whatever file CameraPhotoPath names, so this path must be set
            // before the camera is chosen.
            CrossMedia.CameraPhotoPath = Photo("front");
            Click("Front of card");
            ClickInDialog("Camera");
            Click("Delete front photo");
            // Waiting for the delete button to go confirms that the deletion reached the screen
            // before the image is checked for null.
            WaitFor(() => !Texts().Contains("Delete front photo"), "the front photo deleted");
            Assert.Null(CardPhoto("Front of card"));
            Click("Front of card");
            ClickInDialog("Camera");
            // The reappearing delete button shows the retaken front photo is set.
            Find<Button>(button => button.Text == "Delete front photo", "the front photo");
            CrossMedia.GalleryPhotoPath = Photo("back");
            Click("Back of card");
            ClickInDialog("Gallery");
            Find<Button>(button => button.Text == "Delete back photo", "the back photo");
            // Adding the back photo must leave the front photo in place.
            Assert.NotNull(CardPhoto("Front of card"));
            Assert.NotNull(CardPhoto("Back of card"));

            Type("Medical aid scheme", "Bonitas");
            Type("Scheme number", "987654321");
            Type("Dependant code", "2");

            // A failed submission keeps the form, its fields and photos, under the error.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Click("Submit");
            Shown<PharmacyErrorViewModel>();
            Device.Back();
            Shown<SavedMedicalAidDetailsViewModel>();
            WaitForText("Bonitas", "987654321");
            // The gallery photo survives the trip through the error screen, as the text fields do.
            Assert.NotNull(CardPhoto("Back of card"));
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Click("Submit");

            Shown<ScriptProfileViewModel>();
            // Exactly one update is expected, so the offline attempt must not have recorded
            // anything.
            WaitFor(() => State.MedicalAidUpdates.Count == 1, "the medical aid sent");
            var update = State.MedicalAidUpdates[0];
            // The front photo was taken twice and deleted once, so only two card images are
            // expected: one front and one back. The old medical aid is the one stored before the
            // edit.
            Assert.Equal(("500101", "Discovery Health", "Bonitas", 2), (update.MarconiId, update.OldMedicalAid.Name, update.NewMedicalAid.Name, update.CardImageCount));
            Assert.Equal("987654321", State.FindPatient("500101").MedicalAid.Number);
        }
    }
}
