// Stand-in helper (MvvmCross binding): finds a public instance property by name, most derived first, so that
// properties re-declared with `new` (e.g. ViewModel) do not make the lookup ambiguous.
using System;
using System.Reflection;

namespace MvvmCross.Binding.Bindings
{
    internal static class MvxPropertyLookup
    {
        public static PropertyInfo Find(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            if (type.IsInterface)
            {
                foreach (var inherited in type.GetInterfaces())
                {
                    var property = inherited.GetProperty(name);
                    if (property != null)
                    {
                        return property;
                    }
                }
            }
            return null;
        }
    }
}
