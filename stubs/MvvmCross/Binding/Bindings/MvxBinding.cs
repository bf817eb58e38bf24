// Stand-in for MvvmCross (MvvmCross.Binding.Bindings): binding interfaces and the disposable base of all bindings.
using System;

namespace MvvmCross.Binding.Bindings
{
    public interface IMvxBinding : IDisposable
    {
    }

    // A binding that follows a data context (the view model); the binding context sets it.
    public interface IMvxUpdateableBinding : IMvxBinding
    {
        object DataContext { get; set; }
    }

    public abstract class MvxBinding : IMvxBinding
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
