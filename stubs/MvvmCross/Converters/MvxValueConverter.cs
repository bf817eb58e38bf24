// Stand-in for MvvmCross (MvvmCross.Converters): converter bases. The typed one checks the value's type and calls the
// protected typed Convert/ConvertBack; a value of another type (or null for a value type) gives UnsetValue.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => MvxBindingConstant.UnsetValue;

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => MvxBindingConstant.UnsetValue;
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => IsOfType<TFrom>(value) ? Convert((TFrom)value, targetType, parameter, culture) : MvxBindingConstant.UnsetValue;

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException($"{GetType().Name} does not convert");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => IsOfType<TTo>(value) ? ConvertBack((TTo)value, targetType, parameter, culture) : MvxBindingConstant.UnsetValue;

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException($"{GetType().Name} does not convert back");

        private static bool IsOfType<T>(object value) => value is T || (value == null && default(T) == null);
    }
}
