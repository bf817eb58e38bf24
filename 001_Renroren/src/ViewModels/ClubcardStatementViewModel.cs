/*
 * Supplies the ClubCard statement page with a bindable list of statement rows. The constructor
 * fills the list with four identical rows built in code, and nothing else in this class changes
 * it. Prepare ignores its parameter.
 */
using System.Collections.ObjectModel;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class ClubcardStatementViewModel : BaseViewModel<object>
    {
        private ObservableCollection<ClubCardStatementItem> _clubCardStatementList;
        
        public ClubcardStatementViewModel (IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "ClubCard statement";
            ClubCardStatementList = new ObservableCollection<ClubCardStatementItem>();
            ClubCardStatementList.Add(new ClubCardStatementItem { Title = "Partner points", Description = "Earn more points st our partners", Points = "149" });
            ClubCardStatementList.Add(new ClubCardStatementItem { Title = "Partner points", Description = "Earn more points st our partners", Points = "149" });
            ClubCardStatementList.Add(new ClubCardStatementItem { Title = "Partner points", Description = "Earn more points st our partners", Points = "149" });
            ClubCardStatementList.Add(new ClubCardStatementItem { Title = "Partner points", Description = "Earn more points st our partners", Points = "149" });
        }

        /// <summary>
        /// SetProperty notifies bindings only when a different collection instance is assigned;
        /// rows added to the existing collection are signalled by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ClubCardStatementItem> ClubCardStatementList
        {
            get { return _clubCardStatementList; }
            set { SetProperty(ref _clubCardStatementList, value); }
        }


        public override string AnalyticsPageTitle => "ClubCard statement";

        public override void Prepare(object parameter)
        {
            
        }
    }

    /// <summary>
    /// A plain data row with no change notification, so edits made to an item after it is bound are
    /// not pushed to the view. Points is held as text.
    /// </summary>
    public class ClubCardStatementItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Points { get; set; }
    }
}
