// Stand-in for MvvmCross (MvvmCross.Binding.BindingContext): keeps a view's bindings. RegisterBinding gives the binding
// the current data context at once; DataContext = x hands x to every binding; ClearAllBindings disposes them.
using System.Collections.Generic;
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<IMvxUpdateableBinding> _bindings = new List<IMvxUpdateableBinding>();
        private object _dataContext;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in Snapshot())
                {
                    binding.DataContext = value;
                }
            }
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            lock (_bindings)
            {
                _bindings.Add(binding);
            }
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            foreach (var binding in Snapshot())
            {
                binding.Dispose();
            }
            lock (_bindings)
            {
                _bindings.Clear();
            }
        }

        private IMvxUpdateableBinding[] Snapshot()
        {
            lock (_bindings)
            {
                return _bindings.ToArray();
            }
        }
    }
}
