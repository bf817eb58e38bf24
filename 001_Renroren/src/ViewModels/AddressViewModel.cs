/*
 * Holds the bindable fields of an address form (country, two address lines, suburb and postcode),
 * each paired with a fixed flag telling the view whether it is required. Changing the selected
 * country also raises a change for IsSouthAfrica, so bindings that depend on that check refresh
 * with it.
 */
using Renroren.Extensions;
using System.Collections.Generic;
using Renroren.Models;
using Renroren.Enumerations;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Logging;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;

namespace Renroren.ViewModels
{
    public class AddressViewModel : MvxViewModel
    {
        DropDownItem _selectedCountry;
        string _addressLine1;
        string _addressLine2;
        string _suburb;
        string _postcode;

        public IList<DropDownItem> Countries
        {
            // A new list is built from the Country enum on every read; nothing is cached between
            // reads.
            get { return EnumExtensions.ToDropDownItemListWithCodeAsId<Country>(Country.SouthAfrica); }
        }

        public DropDownItem SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                // SetProperty returns true only when the stored value really changed, so the
                // dependent notification fires just for real changes.
                if (SetProperty(ref _selectedCountry, value))
                    RaisePropertyChanged(() => IsSouthAfrica);
            }
        }

        public bool CountryIsRequired
        {
            get { return true; }
        }

        public bool IsSouthAfrica
        {
            // False when no country is selected, because the null-conditional yields null, which
            // never equals the code.
            get { return SelectedCountry?.Id == Country.SouthAfrica.GetCode(); }
        }

        public string AddressLine1
        {
            get { return _addressLine1; }
            set { SetProperty(ref _addressLine1, value); }
        }

        public bool AddressLine1IsRequired
        {
            get { return true; }
        }

        public string AddressLine2
        {
            get { return _addressLine2; }
            set { SetProperty(ref _addressLine2, value); }
        }

        public bool AddressLine2IsRequired
        {
            get { return false; }
        }

        public string Suburb
        {
            get { return _suburb; }
            set { SetProperty(ref _suburb, value); }
        }

        public bool SuburbIsRequired
        {
            get { return true; }
        }

        public string Postcode
        {
            get { return _postcode; }
            set { SetProperty(ref _postcode, value); }
        }

        public bool PostcodeIsRequired
        {
            get { return true; }
        }
    }
}
