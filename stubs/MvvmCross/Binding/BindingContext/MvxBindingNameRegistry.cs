// Stand-in for MvvmCross (MvvmCross.Binding.BindingContext): default target property per view type, used by
// set.Bind(view).To(...) without For(...). The Android part fills it (e.g. TextView -> "Text") via
// MvxSetup.FillBindingNames. Lookup walks base classes, then interfaces.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingNameLookup
    {
        string DefaultFor(Type type);
    }

    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameLookup, IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> _names = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type type, string name)
        {
            lock (_names)
            {
                _names[type] = name;
            }
        }

        public string DefaultFor(Type type)
        {
            lock (_names)
            {
                for (var current = type; current != null; current = current.BaseType)
                {
                    if (_names.TryGetValue(current, out var name))
                    {
                        return name;
                    }
                }
                foreach (var interfaceType in type.GetInterfaces())
                {
                    if (_names.TryGetValue(interfaceType, out var name))
                    {
                        return name;
                    }
                }
            }
            return null;
        }
    }
}
