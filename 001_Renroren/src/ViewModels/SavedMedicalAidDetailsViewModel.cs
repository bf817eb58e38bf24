/*
 * Backs a screen for changing a saved medical aid: the user enters a new scheme name, number and
 * dependant code and can attach front and back card images from the camera or the gallery. Prepare
 * stores the old medical aid and the patient's contact and address details in private fields.
 * UpdateMedicalAidCommand runs validation, and if it passes, CreateRequest combines those stored
 * fields with the current inputs into one request, writes the new values into user settings, and
 * hands the request to the pharmacy manager before closing the view. The four image commands share
 * the byte-array properties that CreateRequest later encodes, and any exception in them or in the
 * submit path opens a pharmacy error view.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.MedicalAid;
using Renroren.Models.Pharmacy;

using Akavache;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

using MvvmValidation;

using Newtonsoft.Json;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Its generic argument is the type that Prepare receives on navigation, and validation rules
    /// come from ConfigureValidation.
    /// </summary>
    public class SavedMedicalAidDetailsViewModel : BaseValidationViewModel<MedicalAidData>
    {
        private readonly IPharmacyManager _pharmacyManager;
        /// <summary>
        /// Declared but not read or written by any method here.
        /// </summary>
        private int _dependantIndex;

        /// <summary>
        /// The fields from here through _isForDependent are set once in Prepare and only read back
        /// in CreateRequest; none are bound to the view.
        /// </summary>
        private string _firstName;
        private string _lastName;

        private string _preferredPharmacy;

        private string _contactNumber;
        private string _hybrisId;
        private string _marconiId;
        private string _line1PhysicalAddress;
        private string _line2PhysicalAddress;
        private string _suburb;
        private string _postalCode;

        /// <summary>
        /// Holds the dependant code taken in Prepare so the request can report the old value next
        /// to the new one.
        /// </summary>
        private int? _oldMedicalAidDependantCode;
        private string _oldMedicalAidCode;
        private string _oldMedicalAidSchemeName;
        private string _oldMedicalAidSchemeNumber;
        /// <summary>
        /// Chooses which set of user settings CreateRequest overwrites: the dependant's fields when
        /// true, the main member's fields when false.
        /// </summary>
        private bool _isForDependent;

        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Raw bytes of the card images; CreateRequest turns each non-null array into a Base64
        /// string.
        /// </summary>
        private byte[] _frontSideMedicalCardImage;
        private byte[] _backSideMedicalCardImage;
        private IMvxCommand _deleteFrontSidePhotoCommand;
        private IMvxCommand _deleteBackSidePhotoCommand;
        private bool _isFrontSideImageChosen;
        private bool _isBackSideImageChosen;
        /// <summary>
        /// Bound to FileName and overwritten by whichever capture or pick finished last, whether
        /// front or back.
        /// </summary>
        private string _fileName;
        private IMvxCommand _takeFrontSideCardPhotoCommand;
        private IMvxCommand _selectFrontSidePhotoFromGalleryCommand;
        private IMvxCommand _takeBackSideCardPhotoCommand;

        private IMvxCommand _selectBackSidePhotoFromGalleryCommand;

        public SavedMedicalAidDetailsViewModel(IMvxLogProvider logProvider,
                                                IUserSettings userSettings,
                                                IPharmacyManager pharmacyManager,
                                                IAuthenticationManager authenticationManager,
                                                IEventLogger eventLogger,
                                                IMvxNavigationService navigationService) : base(logProvider,
                                                                                                userSettings,
                                                                                                eventLogger,
                                                                                                authenticationManager,
                                                                                                navigationService)
        {
            _pharmacyManager = pharmacyManager;
            _navigationService = navigationService;
            // CloseCommand is built eagerly here, unlike the other commands, which are created on
            // first access.
            CloseCommand = new MvxAsyncCommand(async () => await NavigationService.Close(this));
        }

        public override string AnalyticsPageTitle => "Medical Aid Details";

        /// <summary>
        /// Setting this also updates IsFrontSideImageChosen, so clearing it to null hides the front
        /// image state without any other call.
        /// </summary>
        public byte[] FrontSideMedicalCardImage
        {
            get => _frontSideMedicalCardImage;
            set
            {
                SetProperty(ref _frontSideMedicalCardImage, value);
                IsFrontSideImageChosen = _frontSideMedicalCardImage != null;
            }
        }

        /// <summary>
        /// Mirrors the front side: a non-null value sets IsBackSideImageChosen to true, and null
        /// sets it to false.
        /// </summary>
        public byte[] BackSideMedicalCardImage
        {
            get => _backSideMedicalCardImage;
            set
            {
                SetProperty(ref _backSideMedicalCardImage, value);
                IsBackSideImageChosen = _backSideMedicalCardImage != null;
            }
        }

        /// <summary>
        /// Each command property creates its command on first read and returns the cached instance
        /// after that, so bindings always see the same object.
        /// </summary>
        public IMvxCommand DeleteFrontSidePhotoCommand => _deleteFrontSidePhotoCommand ??
                                 (_deleteFrontSidePhotoCommand = new MvxCommand(() => FrontSideMedicalCardImage = null));

        public IMvxCommand DeleteBackSidePhotoCommand => _deleteBackSidePhotoCommand ??
            (_deleteBackSidePhotoCommand = new MvxCommand(() => BackSideMedicalCardImage = null));

        public bool IsFrontSideImageChosen
        {
            get => _isFrontSideImageChosen;
            set => SetProperty(ref _isFrontSideImageChosen, value);
        }

        public bool IsBackSideImageChosen
        {
            get => _isBackSideImageChosen;
            set => SetProperty(ref _isBackSideImageChosen, value);
        }

        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        public IMvxCommand TakeFrontSideCardPhotoCommand => _takeFrontSideCardPhotoCommand ??
            (_takeFrontSideCardPhotoCommand = new MvxAsyncCommand(TakeFrontSideCardPhoto));

        public IMvxAsyncCommand CloseCommand { get; private set; }

        public IMvxCommand SelectFrontSidePhotoFromGalleryCommand => _selectFrontSidePhotoFromGalleryCommand ??
            (_selectFrontSidePhotoFromGalleryCommand = new MvxAsyncCommand(SelectFrontSidePhotoFromGallery));

        public IMvxCommand TakeBackSideCardPhotoCommand => _takeBackSideCardPhotoCommand ??
            (_takeBackSideCardPhotoCommand = new MvxAsyncCommand(TakeBackSideCardPhoto));

        public IMvxCommand SelectBackSidePhotoFromGalleryCommand => _selectBackSidePhotoFromGalleryCommand ??
            (_selectBackSidePhotoFromGalleryCommand = new MvxAsyncCommand(SelectBackSidePhotoFromGallery));

        /// <summary>
        /// The three IsRequired flags are constant true and match the three required rules in
        /// ConfigureValidation.
        /// </summary>
        public bool MedicalAidSchemeNameIsRequired => true;

        private string _medicalAidSchemeName;

        public string MedicalAidSchemeName
        {
            get => _medicalAidSchemeName;
            set => SetProperty(ref _medicalAidSchemeName, value);
        }

        private string _savedmedicalAidSchemeName;

        /// <summary>
        /// Display text built in Prepare as a label, a newline and the old scheme name; it is not
        /// sent in the request.
        /// </summary>
        public string SavedMedicalAidSchemeName
        {
            get => _savedmedicalAidSchemeName;
            set => SetProperty(ref _savedmedicalAidSchemeName, value);
        }

        public bool MedicalAidSchemeNumberIsRequired => true;

        private string _savedmedicalAidSchemeNumber;

        /// <summary>
        /// Display text for the old scheme number, built the same way as SavedMedicalAidSchemeName.
        /// </summary>
        public string SavedmedicalAidSchemeNumber
        {
            get => _savedmedicalAidSchemeNumber;
            set => SetProperty(ref _savedmedicalAidSchemeNumber, value);
        }

        private string _medicalAidSchemeNumber;

        public string MedicalAidSchemeNumber
        {
            get => _medicalAidSchemeNumber;
            set => SetProperty(ref _medicalAidSchemeNumber, value);
        }

        public bool DependantCodeIsRequired => true;

        private int? _dependantCode;

        /// <summary>
        /// Nullable so that an empty field can be told apart from zero; the required rule rejects
        /// null, and CreateRequest falls back to 0 only if it is still null.
        /// </summary>
        public int? DependantCode
        {
            get => _dependantCode;
            set => SetProperty(ref _dependantCode, value);
        }

        private IMvxAsyncCommand _updateMedicalAidCommand;

        public IMvxAsyncCommand UpdateMedicalAidCommand => _updateMedicalAidCommand ??
                                                           (_updateMedicalAidCommand = new MvxAsyncCommand(UpdateMedicalAid));

        /// <summary>
        /// Registers one required rule for each of the three inputs; Validate in UpdateMedicalAid
        /// checks these rules before anything is sent.
        /// </summary>
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => MedicalAidSchemeName, "Medical Aid Scheme can't be empty");
            Validator.AddRequiredRule(() => MedicalAidSchemeNumber, "Scheme number can't be empty");
            Validator.AddRequiredRule(() => DependantCode, "Dependent Code can't be empty");
        }

        /// <summary>
        /// Takes the front card photo with the camera once the camera and storage permissions have
        /// both been granted, and copies the result into FrontSideMedicalCardImage.
        /// </summary>
        private async Task TakeFrontSideCardPhoto()
        {
            try
            {
                // The media plugin is initialised before its capability flags are read, since
                // those flags are only checked after this call.
                await CrossMedia.Current.Initialize();

                // Without a camera, or without photo capture support, the method shows a message
                // and returns without asking for permissions.
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ShowInfoMessage("Camera error", "Unable to take a photo");
                    return;
                }

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var writeAccessPhotoStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // If either permission is missing, both are requested together, and the returned
                // dictionary replaces both statuses; for example, Camera granted plus Storage
                // denied still triggers one request for both.
                if (cameraStatus != PermissionStatus.Granted || writeAccessPhotoStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                    cameraStatus = results[Permission.Camera];
                    writeAccessPhotoStatus = results[Permission.Storage];
                }

                // Both permissions must end up granted; any other combination shows the denial
                // alert instead.
                if (cameraStatus == PermissionStatus.Granted && writeAccessPhotoStatus == PermissionStatus.Granted)
                {
                    // Rear camera, medium size and quality 50 keep the image small, because it is
                    // later sent as Base64 text inside the request.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        DefaultCamera = CameraDevice.Rear,
                        PhotoSize = PhotoSize.Medium,
                        Directory = "Front Side Photo",
                        Name = "frontSidePhoto.jpg",
                        CompressionQuality = 50,
                        CustomPhotoSize = 50
                    });

                    // A null file means the user cancelled the capture, so the current image and
                    // flags are left unchanged.
                    if (file != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The stream is copied fully into memory before the media file is
                            // disposed, because the bytes are needed after the file is gone.
                            file.GetStream().CopyTo(ms);
                            FileName = file.Path;
                            file.Dispose();
                            FrontSideMedicalCardImage = ms.ToArray();
                            // The property setter already set this flag; the explicit assignments
                            // also clear the back side flag, so only the side just captured is
                            // marked as chosen.
                            IsFrontSideImageChosen = true;
                            IsBackSideImageChosen = false;
                        }
                    }
                }
                else
                {
                    ShowDenyPermissionAlert("Access to your camera is required", "Allow “Renroren” App to access your camera in order to take a photo of your script.");
                }
            }
            catch(Exception)
            {
                showGenericError();
            }
            
        }

        /// <summary>
        /// Picks the front card image from the gallery; the permission to check depends on the
        /// platform.
        /// </summary>
        private async Task SelectFrontSidePhotoFromGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var platform = DeviceInfo.Platform;
                var status = PermissionStatus.Unknown;

                // On iOS the Photos permission controls gallery access, and on other platforms
                // Storage does; in each case it is checked first and requested only if it is not
                // granted.
                if (platform == DevicePlatform.iOS)
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                    if (status != PermissionStatus.Granted)
                    {
                        // The request returns a dictionary keyed by permission, and only the
                        // single requested entry is read.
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
                    // Only the size option is given, so the picked image is scaled to medium, with
                    // no directory or name settings as in the camera path.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });

                    // A cancelled pick returns null and leaves the existing front image alone.
                    if (file != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            file.GetStream().CopyTo(ms);
                            FileName = file.Path;
                            file.Dispose();
                            FrontSideMedicalCardImage = ms.ToArray();
                            IsFrontSideImageChosen = true;
                            IsBackSideImageChosen = false;
                        }
                    }
                }
                else
                {
                    ShowDenyPermissionAlert("Access to your photos is required", "Allow “Renroren” App to access your photos in order to submit a script image from your gallery.");
                }
            }
            catch (Exception)
            {
                showGenericError();
            }
            
        }

        /// <summary>
        /// Same flow as TakeFrontSideCardPhoto, but it saves under the back side directory and name
        /// and writes into BackSideMedicalCardImage.
        /// </summary>
        private async Task TakeBackSideCardPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ShowInfoMessage("Camera error", "Unable to take a photo");
                    return;
                }

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var writeAccessPhotoStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (cameraStatus != PermissionStatus.Granted || writeAccessPhotoStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                    cameraStatus = results[Permission.Camera];
                    writeAccessPhotoStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && writeAccessPhotoStatus == PermissionStatus.Granted)
                {
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        DefaultCamera = CameraDevice.Rear,
                        PhotoSize = PhotoSize.Medium,
                        Directory = "Back Side Photo",
                        Name = "backSidePhoto.jpg",
                        CompressionQuality = 50,
                        CustomPhotoSize = 50
                    });

                    if (file != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            file.GetStream().CopyTo(ms);
                            FileName = file.Path;
                            file.Dispose();
                            BackSideMedicalCardImage = ms.ToArray();
                            IsBackSideImageChosen = true;
                            // Capturing the back side clears the front flag, just as front
                            // captures clear the back flag.
                            IsFrontSideImageChosen = false;
                        }
                    }
                }
                else
                {
                    ShowDenyPermissionAlert("Access to your camera is required", "Allow “Renroren” App to access your camera in order to take a photo of your script.");
                }
            }
            catch(Exception)
            {
                showGenericError();
            }
        }

        /// <summary>
        /// Same flow as SelectFrontSidePhotoFromGallery, but the picked bytes go into
        /// BackSideMedicalCardImage.
        /// </summary>
        private async Task SelectBackSidePhotoFromGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var platform = DeviceInfo.Platform;
                var status = PermissionStatus.Unknown;

                if (platform == DevicePlatform.iOS)
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                    if (status != PermissionStatus.Granted)
                    {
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

                    if (file != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            file.GetStream().CopyTo(ms);
                            FileName = file.Path;
                            file.Dispose();
                            BackSideMedicalCardImage = ms.ToArray();
                            IsBackSideImageChosen = true;
                            IsFrontSideImageChosen = false;
                        }
                    }
                }
                else
                {
                    ShowDenyPermissionAlert("Access to your photos is required", "Allow “Renroren” App to access your photos in order to submit a script image from your gallery.");
                }
            }
            catch (Exception)
            {
                showGenericError();
            }
            
        }

        /// <summary>
        /// Runs only when all three required rules pass; on failure it returns without building or
        /// sending a request.
        /// </summary>
        private async Task UpdateMedicalAid()
        {
            if (Validate())
            {
                try
                {
                    // CreateRequest writes the new values into user settings as it builds the
                    // request, so that update has already happened by the time
                    // SubmitMedicalAidAsync is awaited.
                    var request = CreateRequest();
                    await _pharmacyManager.SubmitMedicalAidAsync(request);

                    // The view closes only after the submit completes; if it throws, the catch
                    // shows the error view and this view stays open.
                    await _navigationService.Close(this);
                }
                catch(Exception)
                {
                    showGenericError();
                }
                
            }
        }



        /// <summary>
        /// Runs before Start with the navigation argument and copies its values into private
        /// fields, so CreateRequest can later send both the old and new medical aid.
        /// </summary>
        public override void Prepare(MedicalAidData parameter)
        {
            _hybrisId = parameter.HybrisId;
            _marconiId = parameter.MarconiId;
            _firstName = parameter.FirstName;
            _lastName = parameter.LastName;
            _contactNumber = parameter.ContactNumber;
            _preferredPharmacy = parameter.PreferredPharmacy;
            _line1PhysicalAddress = parameter.Line1PhysicalAddress;
            _line2PhysicalAddress = parameter.Line2PhysicalAddress;
            _suburb = parameter.Suburb;
            _postalCode = parameter.Postalcode;
            _oldMedicalAidSchemeName = parameter.MedicalAidName;
            _oldMedicalAidSchemeNumber = parameter.MedicalAidNumber;
            _oldMedicalAidCode = parameter.MedicalAidCode;
            // Convert.ToInt32 turns the incoming dependant code into the int stored as the old
            // code; for example, an incoming value of 1 is stored as 1.
            _oldMedicalAidDependantCode = Convert.ToInt32(parameter.MedicalAidDependantCode);
            _isForDependent = parameter.IsForDependent;

            // The newline puts the label and the value on separate lines; for example, a name of
            // "Alpha" becomes the label, then a line starting with a space before Alpha.
            SavedMedicalAidSchemeName = "Medical Aid Scheme Name\n "+parameter.MedicalAidName;
            SavedmedicalAidSchemeNumber = "Medical Aid Scheme Number\n "+parameter.MedicalAidNumber;
        }

        /// <summary>
        /// Adds nothing beyond the base Start.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Builds the full submit request from the Prepare fields, the current inputs and the
        /// images, and as a side effect copies the new scheme details into user settings.
        /// </summary>
        public MedicalAidRequest CreateRequest()
        {
            var physicalAddress = new PatientPhysicalAddress
            {
                Line1 = _line1PhysicalAddress,
                Line2 = _line2PhysicalAddress,
                Suburb = _suburb,
                PostalCode = _postalCode
            };

            var newmedicalAid = new MedicalAidDetails
            {
                Name = MedicalAidSchemeName,
                Code = MedicalAidSchemeName == _oldMedicalAidSchemeName ? _oldMedicalAidCode : null,
                Number = MedicalAidSchemeNumber,
                DependantCode = DependantCode ?? default(int),
            };

            // Only one set of settings changes per call: the dependant's when _isForDependent is
            // true, the main member's otherwise.
            if (_isForDependent)
            {
                _userSettings.DependentMedicalAidName = newmedicalAid.Name;
                _userSettings.DependentMedicalAidNumber = newmedicalAid.Number;
                _userSettings.DependentMedicalAidDependentCode = Convert.ToInt32(newmedicalAid.DependantCode);
            }
            else
            {
                _userSettings.MedicalAidName = newmedicalAid.Name;
                _userSettings.MedicalAidNumber = newmedicalAid.Number;
                _userSettings.MedicalAidDependentCode = Convert.ToInt32(newmedicalAid.DependantCode);
            }


            // Rebuilt entirely from the values captured in Prepare, so edits to the inputs never
            // change what is reported as the old medical aid.
            var oldMedicalAid = new MedicalAidDetails
            {

                Name = _oldMedicalAidSchemeName,
                Code = _oldMedicalAidCode,
                Number = _oldMedicalAidSchemeNumber,
                DependantCode = _oldMedicalAidDependantCode,

            };

            var patientIdentifier = new MedicalAidRequest.PatientIdentifierMedicalAid()
            {
                HybrisId = _hybrisId,
                MarconiID = _marconiId
            };

            // Each side starts as an empty string, so a missing image still takes its slot in the
            // array.
            var frontStringPhoto = "";
            var backStringPhoto = "";
            if (FrontSideMedicalCardImage != null)
            {
                // Base64 uses four characters for every three bytes, so a 30,000 byte image
                // becomes 40,000 characters in the request.
                frontStringPhoto = Convert.ToBase64String(FrontSideMedicalCardImage);
            }

            if (BackSideMedicalCardImage != null)
            {
                backStringPhoto = Convert.ToBase64String(BackSideMedicalCardImage);
            }

            var medicalAidRequest = new MedicalAidRequest
            {
                PatientIdentifier = patientIdentifier,
                MedicalAidEmail = new MedicalAidRequest.MedicalAidEmailDTO
                {
                    FirstName = _firstName,
                    LastName = _lastName,
                    ContactNumber = _contactNumber,
                    PhysicalAddress = physicalAddress,
                    PreferredPharmacy = _preferredPharmacy,
                    OldMedicalAid = oldMedicalAid,
                    NewMedicalAid = newmedicalAid,
                    ScriptImage = new string[] { frontStringPhoto, backStringPhoto }
                }

                
            };
            

            return medicalAidRequest;
        }

        /// <summary>
        /// Shared failure path for every command here: it navigates to the pharmacy error view with
        /// a six-string tuple instead of showing an inline message.
        /// </summary>
        private void showGenericError()
        {
            // The tuple holds a title, a retry prompt, a contact lead-in, two contact lines and an
            // empty final entry, in the order the error view receives them.
            var tupleData = new Tuple<string, string, string, string, string, string>("Pharmacy Error", "Please try again later \n", "or call us on \n\n", "0800 000 000", "+27 00 000 0000 (outside SA)", string.Empty);
            // The Navigate task is not awaited, so this method returns right away and the calling
            // catch block finishes without waiting for the error view.
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tupleData);
        }
    }
}
