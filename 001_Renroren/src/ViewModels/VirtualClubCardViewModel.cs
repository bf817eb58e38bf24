/*
 * Shows the user's virtual club card. On Start it copies the full name, card type and a barcode
 * image from user settings into bindable properties, and a close command dismisses the page.
 */
using System;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class VirtualClubCardViewModel : BaseViewModel<object>
    {
        private string _fullName;
        /// <summary>
        /// Raw bytes decoded from the Base64 barcode string held in user settings.
        /// </summary>
        private byte[] _barCodeImage;
        private ClubCardType _clubCardType;
        private readonly IMvxNavigationService _navigationService;

        private IMvxCommand _closeViewCommand;

        public override string AnalyticsPageTitle => "Virtual ClubCard";

        public VirtualClubCardViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
            IEventLogger eventLogger, IAuthenticationManager authenticationManager,
            
            IMvxNavigationService navigationService)
            : base(
                logProvider, userSettings, eventLogger, authenticationManager,
                navigationService)
        {
            _navigationService = navigationService;
        }

        public string FullName
        {
            get { return _fullName; }
            set { SetProperty(ref _fullName, value); }
        }

        public byte[] BarcodeImage
        {
            get { return _barCodeImage; }
            set { SetProperty(ref _barCodeImage, value); }
        }

        public ClubCardType ClubCardType
        {
            get { return _clubCardType; }
            set { SetProperty(ref _clubCardType, value); }
        }

        public IMvxCommand CloseViewCommand
        {
            get
            {
                // Built once; Close(this) asks the navigation service to dismiss this view model's
                // view.
                return _closeViewCommand ?? (_closeViewCommand = new MvxCommand(() => 
                    _navigationService.Close(this)));
            }
        }

        public override void Prepare(object parameter)
        {
        }

        public override void Start()
        {
            FullName = _userSettings.FullName;
            ClubCardType = _userSettings.VirtualClubCardType;
            // Convert.FromBase64String throws on a null or malformed string, and nothing in Start
            // catches it; settings must hold valid Base64 before the page starts.
            BarcodeImage = Convert.FromBase64String(_userSettings.ClubCardBarcode);
        }
    }
}
