/*
 * Runs the first step of submitting a script: the user takes a camera photo or picks one from the
 * gallery, after the code checks the needed platform permissions and requests them if missing. The
 * image bytes and the file path are then held in bindable properties. Setting Image also updates
 * IsImageChosen and re-checks NextCommand, which stays disabled until an image exists. Prepare
 * stores a flag before the page is used, and NavigateToNextPage passes that flag and the file
 * path, not the bytes, to step 2. An exception in either capture path opens an error page built
 * from a six-string tuple.
 */
using System;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using MvvmCross.Commands;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MvvmCross.Logging;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Xamarin.Essentials;
using Renroren.Models.ShoppingLists;

namespace Renroren.ViewModels
{
    public class SubmitScriptStep1ViewModel : BaseViewModel<bool>
    {
        /// <summary>
        /// Set only in Prepare from the navigation parameter and passed unchanged to step 2 in
        /// NavigateToNextPage.
        /// </summary>
        private bool _alreadyAcceptedTerms;
        private readonly IMvxLog _log;
        private readonly IMvxNavigationService _navigationService;

        private byte[] _image;
        private bool _isImageChosen;
        private string _fileName;
        private IMvxCommand _takePhotoCommand;
        private IMvxCommand _selectPhotoFromGalleryCommand;
        private IMvxCommand _deletePhotoCommand;
        private IMvxCommand _nextCommand;

        public SubmitScriptStep1ViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,
           IAuthenticationManager authenticationManager, IMvxNavigationService navigationService, IMvxLog log) : base(logProvider,
           userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            _log = log;
        }

        public override string AnalyticsPageTitle => "Pharmacy Submit Script Step 1";

        public byte[] Image
        {
            get { return _image; }
            set
            {
                // SetProperty returns true only when the value actually changes, so the Next
                // button's enabled state is re-checked only then. IsImageChosen is recomputed on
                // every set, including when null clears the image.
                if (SetProperty(ref _image, value, nameof(Image)))
                {
                    NextCommand.RaiseCanExecuteChanged();
                }

                IsImageChosen = _image != null;
            }
        }

        public bool IsImageChosen
        {
            get { return _isImageChosen; }
            set
            {
               SetProperty(ref _isImageChosen, value, nameof(IsImageChosen));
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                SetProperty(ref _fileName, value, nameof(FileName));
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings always get
        /// the same instance.
        /// </summary>
        public IMvxCommand TakePhotoCommand => _takePhotoCommand ??
            (_takePhotoCommand = new MvxAsyncCommand(TakePhoto));

        public IMvxCommand SelectPhotoFromGalleryCommand => _selectPhotoFromGalleryCommand ??
            (_selectPhotoFromGalleryCommand = new MvxAsyncCommand(SelectPhotoFromGallery));

        /// <summary>
        /// Setting Image to null goes through the setter, which clears IsImageChosen and disables
        /// Next. FileName keeps the old path until a new photo replaces it.
        /// </summary>
        public IMvxCommand DeletePhotoCommand => _deletePhotoCommand ??
            (_deletePhotoCommand = new MvxCommand(() => { Image = null; }));

        /// <summary>
        /// The can-execute check reads Image, so the Image setter must call RaiseCanExecuteChanged
        /// for the button state to follow it.
        /// </summary>
        public IMvxCommand NextCommand => _nextCommand ??
            (_nextCommand = new MvxCommand(NavigateToNextPage, () => Image != null));

        private void NavigateToNextPage()
        {
            var model = new SubmitScriptNavigationModel();
            model.AcceptedTermsFlag = _alreadyAcceptedTerms;
            // Step 2 receives only the path of the saved file; the bytes held in Image are not
            // passed on.
            model.ImageFileLocation = FileName;

            _navigationService.Navigate<SubmitScriptStep2ViewModel, SubmitScriptNavigationModel>(model);
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before the page is shown, so the
        /// flag is set before Next can run.
        /// </summary>
        public override void Prepare(bool parameter)
        {
            _alreadyAcceptedTerms = parameter;
        }

        private async Task TakePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // If either check fails, the user gets a message and no permission is requested.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ShowInfoMessage("Camera error", "Unable to take a photo");
                    return;
                }

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // The request runs only when at least one permission is missing. Its results
                // replace both statuses, so a single refusal leads to the denial alert below.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);

                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    // The photo is stored under the "Script" directory as "script.jpg", using the
                    // rear camera, medium size and compression quality 50.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        DefaultCamera = CameraDevice.Rear,
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 50,
                        Directory = "Script",
                        Name = "script.jpg",
                        CustomPhotoSize = 50
                    });

                    // A null file means no photo was returned, so Image and FileName keep their
                    // old values.
                    if (file != null)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            // The stream is copied before the file is disposed. FileName is set
                            // before Image, so when the Image setter enables Next, FileName is
                            // already current.
                            file.GetStream().CopyTo(memoryStream);
                            FileName = file.Path;
                            file.Dispose();
                            Image = memoryStream.ToArray();
                        }

                        // Logs the byte count of the captured image at trace level.
                        _log.Trace("Script image size: {0}", Image.Length);
                    }
                }
                else
                {
                    ShowDenyPermissionAlert("Access to your camera is required", "Allow “Medixa” App to access your camera in order to take a photo of your script.");
                }
            }
            catch(Exception ex)
            {
                showGenericError();
            }
        }

        private async Task SelectPhotoFromGallery()
        {
            try{
                await CrossMedia.Current.Initialize();

                var deviceOS = DeviceInfo.Platform;
                // On iOS, gallery access is checked with the Photos permission, and on every other
                // platform with Storage.
                var isiOS = deviceOS.Equals(DevicePlatform.iOS);

                var status = PermissionStatus.Unknown;

                if (isiOS)
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                    if (status != PermissionStatus.Granted)
                    {
                        // The request returns a map keyed by permission, and indexing it picks the
                        // status of the one permission requested.
                        status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos))[Permission.Photos];
                    }
                }
                else
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                    if (status != PermissionStatus.Granted)
                    {
                        status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });

                    // As with the camera, a null result means nothing was picked and the current
                    // image stays.
                    if (file != null)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            file.GetStream().CopyTo(memoryStream);
                            FileName = file.Path;
                            file.Dispose();
                            Image = memoryStream.ToArray();
                        }
                    }
                }
                else
                {
                    ShowDenyPermissionAlert("Access to your photos is required", "Allow “Medixa” App to access your photos in order to submit a script image from your gallery.");
                }
            }
            catch (Exception ex)
            {
                showGenericError();
            }
        }

        /// <summary>
        /// Builds the error page's text as six strings in a fixed order: title, two lines of text,
        /// two phone lines and an empty final string.
        /// </summary>
        private void showGenericError()
        {
            string title = "Error";
            string text = "Please try again later \n";
            string text2 = "or call us on \n\n";
            string number = "0800 000 000";
            string textOutSouthAfrica = "+27 21 000 0000 (outside SA)";
            string textBetweenNumbersFinal = string.Empty;

            var error = new Tuple<string, string, string, string, string, string>(title, text, text2, number, textOutSouthAfrica, textBetweenNumbersFinal);

            // The tuple is passed as the navigation parameter, so its type must match what
            // PharmacyErrorViewModel expects.
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(error);
        }
    }
}
