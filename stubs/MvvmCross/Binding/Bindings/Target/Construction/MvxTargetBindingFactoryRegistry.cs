// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target.Construction): target binding lookup, in this order:
// a custom factory registered for the name on the target's class or its nearest base class (then its interfaces);
// a public property of that name (MvxPropertyInfoTargetBinding); an event of that name bound to an ICommand
// (MvxEventHandlerEventInfoTargetBinding). A later registration for the same type and name replaces the earlier one.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), Func<object, IMvxTargetBinding>> _custom =
            new Dictionary<(Type, string), Func<object, IMvxTargetBinding>>();

        public void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
        {
            lock (_custom)
            {
                _custom[(typeof(TView), customName)] = target => creator((TView)target);
            }
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null || string.IsNullOrEmpty(targetName))
            {
                return false;
            }
            var targetType = target.GetType();
            var creator = FindCustom(targetType, targetName);
            if (creator != null)
            {
                binding = creator(target);
                return binding != null;
            }
            var property = MvxPropertyLookup.Find(targetType, targetName);
            if (property != null && property.CanWrite && property.SetMethod.IsPublic)
            {
                binding = new MvxPropertyInfoTargetBinding(target, property);
                return true;
            }
            var eventInfo = targetType.GetEvent(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo != null && MvxEventHandlerEventInfoTargetBinding.IsEventHandlerLike(eventInfo))
            {
                binding = new MvxEventHandlerEventInfoTargetBinding(target, eventInfo);
                return true;
            }
            return false;
        }

        private Func<object, IMvxTargetBinding> FindCustom(Type targetType, string name)
        {
            lock (_custom)
            {
                for (var type = targetType; type != null; type = type.BaseType)
                {
                    if (_custom.TryGetValue((type, name), out var creator))
                    {
                        return creator;
                    }
                }
                foreach (var interfaceType in targetType.GetInterfaces())
                {
                    if (_custom.TryGetValue((interfaceType, name), out var creator))
                    {
                        return creator;
                    }
                }
            }
            return null;
        }
    }
}
