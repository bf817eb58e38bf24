/*
 * Holds shared state and commands for a list of store search results. The view binds to StoreList
 * and to the flag and text properties, which other code fills. Tapping a store opens the store
 * detail screen with the store id and the IsSelectingPharmacy flag. The settings command sends a
 * SettingsPresentationHint to the presenter. The next-page command publishes a
 * PageRequestedMessage so that a subscriber can load more results.
 */
using System;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Renroren.Models;
using Renroren.Models.StoreLocator;
using Renroren.PresentationHints;

namespace Renroren.ViewModels
{
	public class StoreResultsBaseViewModel : MvxViewModel
	{
        private readonly IMvxMessenger _messenger;
		private ObservableCollection<RenrorenPharmacyStore> _storeList;
        private readonly IMvxNavigationService _navigationService;

		private bool _hasResults;
        private string _foundStores;
		private bool _noResultsFound;
		private bool _showNoLocationWarning;
		private bool _isSelectingPharmacy;

		private MvxCommand<RenrorenPharmacyStore> _storeClickedCommand;

		private IMvxCommand _goToSettingsCommand;
		private IMvxCommand _nextPageCommand;

		public StoreResultsBaseViewModel(IMvxMessenger messenger, IMvxNavigationService navigationService)
		{
			_messenger = messenger;
			// Starts with an empty list, so bindings never see null before results arrive.
			StoreList = new ObservableCollection<RenrorenPharmacyStore>();
			_navigationService = navigationService;
		}

		public ObservableCollection<RenrorenPharmacyStore> StoreList
		{
			get { return _storeList; }
			set
			{
				// Assigns and raises the change notice every time, even when the same collection
				// is set again.
				_storeList = value;
				RaisePropertyChanged(() => StoreList);
			}
		}

		public bool HasResults
		{
			get
			{
				return _hasResults;
			}

			set
			{
                SetProperty(ref _hasResults, value);
			}
		}

        public string FoundStores
        {
            get
            {
                return _foundStores;
            }

            set
            {
                SetProperty(ref _foundStores, value);
            }
        }

		public bool NoResultsFound
		{
			get { return _noResultsFound; }
			set
			{
                SetProperty(ref _noResultsFound, value);
			}
		}

		public bool ShowNoLocationWarning
		{
			get { return _showNoLocationWarning; }
			set
			{
				SetProperty(ref _showNoLocationWarning, value);
			}
		}

		public bool IsSelectingPharmacy
		{
			get { return _isSelectingPharmacy; }
			set
			{
				SetProperty(ref _isSelectingPharmacy, value);
			}
		}

		public MvxCommand<RenrorenPharmacyStore> StoreClickedCommand =>
			_storeClickedCommand ?? (_storeClickedCommand = new MvxCommand<RenrorenPharmacyStore>(ShowStoreDetails));

		private void ShowStoreDetails(RenrorenPharmacyStore renrorenPharmacy)
		{
			// The flag is read at tap time. For example, store id 42 tapped while
			// IsSelectingPharmacy is true navigates with the tuple (42, true).
			var id = renrorenPharmacy.Id;
			var selectPharmacy = IsSelectingPharmacy;
			var tuple = new Tuple<int, bool>(id, selectPharmacy);
			// The navigation task is not awaited, so the command returns at once.
			_navigationService.Navigate<StoreDetailViewModel, Tuple<int, bool>>(tuple);
		}

		/// <summary>
		/// Navigates to the settings
		/// </summary>
		public IMvxCommand GoToSettingsCommand
		{
			get
			{
				return _goToSettingsCommand ?? (_goToSettingsCommand =
					new MvxCommand(() => _navigationService.ChangePresentation(new SettingsPresentationHint())));
			}
		}

		public IMvxCommand NextPageCommand
		{
			// Built on first read and reused; each run publishes a new message.
			get { return _nextPageCommand ?? (_nextPageCommand = new MvxCommand(() => PublishPageRequested())); }
		}

		private void PublishPageRequested()
		{
            // The message carries this view model as sender, so subscribers can tell which results
            // list asked for a page.
            var pageRequestedMessage = new PageRequestedMessage(this);
            _messenger.Publish(pageRequestedMessage);
		}

		public void Close()
		{
			// The close task is not awaited.
			_navigationService.Close(this);
		}
	}
}
