using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Renroren.Enumerations;
using Renroren.Models;

namespace Renroren.Extensions
{
    /// <summary>
    /// Reads the <see cref="CodeAttribute"/> and <see cref="DescriptionAttribute"/> of enumeration values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The code of the value (its <see cref="CodeAttribute"/>), or its name when it has none.
        /// </summary>
        public static string GetCode(this Enum value)
        {
            return GetAttribute<CodeAttribute>(value)?.Code ?? value.ToString();
        }

        /// <summary>
        /// The text shown for the value (its <see cref="DescriptionAttribute"/>), or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return GetAttribute<DescriptionAttribute>(value)?.Description ?? value.ToString();
        }

        /// <summary>
        /// All values of <typeparamref name="T"/> as drop-down items (Id = code, Title = description),
        /// <paramref name="first"/> at the top and the others in alphabetical order.
        /// </summary>
        public static IList<DropDownItem> ToDropDownItemListWithCodeAsId<T>(T first) where T : struct, Enum
        {
            // The value first is filtered out before sorting, so it appears once, at the top,
            // whatever its title. Enum.GetValues lists an aliased value once per name, so such a
            // value yields one item per name.
            var items = Enum.GetValues(typeof(T))
                .Cast<T>()
                .Where(v => !v.Equals(first))
                .Select(ToDropDownItem)
                .OrderBy(i => i.Title, StringComparer.CurrentCulture)
                .ToList();

            items.Insert(0, ToDropDownItem(first));
            return items;
        }

        private static DropDownItem ToDropDownItem<T>(T value) where T : struct, Enum
        {
            return new DropDownItem { Id = value.GetCode(), Title = value.GetDescription() };
        }

        private static TAttribute GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            // The field is looked up by the value's name. An undefined number or combined flags
            // has no field of its own, so the result is null and the callers fall back to the
            // name.
            var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<TAttribute>();
        }
    }
}
