/*
 * Backs a web-view screen for the page given by the navigation tuple: Item1 becomes WebsiteUrl,
 * and Item2 says whether the stored access token goes in a request header. Prepare has to run
 * before the view reads these values. The view can close the screen itself, or run
 * TransactionStatusCommand, which closes this screen and then opens the transaction status screen.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.ViewModels.BillPayments;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
    public class OnlineBillPaymentViewModel : BaseViewModel<Tuple<string, bool>>
	{
        private readonly IMvxNavigationService _navigationService;
        
        public OnlineBillPaymentViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // An empty heading leaves this screen without a title text.
            Heading = "";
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
		/// Read from user settings on every access, so it always shows the currently stored token.
		/// </summary>
		public string AccessToken => _userSettings.AccessTokenSecure;

        /// <summary>
        /// A new command object is made on every read of this property.
        /// </summary>
        public System.Windows.Input.ICommand CloseDialogCommand =>
            new MvxCommand(() => _navigationService.Close(this));

		private IMvxAsyncCommand _TransactionStatusCommand;
		public IMvxAsyncCommand TransactionStatusCommand =>
			_TransactionStatusCommand ?? (_TransactionStatusCommand = new MvxAsyncCommand(TransactionStatusAsync));

		public override void Start()
		{
			base.Start();
		}

		private bool _pageArrows;

		public bool PageArrows
		{
			get { return _pageArrows; }
			set
			{
				SetProperty(ref _pageArrows, value);
			}
		}

		/// <summary>
		/// Returns PageArrows but raises no change notice of its own, so bindings to it are not
		/// told when PageArrows changes.
		/// </summary>
		public bool ShowArrows => PageArrows;

		public override void Prepare(Tuple<string, bool> parameter)
		{
			// The parameter is dereferenced right after this, so navigation must supply a non-null
			// tuple.
			base.Prepare();

			WebsiteUrl = parameter.Item1;
			SendTokenAsHeader = parameter.Item2;
		}

        private async Task TransactionStatusAsync()
        {
            // Close is awaited first, so the status screen opens only after this screen has gone.
            await _navigationService.Close(this);
            await _navigationService.Navigate<TransactionStatusViewModel>();
        }
    }
}
