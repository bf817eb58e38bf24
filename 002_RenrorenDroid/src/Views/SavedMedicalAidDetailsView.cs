/*
 * Shows saved medical aid card details in a transparent dialog-themed activity whose front and
 * back card images each open a chooser between gallery and camera. The chooser buttons run the
 * view model's photo commands directly. Separate async methods check and request camera, storage
 * or photo permissions before running the same commands. When access is refused, they show an
 * alert that can open the app's system settings page. A busy overlay follows the view model's
 * IsBusy flag, and permission results are passed back to the permissions plugin so its pending
 * requests can finish.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Java.Util;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using Renroren.Models.Pharmacy;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Keeps the soft keyboard hidden when the activity opens and pans the window instead of
    /// resizing it when the keyboard appears.
    /// </summary>
    [Activity(Theme = "@style/DialogTheme.Transparent", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustPan, ResizeableActivity = true)]
    public class SavedMedicalAidDetailsView : MvxAppCompatActivity<SavedMedicalAidDetailsViewModel>
    {
        /// <summary>
        /// Card image views, looked up in OnCreate once the layout is set; tapping either one opens
        /// the gallery-or-camera chooser for that side.
        /// </summary>
        ImageView frontSideCardImage;
        ImageView backSideCardImage;

        /// <summary>
        /// Overlay that is shown while the view model's IsBusy is true, through the binding applied
        /// in OnCreate.
        /// </summary>
        protected BindableHud BindableHud { get; set; }
        /// <summary>
        /// Forwards the system's permission answer to the permissions plugin, so the awaits on
        /// RequestPermissionsAsync below can complete with the user's choice.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Must come before SetContentView, because Android rejects window feature requests
            // once content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.view_saved_medical_aid_detail);

            BindableHud = new BindableHud(this);
            // The binding takes effect only when Apply is called, so the overlay follows IsBusy
            // from this point on.
            var set = this.CreateBindingSet<SavedMedicalAidDetailsView, SavedMedicalAidDetailsViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();
            var medicalAidBindable = this.BindingInflate(Resource.Layout.view_medical_aid, null);

            // Needs SetContentView to have run first, or the lookup finds no view and the Click
            // subscription fails.
            frontSideCardImage = (ImageView)FindViewById(Resource.Id.ivFrontSidePhoto);
            frontSideCardImage.Click += (sender, e) =>
             {
                 startDialogForSelectingFrontSidePhoto();
             };

            backSideCardImage = (ImageView)FindViewById(Resource.Id.ivBackSidePhoto);
            backSideCardImage.Click += (sender, e) =>
             {
                 startDialogForSelectingBackSidePhoto();
             };
        }
        /// <summary>
        /// The positive button is Gallery and the negative button is Camera; both run the
        /// front-side commands straight away, without the permission checks in the methods below.
        /// </summary>
        private void startDialogForSelectingFrontSidePhoto()
        {
            var dialog = new AlertDialog.Builder(this);

            dialog.SetTitle("Add image");
            dialog.SetMessage("Take a photo or upload from your photo gallery");
            dialog.SetPositiveButton("Gallery", delegate (object sender, DialogClickEventArgs e)
            {
                ViewModel.SelectFrontSidePhotoFromGalleryCommand.Execute();
            });
            dialog.SetNegativeButton("Camera", delegate(object sender, DialogClickEventArgs e)
            {
                    ViewModel.TakeFrontSideCardPhotoCommand.Execute();
            });

            dialog.Show();
        }
        /// <summary>
        /// Camera and storage must both be Granted. If either is not, both are requested together
        /// and both results are read again. For example, if camera is Granted but storage comes
        /// back Denied, the camera alert is shown instead of running the command.
        /// </summary>
        public async Task ImageFromCameraForFrontSide()
        {
            var cameraStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Camera).Result;
            var storageStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Storage).Result;

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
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
        /// Only a Denied status shows the gallery alert; any other status that is not Granted still
        /// falls through to the gallery command.
        /// </summary>
        public async Task ImageFromGalleryForFrontSide()
        {
            var status = await PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Photos);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos });
                status = results[Permission.Photos];
            }

            if (status == PermissionStatus.Denied)
            {
                StartGalleryAlert();
            }
            else
            {
                ViewModel.SelectFrontSidePhotoFromGalleryCommand.Execute();
            }
        }

        /// <summary>
        /// Works like the front-side chooser, with Gallery on the positive button and Camera on the
        /// negative button, but runs the back-side commands.
        /// </summary>
        private void startDialogForSelectingBackSidePhoto()
        {
            var dialog = new AlertDialog.Builder(this);

            dialog.SetTitle("Add image");
            dialog.SetMessage("Take a photo or upload from your photo gallery");
            dialog.SetPositiveButton("Gallery", delegate (object sender, DialogClickEventArgs e)
            {
                ViewModel.SelectBackSidePhotoFromGalleryCommand.Execute();
            });
            dialog.SetNegativeButton("Camera", delegate (object sender, DialogClickEventArgs e)
            {
                ViewModel.TakeBackSideCardPhotoCommand.Execute();
            });

            dialog.Show();
        }

        /// <summary>
        /// Follows the same camera and storage rule as the front-side method, running the back-side
        /// camera command only when both are Granted.
        /// </summary>
        public async Task ImageFromCameraForBackSide()
        {
            var cameraStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Camera).Result;
            var storageStatus = PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Storage).Result;

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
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
        /// Follows the same rule as the front-side gallery method: only Denied shows the alert, and
        /// any other result runs the back-side gallery command.
        /// </summary>
        public async Task ImageFromGalleryForBackSide()
        {
            var status = await PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Photos);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos });
                status = results[Permission.Photos];
            }

            if (status == PermissionStatus.Denied)
            {
                StartGalleryAlert();
            }
            else
            {
                ViewModel.SelectBackSidePhotoFromGalleryCommand.Execute();
            }
        }

        /// <summary>
        /// Settings is placed on the negative button and Cancel on the positive button, the same
        /// layout the gallery alert uses.
        /// </summary>
        private void StartCameraAlert()
        {
            var dialog = new AlertDialog.Builder(this);
            dialog.SetTitle("Access to your camera is required");
            dialog.SetMessage("Allow  \"Renroren\" to access your camera in order to take a photo of your script.");
            dialog.SetNegativeButton("Settings", redirectToSettings);
            dialog.SetPositiveButton("Cancel", onClickingCancel);
            dialog.Show();
        }

        private void StartGalleryAlert()
        {
            var dialog = new AlertDialog.Builder(this);
            dialog.SetTitle("Access to your photos is required");
            dialog.SetMessage(" Allow \"Renroren\" to access your photos in order to submit a script image from your gallery.");
            dialog.SetNegativeButton("Settings", redirectToSettings);
            dialog.SetPositiveButton("Cancel", onClickingCancel);
            dialog.Show();
        }

        /// <summary>
        /// Opens the system's details page for this app, built from "package:" plus the app's
        /// package name, so the user can grant the refused permission by hand.
        /// </summary>
        private void redirectToSettings(object sender, DialogClickEventArgs e)
        {
            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
        }

        /// <summary>
        /// Does nothing itself; the alert closes on a button click, so Cancel only dismisses it.
        /// </summary>
        private void onClickingCancel(object sender, DialogClickEventArgs e)
        {

        }

        /// <summary>
        /// Adds nothing beyond the base activity's teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        void SetFont()
        {

        }
    }
}
