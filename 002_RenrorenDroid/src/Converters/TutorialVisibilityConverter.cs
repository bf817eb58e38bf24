/*
 * Binding converter that maps a flag to visibility, using Invisible rather than Gone so a hidden
 * view keeps its layout space.
 */
namespace Renroren.Droid.Converters
{
    using System;
    using System.Globalization;
    using Android.Views;
    using MvvmCross.Converters;

    public class TutorialVisibilityConverter : MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // Invisible hides the view but still reserves its size in the layout, unlike Gone.
            if (value == false)
            {
                return ViewStates.Invisible;
            }

            return ViewStates.Visible;
        }
    }
}
