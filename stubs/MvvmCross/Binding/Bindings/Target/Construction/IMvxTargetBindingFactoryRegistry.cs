// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target.Construction): creates the target side of a binding by
// name; the registry also takes custom bindings (Setup.FillTargetFactories registers them).
using System;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactory
    {
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class;
    }
}
