/*
 * Binding converter that maps a card type and a binding parameter to a fixed integer id chosen by
 * a combined text key.
 */
using System;
using System.Globalization;
using Renroren.Enumerations;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class ClubCardTypeToImageResourceValueConverter : MvxValueConverter<ClubCardType, int>
    {
        protected override int Convert(ClubCardType value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key is the enum name, a hyphen and the parameter, lowercased; for example GOLD
            // with "Thumbnail" gives "gold-thumbnail". A null or unknown parameter gives a key
            // such as "gold-" that falls to the default.
            switch ($"{value}-{(string)parameter}".ToLowerInvariant())
            {
                case "gold-background":
                    return 2131492900;
                case "gold-thumbnail":
                    return 2131492909;
                case "gold-small":
                    return 2131492904;
                case "staff-background":
                    return 2131492901;
                case "staff-thumbnail":
                    return 2131492910;
                case "staff-small":
                    return 2131492907;
                case "blue-background":
                    return 2131492899;
                case "blue-thumbnail":
                    return 2131492908;
                case "blue-small":
                    return 2131492902;
                // Any combination without its own case shares this fallback value.
                default:
                    return 2131034324;
            }
        }
    }
}
