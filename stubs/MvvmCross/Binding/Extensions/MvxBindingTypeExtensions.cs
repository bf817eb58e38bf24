// Stand-in for MvvmCross (MvvmCross.Binding.Extensions): value coercion used when a binding sets a property:
// null -> default for value types, to string, to bool (null/false/0/"" are false), enums, IConvertible.
using System;
using System.Globalization;

namespace MvvmCross.Binding.Extensions
{
    public static class MvxBindingTypeExtensions
    {
        public static object MakeSafeValue(this Type propertyType, object value)
        {
            if (propertyType == null || propertyType == typeof(object))
            {
                return value;
            }
            if (value == null)
            {
                return propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null
                    ? Activator.CreateInstance(propertyType)
                    : null;
            }
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            if (type == typeof(bool))
            {
                return value.ConvertToBoolean();
            }
            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                // This stub converts with the invariant culture and lets a failed conversion
                // throw, such as "abc" to int; MvvmCross converts with the current UI culture and
                // returns the value unchanged when conversion fails.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return value;
        }

        public static bool ConvertToBoolean(this object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool flag:
                    return flag;
                case string text:
                    return !string.IsNullOrEmpty(text) && !string.Equals(text, "false", StringComparison.OrdinalIgnoreCase);
                case IConvertible convertible when value.GetType().IsPrimitive || value is decimal:
                    return convertible.ToDouble(CultureInfo.InvariantCulture) != 0;
                default:
                    return true;
            }
        }
    }
}
