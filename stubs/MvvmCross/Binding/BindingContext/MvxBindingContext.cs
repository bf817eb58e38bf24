// Stand-in for MvvmCross (MvvmCross.Binding.BindingContext): keeps a view's bindings. RegisterBinding gives the binding
// the current data context at once; DataContext = x hands x to every binding; ClearAllBindings disposes them.
using System;
using System.Collections.Generic;
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<KeyValuePair<object, IMvxUpdateableBinding>> _bindings =
            new List<KeyValuePair<object, IMvxUpdateableBinding>>();
        private object _dataContext;

        public MvxBindingContext()
        {
        }

        public MvxBindingContext(object dataContext)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in Snapshot())
                {
                    binding.Value.DataContext = value;
                }
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            lock (_bindings)
            {
                _bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));
            }
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            foreach (var binding in Snapshot())
            {
                binding.Value.Dispose();
            }
            lock (_bindings)
            {
                _bindings.Clear();
            }
        }

        private KeyValuePair<object, IMvxUpdateableBinding>[] Snapshot()
        {
            lock (_bindings)
            {
                return _bindings.ToArray();
            }
        }
    }
}
