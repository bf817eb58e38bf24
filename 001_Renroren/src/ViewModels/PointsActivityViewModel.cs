/*
 * Holds a points-activity summary for binding: points earned, balance, statement period, amount
 * spent, equivalent cashback and a breakdown list of row view models. The class has no loading
 * logic; every value comes from whoever sets its properties, and each setter raises change
 * notifications through SetProperty. Its period text differs from the other points screens: it
 * reads "From … to …" and uses the dates as stored, without converting them to local time.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Renroren.Managers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class PointsActivityViewModel : MvxViewModel
    {
        private int _pointsEarned;
        private int _pointsActivityTotal;
        private DateTime _pointsActivityFromDate;
        private DateTime _pointsActivityToDate;
        private decimal _amountSpent;
        private decimal _equivalentCashback;
        private ObservableCollection<PointsEarnedViewModel> _pointsBreakdown;

        public int PointsEarned
        {
            get { return _pointsEarned; }
            set
            {
                SetProperty(ref _pointsEarned, value);
            }
        }

        public int PointsActivityTotal
        {
            get { return _pointsActivityTotal; }
            set
            {
                SetProperty(ref _pointsActivityTotal, value);
            }
        }

        public DateTime PointsActivityFromDate
        {
            get { return _pointsActivityFromDate; }
            set
            {
                // Re-raises PointsActivityPeriod only when the date really changed, because
                // SetProperty returns false for an equal value.
                if (this.SetProperty(ref _pointsActivityFromDate, value))
                {
                    RaisePropertyChanged(() => PointsActivityPeriod);
                }
            }
        }

        public DateTime PointsActivityToDate
        {
            get { return _pointsActivityToDate; }
            set
            {
                if (this.SetProperty(ref _pointsActivityToDate, value))
                {
                    RaisePropertyChanged(() => PointsActivityPeriod);
                }
            }
        }

        public string PointsActivityPeriod
        {
            // Formats with the invariant culture and no local-time conversion, giving "From dd MMM
            // yyyy to dd MMM yyyy " with a trailing space.
            get { return "From " + PointsActivityFromDate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " to " + PointsActivityToDate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " "; }
        }
 
        public decimal AmountSpent
        {
            get { return _amountSpent; }
            set
            {
                SetProperty(ref _amountSpent, value);
            }
        }

        public decimal EquivalentCashback
        {
            get { return _equivalentCashback; }
            set
            {
                SetProperty(ref _equivalentCashback, value);
            }
        }

        /// <summary>
        /// Rows of the breakdown; each row can open its own detail page when it has a command name.
        /// </summary>
        public ObservableCollection<PointsEarnedViewModel> PointsBreakdown
        {
            get { return _pointsBreakdown; }
            set
            {
                SetProperty(ref _pointsBreakdown, value);
            }
        }
    }
}
