/*
 * Backs the "Shop Online" web-view screen. Prepare copies the navigation tuple into WebsiteUrl
 * (Item1) and SendTokenAsHeader (Item2), and AccessToken reads the stored token for the view to
 * attach to the request. CloseDialogCommand closes the screen through the navigation service.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
    public class ShopOnlineViewModel : BaseViewModel<Tuple<string, bool>>
	{
        private readonly IMvxNavigationService _navigationService;

        public ShopOnlineViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Shop Online";
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Shop Online";


        private string _websiteUrl;

		public string WebsiteUrl
		{
			get
			{
				return _websiteUrl;
			}

			set
			{
				SetProperty(ref _websiteUrl, value);
			}
		}

		private bool _sendTokenAsHeader;

		public bool SendTokenAsHeader
		{
			get
			{
				return _sendTokenAsHeader;
			}

			set
			{
				SetProperty(ref _sendTokenAsHeader, value);
			}
		}

		/// <summary>
		/// Read from user settings on every access rather than kept in a field.
		/// </summary>
		public string AccessToken => _userSettings.AccessTokenSecure;

        /// <summary>
        /// A new command object is made on every read of this property.
        /// </summary>
        public System.Windows.Input.ICommand CloseDialogCommand =>
            new MvxCommand(() => _navigationService.Close(this));

		public override void Start()
		{
			base.Start();
		}

		private bool _pageArrows;

		public bool PageArrows
		{
			get
			{
				return _pageArrows;
			}

			set
			{
				SetProperty(ref _pageArrows, value);
			}
		}

		/// <summary>
		/// Mirrors PageArrows without raising a change notice of its own.
		/// </summary>
		public bool ShowArrows => PageArrows;

		public override void Prepare(Tuple<string, bool> parameter)
		{
			// Calls the parameterless base Prepare first; the tuple is dereferenced next, so it
			// must not be null.
			base.Prepare();

			WebsiteUrl = parameter.Item1;
			SendTokenAsHeader = parameter.Item2;
		}
    }
}
