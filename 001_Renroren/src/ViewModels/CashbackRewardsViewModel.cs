/*
 * Holds the cashback figures and reward list for the club card activity page as bindable
 * properties, each raising change notification through SetProperty only when the value differs.
 * ClubCardActivityViewModel creates one instance and fills Cashback, EquivalentCashback and
 * CashbackRewards from the customer response. The two nullable date properties are not set there.
 */
using System;

using Renroren.Models;
using MvvmCross.ViewModels;
using System.Collections.ObjectModel;

namespace Renroren.ViewModels
{
    public class CashbackRewardsViewModel : MvxViewModel
    {
        private decimal _cashback;
        private DateTime ? _cashbackExpiry;
        private decimal _equivalentCashback;
        private DateTime ? _equivalentCashbackAvailableOn;
        private ObservableCollection<CashbackReward> _cashbackRewards;

        public decimal Cashback
        {
            get { return _cashback; }
            set { SetProperty(ref _cashback, value); }
        }

        public DateTime? CashbackExpiry
        {
            get { return _cashbackExpiry; }
            set { SetProperty(ref _cashbackExpiry, value); }
        }

        public decimal EquivalentCashback
        {
            get { return _equivalentCashback; }
            set { SetProperty(ref _equivalentCashback, value); }
        }

        public DateTime? EquivalentCashbackAvailableOn
        {
            get { return _equivalentCashbackAvailableOn; }
            set { SetProperty(ref _equivalentCashbackAvailableOn, value); }
        }

        public ObservableCollection<CashbackReward> CashbackRewards
        {
            get { return _cashbackRewards; }
            set { SetProperty(ref _cashbackRewards, value); }
        }
    }
}
