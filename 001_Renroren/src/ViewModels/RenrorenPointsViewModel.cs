/*
 * Exposes a bindable collection of RenrorenPoints items; assigning a new collection raises change
 * notification through SetProperty, and nothing in this class fills it.
 */
using Renroren.Exceptions;
using Renroren.Managers;
using MvvmCross.ViewModels;
using Renroren.Models;
using System.Collections.ObjectModel;

namespace Renroren.ViewModels
{
    public class RenrorenPointsViewModel : MvxViewModel
    {
        private ObservableCollection<RenrorenPoints> _renrorenPoints;

        public ObservableCollection<RenrorenPoints> RenrorenPoints
        {
            get { return _renrorenPoints; }
            set { SetProperty(ref _renrorenPoints, value); }
        }
    }
}
