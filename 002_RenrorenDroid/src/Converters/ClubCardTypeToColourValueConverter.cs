/*
 * Binding converter that picks the card colour: GOLD gets one fixed RGB colour and every other
 * card type gets another.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Renroren.Enumerations;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class ClubCardTypeToColourValueConverter : MvxValueConverter<ClubCardType, Color>
    {
        protected override Color Convert(ClubCardType value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any type other than GOLD, including values added later, gets the RGB (0, 174, 239)
            // colour.
            if (value != ClubCardType.GOLD)
            {
                return new Color(0, 174, 239);
            }

            return new Color(219, 171, 89);
        }
    }
}
