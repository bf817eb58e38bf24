/*
 * Bindable pharmacy summary holding Id, Name and Address, where each setter goes through
 * SetProperty so bound views refresh when a value changes.
 */
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class PharmacySummary : MvxNotifyPropertyChanged
    {
        private string _id;

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _address;

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }
    }
}
