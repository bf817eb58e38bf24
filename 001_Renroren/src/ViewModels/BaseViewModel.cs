/*
 * Provides the shared base for the app's navigation view models. At construction it reads club
 * card and tutorial state from IUserSettings. In Start it decides whether the Join ClubCard banner
 * is hidden and records a page view. It also exposes lazily created commands that navigate to the
 * club card, store locator and alert screens. Several properties keep nothing locally and read or
 * write straight through to IUserSettings or to a lazily resolved ISharedContextHelper, so their
 * values are shared with whatever else uses those services. Each derived class supplies
 * AnalyticsPageTitle, which Start sends to the event logger.
 */
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace Renroren.ViewModels
{
	public abstract class BaseViewModel<T> : MvxNavigationViewModel<T>
	{
		protected readonly IUserSettings _userSettings;
		protected readonly IEventLogger _eventLogger;
		protected readonly IAuthenticationManager _authenticationManager;
		private readonly IMvxNavigationService _navigationService;
		private ISharedContextHelper _sharedContextHelper;

		private bool _isBusy;
		private string _busyMessage;
		private bool _hideJoinClubcard;
		private bool _hasClubCard;
		private decimal _equivalentCashback;
		private string _heading;
		private bool _hasSeenTutorialOverlay;
		private IMvxAsyncCommand _closeViewCommand;
		private IMvxCommand _notImplementedCommand;
		private IMvxCommand _showClubCardCommand;
		private IMvxCommand _showClubCardNoShakeCommand;
		private IMvxCommand _showClubCardActivityCommand;
		private IMvxCommand _storeLocatorCommand;
		private IMvxCommand _setHasSeenTutorialOverlay;

		/// <summary>
		/// Page name sent with each TrackPageView call in Start.
		/// </summary>
		public abstract string AnalyticsPageTitle { get; }

		protected BaseViewModel(
			IMvxLogProvider logProvider,
			IUserSettings userSettings,
			IEventLogger eventLogger,
			IAuthenticationManager authenticationManager,
			IMvxNavigationService navigationService) : base(logProvider, navigationService)
		{
			_userSettings = userSettings;
			_eventLogger = eventLogger;
			_authenticationManager = authenticationManager;
			// Going through the setter writes the value back to settings and raises
			// CanExecuteChanged on the two ShowClubCard commands, creating them on first use. It
			// also refreshes the shared ClubCardType.
			HasClubCard = userSettings.HasClubCard;
			SharedContextHelper.ClubCardType = userSettings.ClubCardType;
			HasSeenTutorialOverlay = _userSettings.HasSeenTutorialOverlay;
			_navigationService = navigationService;
		}

		/// <summary>
		/// Resolved from the MvvmCross IoC container on first access and then cached; the
		/// constructor already reads it, so resolution happens during construction.
		/// </summary>
		public ISharedContextHelper SharedContextHelper => _sharedContextHelper ?? (_sharedContextHelper = Mvx.IoCProvider.Resolve<ISharedContextHelper>());


		/*
		 * See the following document for page creation sequence:
		 * https://developer.xamarin.com/guides/xamarin-forms/user-interface/navigation/lifecycle/
		 */
		public override void Start()
		{
			base.Start();
			// Show JoinClubCard Banner
			if (!string.IsNullOrWhiteSpace(_userSettings.FirstName))
			{
				// With a first name stored, the banner stays hidden if a barcode exists and is
				// shown otherwise; with no first name it is hidden whatever the barcode.
				if (!string.IsNullOrWhiteSpace(_userSettings.ClubCardBarcode))
				{
					HideJoinClubcard = true;
				}
				else HideJoinClubcard = false;
			}
			else HideJoinClubcard = true;
			// Only users with a non-blank HybrisId get a page view tracked;
			// ClubCardActivityViewModel sets that id from the customer response.
			if (!string.IsNullOrWhiteSpace(_userSettings.HybrisId))
			{
				_eventLogger.TrackPageView(AnalyticsPageTitle, _userSettings.HybrisId);
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set { SetProperty(ref _isBusy, value); }
		}

		public string BusyMessage
		{
			get { return _busyMessage; }
			set { SetProperty(ref _busyMessage, value); }
		}

		public bool HideJoinClubcard
		{    /*
             * Flag to determine whether or not to display the 'Join ClubCard' Banner at the bottom
             * of a page
             */
			get { return _hideJoinClubcard; }
			set
			{
				// SetProperty notifies only when the value changes, whereas the
				// RaisePropertyChanged below fires on every assignment; the shared ClubCardType is
				// also refreshed from settings each time.
				SetProperty(ref _hideJoinClubcard, value); SharedContextHelper.ClubCardType = _userSettings.ClubCardType;
				RaisePropertyChanged(() => HideJoinClubcard);
			}
		}

		public bool HasClubCard
		{
			// No backing field is used: reads and writes go straight to IUserSettings.
			get { return _userSettings.HasClubCard; }
			set
			{
				_userSettings.HasClubCard = value;
				ShowClubCardCommand.RaiseCanExecuteChanged();
				ShowClubCardNoShakeCommand.RaiseCanExecuteChanged();
				SharedContextHelper.ClubCardType = _userSettings.ClubCardType;
				RaisePropertyChanged(() => HasClubCard);
			}
		}

		public decimal EquivalentCashback
		{
			get { return _equivalentCashback; }
			set { SetProperty(ref _equivalentCashback, value); }
		}

		public ClubCardType ClubCardType
		{
			get { return SharedContextHelper.ClubCardType; }
			set
			{
				SharedContextHelper.ClubCardType = value;
				RaisePropertyChanged(() => ClubCardType);
			}
		}

		public string Heading
		{
			get { return _heading; }
			set { SetProperty(ref _heading, value); }
		}

		public bool HasSeenTutorialOverlay
		{
			// The getter reads settings, while the setter updates the local field (so
			// SetProperty's change notification compares against that field) and then persists the
			// value.
			get => _userSettings.HasSeenTutorialOverlay;
			set
			{
				SetProperty(ref _hasSeenTutorialOverlay, value);
				_userSettings.HasSeenTutorialOverlay = value;
			}
		}

		public IMvxAsyncCommand CloseViewCommand => _closeViewCommand ?? (_closeViewCommand =
			new MvxAsyncCommand(() => CloseOrGoToLoginView()));

		/// <summary>
		/// Closes this view first. Only when Heading is exactly "Registration Error" (ordinal,
		/// case-sensitive) does it then navigate to StartViewModel, with a bundle holding an empty
		/// __CLEAR_STACK__ entry.
		/// </summary>
		private async Task CloseOrGoToLoginView()
		{
			await _navigationService.Close(this);
			if (!string.IsNullOrEmpty(Heading) && Heading.Equals("Registration Error"))
			{
				var bundle = new MvxBundle(new System.Collections.Generic.Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
				await _navigationService.Navigate<StartViewModel>(bundle);
			}
		}

		public IMvxCommand NotImplementedCommand => _notImplementedCommand ?? (_notImplementedCommand = new MvxCommand(() =>
		  {
			  _navigationService.Navigate<NotImplementedViewModel>();
		  }));

		/// <summary>
		/// Passes true to ClubCardViewModel and can run only while AllowShakeForClubCard is set;
		/// the NoShake command below passes false and has no such condition.
		/// </summary>
		public IMvxCommand ShowClubCardCommand => _showClubCardCommand ?? (_showClubCardCommand = new MvxCommand(() =>
			_navigationService.Navigate<ClubCardViewModel, bool>(true), () => _userSettings.AllowShakeForClubCard));

		public IMvxCommand ShowClubCardNoShakeCommand => _showClubCardNoShakeCommand ?? (_showClubCardNoShakeCommand = new MvxCommand(() =>
			_navigationService.Navigate<ClubCardViewModel, bool>(false)));

		public IMvxCommand ShowClubCardActivityCommand
		{
			get
			{
				if (_showClubCardActivityCommand == null)
					_showClubCardActivityCommand = new MvxCommand(() => ShowClubCardActivity(), () => HasClubCard);
				return _showClubCardActivityCommand;
			}
		}

		public IMvxCommand StoreLocatorCommand => _storeLocatorCommand ?? (_storeLocatorCommand = new MvxCommand(() =>
		  {
			  var parameter = new Tuple<bool, bool>(false, false);
			  _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(parameter);
		  }));

		public IMvxCommand SetHasSeenTutorialOverlay => _setHasSeenTutorialOverlay ?? (_setHasSeenTutorialOverlay =
			new MvxCommand(() => HasSeenTutorialOverlay = true));

		private void ShowClubCardActivity()
		{
			_navigationService.Navigate<ClubCardActivityViewModel>();
		}

		public void ShowNotConnectedWarning()
		{
			ShowError("No internet connectivity",
				"Please check if your mobile data is switched on or you are connected to a Wi-Fi network.");
		}

		/// <summary>
		/// Navigation goes through InvokeOnMainThread so these helpers can be called from
		/// background continuations; heading and message default to null.
		/// </summary>
		protected void ShowError(string heading = null, string message = null)
		{
			var parameter = new Tuple<string, string>(heading, message);
			InvokeOnMainThread(() => _navigationService.Navigate<ErrorViewModel, Tuple<string, string>>(parameter));
		}

		protected void ShowInfoMessage(string heading = null, string message = null)
		{
			var parameter = new Tuple<string, string>(heading, message);
			InvokeOnMainThread(() => _navigationService.Navigate<AlertViewModel.InfoViewModel, Tuple<string, string>>(parameter));
		}

		/// <summary>
		/// Unlike the other alert helpers, both arguments are required here.
		/// </summary>
		protected void ShowSuccess(string heading, string message)
		{
			var parameter = new Tuple<string, string>(heading, message);
			InvokeOnMainThread(() => _navigationService.Navigate<SuccessViewModel, Tuple<string, string>>(parameter));
		}

		protected void ShowDenyPermissionAlert(string heading = null, string message = null)
		{
			var parameter = new Tuple<string, string>(heading, message);
			InvokeOnMainThread(() => _navigationService.Navigate<AlertViewModel.DenyPermissionViewModel, Tuple<string, string>>(parameter));
		}
	}
}
