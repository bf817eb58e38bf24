// Stand-in for MvvmCross (MvvmCross.Converters): value converters by name, as layouts name them in MvxBind
// ("Converter=InMemoryImage"). The setup fills it from its value converter assemblies: each public concrete
// IMvxValueConverter with a parameterless constructor, under its class name less "ValueConverter" or "Converter".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string converterName);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterLookup
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public IMvxValueConverter Find(string converterName)
        {
            lock (_converters)
            {
                return converterName != null && _converters.TryGetValue(converterName, out var converter) ? converter : null;
            }
        }

        public void Fill(IEnumerable<Assembly> assemblies)
        {
            var types = assemblies.SelectMany(assembly => assembly.GetExportedTypes())
                .Where(type => typeof(IMvxValueConverter).IsAssignableFrom(type) && !type.IsAbstract && !type.IsGenericTypeDefinition
                    && type.GetConstructor(Type.EmptyTypes) != null);
            lock (_converters)
            {
                foreach (var type in types)
                {
                    _converters[NameOf(type)] = (IMvxValueConverter)Activator.CreateInstance(type);
                }
            }
        }

        private static string NameOf(Type type)
        {
            foreach (var suffix in new[] { "ValueConverter", "Converter" })
            {
                if (type.Name.EndsWith(suffix, StringComparison.Ordinal) && type.Name.Length > suffix.Length)
                {
                    return type.Name.Substring(0, type.Name.Length - suffix.Length);
                }
            }
            return type.Name;
        }
    }
}
