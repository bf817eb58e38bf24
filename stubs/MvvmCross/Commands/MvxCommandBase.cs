// Stand-in for MvvmCross (MvvmCross.Commands): CanExecuteChanged plumbing shared by the commands, and the conversion
// of an ICommand parameter to T (null -> default, convertible values converted).
using System;
using System.Globalization;

namespace MvvmCross.Commands
{
    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected static T ToParameter<T>(object parameter)
        {
            if (parameter is T typed)
            {
                return typed;
            }
            if (parameter == null)
            {
                return default;
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)(parameter is string text ? Enum.Parse(target, text) : Enum.ToObject(target, parameter));
            }
            return (T)Convert.ChangeType(parameter, target, CultureInfo.InvariantCulture);
        }
    }
}
