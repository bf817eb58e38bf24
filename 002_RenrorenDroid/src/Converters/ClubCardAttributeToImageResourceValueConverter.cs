/*
 * Binding converter that maps a club card attribute to a fixed integer id for binding.
 */
using System;
using System.Globalization;
using Renroren.Enumerations;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class ClubCardAttributeToImageResourceValueConverter : MvxValueConverter<ClubCardAttribute, int>
    {
        protected override int Convert(ClubCardAttribute value, Type targetType, object parameter, CultureInfo culture)
        {
            // EQUITY, BONUS and SINGLE_USE_VOUCHER each have their own value; every other
            // attribute falls back to one shared default.
            switch (value)
            {
                case ClubCardAttribute.EQUITY:
                    return 2131492873;
                case ClubCardAttribute.BONUS:
                    return 2131493043;
                case ClubCardAttribute.SINGLE_USE_VOUCHER:
                    return 2131492880;
                default:
                    return 2131034324;

            }
        }
    }
}
