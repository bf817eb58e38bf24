/*
 * Runs an Android screen that shows the front and back images of a medical aid card and lets the
 * user replace either one from the camera or the photo gallery. Tapping an image opens a
 * two-button dialog that runs the matching view model command for that side. A busy overlay is
 * bound to the view model's IsBusy flag. Separate public helpers check and request camera, storage
 * or photos permissions before running the same commands; if access is refused, they show an alert
 * that can open the app's system settings page.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels;
using Renroren.Helpers;
using Android.Graphics;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Android.Content;
using Renroren.Droid.Controls;
using Plugin.CurrentActivity;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/DialogTheme.Transparent", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class MedicalAidDetailsView : MvxAppCompatActivity<MedicalAidDetailsViewModel>
    {
        ImageView frontSideCardImage, backSideCardImage;
        protected BindableHud BindableHud { get; set; }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Hands Android's permission results to the permissions plugin so that awaited
            // requests made through it can complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Android requires window features to be requested before SetContentView, so this call
            // must stay above the next line.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.MedicalAidDetailsView);

            BindableHud = new BindableHud(this);
            var bindingSet = this.CreateBindingSet<MedicalAidDetailsView, MedicalAidDetailsViewModel>();
            // Shows the busy overlay while the view model reports IsBusy and hides it otherwise.
            bindingSet.Bind(BindableHud)
                      .For(x => x.Visible)
                      .To(vm => vm.IsBusy);

            // The bindings declared on the set take effect only after Apply.
            bindingSet.Apply();
            this.BindingInflate(Resource.Layout.MedicalAidDetailsView, null);

            // FindViewById searches the content view set above, so this lookup depends on that
            // layout holding this id.
            frontSideCardImage = FindViewById<ImageView>(Resource.Id.medicalAidFrontSideCardImage);
            frontSideCardImage.Click += delegate
            {
                startDialogForSelectingFrontSidePhoto();
            };

            backSideCardImage = FindViewById<ImageView>(Resource.Id.medicalAidBackSideCardImage);
            backSideCardImage.Click += delegate
            {
                startDialogForSelectingBackSidePhoto();
            };
        }

        /// <summary>
        /// Gallery is the positive button and Camera the negative; both run the view model commands
        /// directly and do not go through the permission helpers below.
        /// </summary>
        private void startDialogForSelectingFrontSidePhoto()
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Add image");
            builder.SetMessage("Take a photo or upload from your photo gallery");
            builder.SetPositiveButton("Gallery", delegate
            {
                ViewModel.SelectFrontSidePhotoFromGalleryCommand.Execute();
            });
            builder.SetNegativeButton("Camera", delegate {
                ViewModel.TakeFrontSideCardPhotoCommand.Execute();
            });
            builder.Show();
        }


        /// <summary>
        /// Camera and storage must both be granted: if either is missing, both are requested
        /// together. For example, with camera Granted and storage Denied, both are requested; if
        /// storage is still refused, the camera alert is shown.
        /// </summary>
        public async void ImageFromCameraForFrontSide()
        {
            // Result blocks until the status check finishes instead of awaiting it.
            var cameraStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Camera).Result;
            var storageStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Storage).Result;
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }
            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                ViewModel.TakeFrontSideCardPhotoCommand.Execute();
            }
            else
            {
                StartCameraAlert();
            }
        }
        /// <summary>
        /// Checks only the photos permission and requests it when the status is anything other than
        /// Granted.
        /// </summary>
        public async void ImageFromGalleryForFrontSide()
        {
            var storageStatus = await PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Photos);
            if (storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                storageStatus = results[Permission.Photos];
            }
            // Only an explicit Denied shows the alert; any other non-granted status still runs the
            // gallery command.
            if (storageStatus == PermissionStatus.Denied)
            {
                StartGalleryAlert();
            }
            else
            {
                ViewModel.SelectFrontSidePhotoFromGalleryCommand.Execute();
            }
        }


        /// <summary>
        /// Works like the front-side dialog but runs the back-side commands.
        /// </summary>
        private void startDialogForSelectingBackSidePhoto()
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Add image");
            builder.SetMessage("Take a photo or upload from your photo gallery");
            builder.SetPositiveButton("Gallery", delegate
            {
                ViewModel.SelectBackSidePhotoFromGalleryCommand.Execute();
            });
            builder.SetNegativeButton("Camera", delegate {
                ViewModel.TakeBackSideCardPhotoCommand.Execute();
            });
            builder.Show();
        }

        /// <summary>
        /// Returns a Task, so callers can await it; apart from that it follows the same permission
        /// flow as the front-side camera helper.
        /// </summary>
        public async Task ImageFromCameraForBackSide()
        {
            var cameraStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Camera).Result;
            var storageStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Storage).Result;
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                ViewModel.TakeBackSideCardPhotoCommand.Execute();
            }
            else
            {
                StartCameraAlert();
            }
        }
        /// <summary>
        /// Uses the same photos permission flow as the front-side gallery helper, with the
        /// back-side command.
        /// </summary>
        public async Task ImageFromGalleryForBackSide()
        {
            var storageStatus = await PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Photos);
            if (storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                storageStatus = results[Permission.Photos];
            }
            if (storageStatus == PermissionStatus.Denied)
            {
                StartGalleryAlert();
            }
            else
            {
                ViewModel.SelectBackSidePhotoFromGalleryCommand.Execute();
            }
        }

        
        /// <summary>
        /// Settings is the negative button and Cancel the positive, which matches the button order
        /// of the image dialogs.
        /// </summary>
        void StartCameraAlert()
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Access to your camera is required");
            builder.SetMessage("Allow  \"Renroren\" to access your camera in order to take a photo of your script.");
            builder.SetNegativeButton("Settings", redirectToSettings);
            builder.SetPositiveButton("Cancel", onClickingCancel);
            builder.Show();
        }
        void StartGalleryAlert()
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Access to your photos is required");
            builder.SetMessage(" Allow \"Renroren\" to access your photos in order to submit a script image from your gallery.");
            builder.SetNegativeButton("Settings", redirectToSettings);
            builder.SetPositiveButton("Cancel", onClickingCancel);
            builder.Show();
        }

        /// <summary>
        /// The package URI points the settings intent at this app's own details page, where the
        /// user can grant the refused permissions.
        /// </summary>
        void redirectToSettings(object sender, DialogClickEventArgs e)
        {
            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
        }
        /// <summary>
        /// Has an empty body because an alert dialog button already dismisses the dialog when
        /// clicked.
        /// </summary>
        void onClickingCancel(object sender, DialogClickEventArgs e)
        { 

        }

        /// <summary>
        /// Runs only the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        void SetFont()
        {
        }
    }
}
