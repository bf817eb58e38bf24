/*
 * Backs a sub-category page whose list the constructor fills with sixteen ClubCardItem entries:
 * the same four descriptions repeated four times in the same order. Nothing in this class loads or
 * changes those entries afterwards. The page turns PageAllowsClubCardInTopBar off, reports a fixed
 * analytics title, and ignores its Prepare parameter. ClubCardItem is a plain holder for the one
 * description string shown on each row.
 */
using System.Collections.ObjectModel;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;

namespace Renroren.ViewModels
{
    public class ShopOnlineSubCategoryViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        public ShopOnlineSubCategoryViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            PageAllowsClubCardInTopBar = false;
            Heading = "Shop Online";
            // The collection is assigned through the property before any Add, so the setter raises
            // one change notification. Each Add that follows raises a collection-changed
            // notification on the ObservableCollection.
            ClubCardItemList = new ObservableCollection<ClubCardItem>();
            ClubCardItemList.Add(new ClubCardItem() { Description = "My ClubCard rewards" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Earn ClubCard points" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Submit a new script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Order a repeat script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "My ClubCard rewards" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Earn ClubCard points" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Submit a new script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Order a repeat script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "My ClubCard rewards" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Earn ClubCard points" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Submit a new script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Order a repeat script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "My ClubCard rewards" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Earn ClubCard points" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Submit a new script" });
            ClubCardItemList.Add(new ClubCardItem() { Description = "Order a repeat script" });

            _navigationService = navigationService;
        }
        /// <summary>
        /// Analytics reports this title, while the on-screen heading set in the constructor is
        /// "Shop Online".
        /// </summary>
        public override string AnalyticsPageTitle => "My clubcard rewards";

        private bool _pageAllowsClubCardInTopBar;
        public bool PageAllowsClubCardInTopBar
        {
            get { return _pageAllowsClubCardInTopBar; }
            set { SetProperty(ref _pageAllowsClubCardInTopBar, value); }
        }


        private ObservableCollection<ClubCardItem> _clubCardItemList;
        public ObservableCollection<ClubCardItem> ClubCardItemList
        {
            get { return _clubCardItemList; }
            set { SetProperty(ref _clubCardItemList, value); }
        }

        public override void Prepare(object parameter)
        {

        }
    }

    /// <summary>
    /// A plain row model that does not implement change notification, so changing Description after
    /// the list is bound will not refresh a row by itself.
    /// </summary>
    public class ClubCardItem
    {
        public string Description { get; set; }
    }
}
