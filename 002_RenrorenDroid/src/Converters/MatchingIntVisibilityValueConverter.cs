/*
 * Binding converter that shows a view only when the bound integer equals the integer given as
 * parameter.
 */
using System;
using System.Globalization;
using Android.Views;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class MatchingIntVisibilityValueConverter : MvxValueConverter<int, ViewStates>
    {
        protected override ViewStates Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string parameter such as "2" is parsed, and a null parameter converts to 0, so
            // value 0 then shows the view.
            int p = System.Convert.ToInt32(parameter);
            return value != p ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
