/*
 * Collects a member's medical aid scheme name, scheme number, dependant code and optional photos
 * of the front and back of the medical aid card, then submits them with the contact and address
 * details passed in on navigation. Prepare copies the navigation parameter into private fields.
 * The four photo commands fill the two image byte arrays from the camera or gallery after checking
 * or requesting platform permissions. UpdateMedicalAidCommand validates the three required fields,
 * builds the request through CreateRequest, submits it through the pharmacy manager and closes the
 * screen. Exceptions in the photo and submit paths end in navigation to a generic pharmacy error
 * screen instead of leaving the command.
 */
using System;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmValidation;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Permissions;
using Renroren.Models.Pharmacy;
using Renroren.Models.MedicalAid;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    /// <summary>
    /// The base class supplies the Validator that ConfigureValidation fills, and passes the
    /// MedicalAidData navigation parameter to Prepare.
    /// </summary>
    public class MedicalAidDetailsViewModel: BaseValidationViewModel<MedicalAidData>
    {
        /// <summary>
        /// These fields are set only in Prepare and read back in CreateRequest; they have no public
        /// properties, so the screen cannot edit them.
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
        /// Nothing in this class assigns it, so it keeps int's default of 0 when CreateRequest
        /// copies it into the old medical aid record.
        /// </summary>
        private int _oldMedicalAidDependantCode;
        private string _oldMedicalAidCode;
        private string _oldMedicalAidSchemeName;
        private string _oldMedicalAidSchemeNumber;
        /// <summary>
        /// Set in Prepare; CreateRequest reads it to decide which group of user settings to
        /// overwrite.
        /// </summary>
        private bool _isForDependent;
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// The navigation service goes to the base constructor and is also kept privately;
        /// UpdateMedicalAid and showGenericError use the private copy, while CloseCommand uses the
        /// base NavigationService property.
        /// </summary>
        public MedicalAidDetailsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IPharmacyManager pharmacyManager, IAuthenticationManager authenticationManager, IEventLogger eventLogger, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _pharmacyManager = pharmacyManager;
            _navigationService = navigationService;
            // Closes without submitting, so user settings are not touched, because CreateRequest
            // never runs on this path.
            CloseCommand = new MvxAsyncCommand(async () => await NavigationService.Close(this));
        }

        public override string AnalyticsPageTitle => "Medical Aid Details";
        private byte[] _frontSideMedicalCardImage;
        /// <summary>
        /// The setter keeps IsFrontSideImageChosen in step with the data: assigning null, as
        /// DeleteFrontSidePhotoCommand does, clears the flag, and any array sets it.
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

        private byte[] _backSideMedicalCardImage;
        /// <summary>
        /// Same pairing as the front image: null clears IsBackSideImageChosen and any array sets
        /// it.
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

        public IMvxAsyncCommand CloseCommand { get; private set; }
        
        private IMvxCommand _deleteFrontSidePhotoCommand;
        /// <summary>
        /// Created on first read and cached in the field, so bindings get the same command instance
        /// each time. It only nulls the image; the setter then clears the chosen flag, and
        /// CreateRequest sends an empty string for that side.
        /// </summary>
        public IMvxCommand DeleteFrontSidePhotoCommand
            => _deleteFrontSidePhotoCommand =
                _deleteFrontSidePhotoCommand ??
                new MvxCommand(() =>
                {
                    FrontSideMedicalCardImage = null;
                });
        
        private IMvxCommand _deleteBackSidePhotoCommand;
        /// <summary>
        /// Back-side counterpart of the delete command above, cached the same way.
        /// </summary>
        public IMvxCommand DeleteBackSidePhotoCommand
            => _deleteBackSidePhotoCommand =
                _deleteBackSidePhotoCommand ??
                new MvxCommand(() =>
                {
                    BackSideMedicalCardImage = null;
                });

        private bool _isFrontSideImageChosen;
        public bool IsFrontSideImageChosen
        {
            get => _isFrontSideImageChosen;
            set
            {
                SetProperty(ref _isFrontSideImageChosen, value);
            }
        }
        
        private bool _isBackSideImageChosen;
        public bool IsBackSideImageChosen
        {
            get => _isBackSideImageChosen; 
            set
            {
                SetProperty(ref _isBackSideImageChosen, value);
            }
        }

        /// <summary>
        /// Holds the path of the last file captured or picked, for either side, because all four
        /// photo methods overwrite it; CreateRequest does not read it.
        /// </summary>
        private string _fileName;
        public string FileName
        {
            get => _fileName; 
            set
            {
                SetProperty(ref _fileName, value);
            }
        }

        private IMvxCommand _takeFrontSideCardPhotoCommand;
        /// <summary>
        /// Each photo command is built lazily and cached like the delete commands, wrapping the
        /// matching private async method.
        /// </summary>
        public IMvxCommand TakeFrontSideCardPhotoCommand => _takeFrontSideCardPhotoCommand = _takeFrontSideCardPhotoCommand ?? new MvxAsyncCommand(TakeFrontSideCardPhoto);
        
        private IMvxCommand _selectFrontSidePhotoFromGalleryCommand;
        public IMvxCommand SelectFrontSidePhotoFromGalleryCommand => _selectFrontSidePhotoFromGalleryCommand = _selectFrontSidePhotoFromGalleryCommand ?? new MvxAsyncCommand(SelectFrontSidePhotoFromGallery);
        
        private IMvxCommand _takeBackSideCardPhotoCommand;
        public IMvxCommand TakeBackSideCardPhotoCommand => _takeBackSideCardPhotoCommand = _takeBackSideCardPhotoCommand ?? new MvxAsyncCommand(TakeBackSideCardPhoto);
        
        private IMvxCommand _selectBackSidePhotoFromGalleryCommand;
        public IMvxCommand SelectBackSidePhotoFromGalleryCommand => _selectBackSidePhotoFromGalleryCommand = _selectBackSidePhotoFromGalleryCommand ?? new MvxAsyncCommand(SelectBackSidePhotoFromGallery);
        
        #region MedicalAidSchemeName property

        /// <summary>
        /// A constant true, so the view can mark the field as mandatory; it matches the required
        /// rule added in ConfigureValidation.
        /// </summary>
        public bool MedicalAidSchemeNameIsRequired => true;

        private string _medicalAidSchemeName;

        public string MedicalAidSchemeName
        {
            get => _medicalAidSchemeName;
            set
            {
                SetProperty(ref _medicalAidSchemeName, value);
            }
        }

        #endregion
        #region MedicalAidSchemeNumber property

        public bool MedicalAidSchemeNumberIsRequired => true;

        private string _medicalAidSchemeNumber;

        public string MedicalAidSchemeNumber
        {
            get => _medicalAidSchemeNumber;
            set
            {
                SetProperty(ref _medicalAidSchemeNumber, value);
            }
        }

        #endregion
        #region DependantCode property

        public bool DependantCodeIsRequired => true;

        /// <summary>
        /// Nullable, so an empty entry stays null and fails the required rule; CreateRequest turns
        /// null into 0.
        /// </summary>
        private int? _dependantCode;

        public int? DependantCode
        {
            get => _dependantCode;
            set
            {
                SetProperty(ref _dependantCode, value);
            }
        }

        #endregion
        private IMvxAsyncCommand _updateMedicalAidCommand;
        public IMvxAsyncCommand UpdateMedicalAidCommand => _updateMedicalAidCommand = _updateMedicalAidCommand ?? new MvxAsyncCommand(UpdateMedicalAid);
        /// <summary>
        /// Initialises the media plugin, shows an info message and stops if no camera can take
        /// photos, then checks camera and storage permission. It takes a rear-camera photo only
        /// when both end up Granted; otherwise it shows the permission alert.
        /// </summary>
        private async Task TakeFrontSideCardPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ShowInfoMessage("Camera error", "Unable to take a photo");
                    return;
                }
                    
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                
                // If either permission is missing, both are requested together, and the returned
                // dictionary replaces both statuses, so the check below uses the results from
                // after the request.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {  
                    // The photo goes to a fixed directory and file name at medium size and 50
                    // percent compression, which keeps the base64 string built later in
                    // CreateRequest smaller.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        DefaultCamera = CameraDevice.Rear,
                        PhotoSize = PhotoSize.Medium,
                        Directory = "Front Side Photo",
                        Name = "frontSidePhoto.jpg",
                        CompressionQuality = 50,
                        CustomPhotoSize = 50
                    });

                    // A null file means the user left the camera without a photo; the current
                    // images and flags stay unchanged.
                    if (file == null) return;
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        // The photo is copied fully into memory before the media file is disposed,
                        // because only the byte array is kept afterwards.
                        file.GetStream().CopyTo(memoryStream);
                        FileName = file.Path;
                        file.Dispose();
                        FrontSideMedicalCardImage = memoryStream.ToArray();
                        // The image setter has already set this flag. Clearing the other side's
                        // flag leaves only the newly chosen side marked, but the back image bytes
                        // are not cleared, so CreateRequest still sends them.
                        IsFrontSideImageChosen = true;
                        IsBackSideImageChosen = false;
                    }
                }    
                else
                {
                    ShowDenyPermissionAlert(
                        "Access to your camera is required",
                        "Allow “Renroren” App to access your camera in order to take a photo of your script.");
                }
            }
            catch (Exception)
            {
                // Any exception here, from the plugins or from the stream copy, becomes navigation
                // to the error screen instead of escaping the command.
                showGenericError();
            }
        }
        

        /// <summary>
        /// iOS asks for Photos permission and other platforms ask for Storage. The status starts as
        /// Unknown, so only a Granted result from one of the two branches opens the picker.
        /// </summary>
        private async Task SelectFrontSidePhotoFromGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var device = DeviceInfo.Platform;
                
                var status = PermissionStatus.Unknown;
                
                if (Equals(device, DevicePlatform.iOS))
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                    
                    if (status != PermissionStatus.Granted)
                    {
                        // Runs only when the first check was not Granted; the status returned by
                        // the request is the one tested below.
                        var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                        status = result[Permission.Photos];
                    }
                }
                else
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    
                    if (status != PermissionStatus.Granted)
                    {
                        var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                        status = result[Permission.Storage];
                    }
                }
                
                if (status == PermissionStatus.Granted)
                {
                    // The picker returns null when the user cancels, and the next line handles
                    // that case.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {PhotoSize = PhotoSize.Medium});

                    if (file == null) return;
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        file.GetStream().CopyTo(memoryStream);
                        FileName = file.Path;
                        file.Dispose();
                        FrontSideMedicalCardImage = memoryStream.ToArray();
                        // As with the camera path, the front side is marked and the back flag is
                        // cleared while its bytes are kept.
                        IsFrontSideImageChosen = true;
                        IsBackSideImageChosen = false;
                    }
                }
                else
                {
                    ShowDenyPermissionAlert(
                        "Access to your photos is required",
                        "Allow “Renroren” App to access your photos in order to submit a script image from your gallery.");
                }
            }
            catch (Exception)
            {
                showGenericError();
            }
        }

        /// <summary>
        /// Mirrors TakeFrontSideCardPhoto for the back of the card, with its own directory and file
        /// name. It fills the back image, marks the back side and clears the front flag.
        /// </summary>
        private async Task TakeBackSideCardPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ShowInfoMessage("Camera error", "Unable to take a photo");
                    return;
                }
                    
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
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

                    if (file == null) return;
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        file.GetStream().CopyTo(memoryStream);
                        FileName = file.Path;
                        file.Dispose();
                        BackSideMedicalCardImage = memoryStream.ToArray();
                        // The setter already set this flag; clearing the front flag leaves the
                        // front image bytes in place.
                        IsBackSideImageChosen = true;
                        IsFrontSideImageChosen = false;
                    }
                }
                else
                {
                    ShowDenyPermissionAlert(
                        "Access to your camera is required",
                        "Allow “Renroren” App to access your camera in order to take a photo of your script.");
                }
            }
            catch (Exception)
            {
                showGenericError();
            }
        }
        
        /// <summary>
        /// Mirrors SelectFrontSidePhotoFromGallery with the same per-platform permission choice,
        /// but stores the result as the back image.
        /// </summary>
        private async Task SelectBackSidePhotoFromGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var device = DeviceInfo.Platform;
                
                var status = PermissionStatus.Unknown;
                
                if (Equals(device, DevicePlatform.iOS))
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                    
                    if (status != PermissionStatus.Granted)
                    {
                        var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                        status = result[Permission.Photos];
                    }
                }
                else
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    
                    if (status != PermissionStatus.Granted)
                    {
                        var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                        status = result[Permission.Storage];
                    }
                }
                
                if (status == PermissionStatus.Granted)
                {
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {PhotoSize = PhotoSize.Medium});

                    if (file == null) return;
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        file.GetStream().CopyTo(memoryStream);
                        FileName = file.Path;
                        file.Dispose();
                        BackSideMedicalCardImage = memoryStream.ToArray();
                        IsBackSideImageChosen = true;
                        IsFrontSideImageChosen = false;
                    }
                }
                else
                {
                    ShowDenyPermissionAlert(
                        "Access to your photos is required",
                        "Allow “Renroren” App to access your photos in order to submit a script image from your gallery.");
                }
            }
            catch (Exception)
            {
                showGenericError();
            }
        }

        /// <summary>
        /// Only the scheme name, scheme number and dependant code are required; the card images and
        /// the Prepare data are not checked. A null DependantCode fails its rule.
        /// </summary>
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => MedicalAidSchemeName, "Medical Aid Scheme can't be empty");
            Validator.AddRequiredRule(() => MedicalAidSchemeNumber, "Scheme number can't be empty");
            Validator.AddRequiredRule(() => DependantCode, "Dependent Code can't be empty");
        }

        
        /// <summary>
        /// When Validate returns false, nothing is submitted and the screen stays open. The close
        /// runs only after the submit task completes, so if the submit throws, the screen stays
        /// open and the error screen is shown instead.
        /// </summary>
        private async Task UpdateMedicalAid()
        {
            if (Validate())
            {
                try
                {
                    // CreateRequest also writes the new scheme details into user settings, so the
                    // settings already hold the new values before the submit, even if it then
                    // fails.
                    var data = CreateRequest();
                    await _pharmacyManager.SubmitMedicalAidAsync(data);

                    await _navigationService.Close(this);
                }
                catch (Exception)
                {
                    showGenericError();
                }
            }
        }

        /// <summary>
        /// Must run before CreateRequest, because every private field it reads is set here. The old
        /// medical aid name, number and code are set to empty strings rather than read from the
        /// parameter.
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
            _isForDependent = parameter.IsForDependent;
            // With these empty, the old record in the request holds empty strings and dependant
            // code 0. The old code is reused only when the new scheme name equals the empty
            // string, and validation rejects that on the UpdateMedicalAid path, so the new code is
            // null there.
            _oldMedicalAidSchemeName = "";
            _oldMedicalAidSchemeNumber = "";
            _oldMedicalAidCode = "";
        }

        public override void Start()
        {
            
            // Only delegates to the base class; this class adds no start-up work.
            base.Start();
        }
        /// <summary>
        /// Builds the full submission from the edited properties and the Prepare fields. It also
        /// stores the new scheme details in user settings, so each call changes settings even if
        /// the request is never sent.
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
            
            var newMedicalAid = new MedicalAidDetails
            {
                Name = MedicalAidSchemeName
            };
            //need to send back the same medical aid details as received
            newMedicalAid.Code = MedicalAidSchemeName == _oldMedicalAidSchemeName
                ? _oldMedicalAidCode
                : null;

            // Scheme number and dependant code are always taken from the current screen values,
            // whatever the old record holds.
            newMedicalAid.Number = MedicalAidSchemeNumber;
            // A missing dependant code is sent as 0; for example, null becomes 0 and 3 stays 3.
            // The Convert.ToInt32 calls below then receive a plain int.
            newMedicalAid.DependantCode = DependantCode ?? 0;
            // When the flag from Prepare is true, the dependant's saved scheme details are
            // overwritten; when it is false, the main member's are, and the other group is left as
            // it was.
            if (_isForDependent)
            {
                _userSettings.DependentMedicalAidName = newMedicalAid.Name;
                _userSettings.DependentMedicalAidNumber = newMedicalAid.Number;
                _userSettings.DependentMedicalAidDependentCode =
                    Convert.ToInt32(newMedicalAid.DependantCode);
            }
            else
            {
                _userSettings.MedicalAidName = newMedicalAid.Name;
                _userSettings.MedicalAidNumber = newMedicalAid.Number;
                _userSettings.MedicalAidDependentCode =
                    Convert.ToInt32(newMedicalAid.DependantCode);
            }

            // The old record is built only from fields set in Prepare, never from the edited
            // properties.
            var oldMedicalAid = new MedicalAidDetails
            {
                Name = _oldMedicalAidSchemeName,
                Code = _oldMedicalAidCode,
                Number = _oldMedicalAidSchemeNumber,
                DependantCode = _oldMedicalAidDependantCode
            };
            
            var idImage = new MedicalAidRequest.PatientIdentifierMedicalAid
            {
                HybrisId = _hybrisId,
                MarconiID = _marconiId
            };

            // A missing image is sent as an empty string rather than null, so ScriptImage always
            // has two entries: the front at index 0 and the back at index 1.
            var frontImage = "";
            var backImage = "";
            
            if (FrontSideMedicalCardImage != null)
            {
                // The raw JPEG or picked-image bytes are base64-encoded here; nothing in this
                // class resizes them, beyond the capture options used when the photo was taken.
                frontImage = Convert.ToBase64String(FrontSideMedicalCardImage);
            }
            
            if (BackSideMedicalCardImage != null)
            {
                backImage = Convert.ToBase64String(BackSideMedicalCardImage);
            }
            
            // Everything except the patient identifier sits under the email DTO, including both
            // medical aid records and the two image strings.
            var data = new MedicalAidRequest
            {
                PatientIdentifier = idImage,
                MedicalAidEmail = new MedicalAidRequest.MedicalAidEmailDTO
                {
                    FirstName = _firstName,
                    LastName = _lastName,
                    ContactNumber = _contactNumber,
                    PhysicalAddress = physicalAddress,
                    PreferredPharmacy = _preferredPharmacy,
                    OldMedicalAid = oldMedicalAid,
                    NewMedicalAid = newMedicalAid,
                    ScriptImage = new[] { frontImage, backImage }
                }
            };
            return data;
        }

        /// <summary>
        /// Packs a heading, two message fragments and three contact lines into a six-string tuple
        /// and passes it to the error screen as its navigation parameter; the third contact line is
        /// empty.
        /// </summary>
        private void showGenericError()
        {
            const string heading = "Pharmacy Error";
            const string tryAgainMessage = "Please try again later \n";
            const string callUsMessage = "or call us on \n\n";
            const string number1 = "0860 000 002";
            const string number2 = "+27 21 000 0000 (outside SA)";
            const string number3 = "";
            var errorMessage = new Tuple<string, string, string, string, string, string>(heading, tryAgainMessage, callUsMessage, number1, number2, number3);
            // The navigation task is not awaited, so the calling catch block finishes straight
            // away while the error screen opens.
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(errorMessage);
        }
    }
}
