// Stand-in for MvvmCross (MvvmCross.Binding.BindingContext): a view's bindings and their data context (the view
// model). Setting DataContext re-applies every registered binding to the new value.
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// Unlike MvvmCross, this interface has no DataContextChanged event and no DelayBind.
    /// </summary>
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }

        void RegisterBinding(object target, IMvxUpdateableBinding binding);

        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }
}
