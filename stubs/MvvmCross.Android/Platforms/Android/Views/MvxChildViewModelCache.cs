// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Views): keeps a view model instance while the activity that
// will show it is being started; the Intent carries only its key (an int extra), as Android intents cannot carry
// objects. The activity takes the instance out in OnCreate.
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxChildViewModelCache
    {
        int Cache(IMvxViewModel viewModel);

        bool Exists(int index);

        IMvxViewModel Get(int index);

        void Remove(int index);
    }

    public class MvxChildViewModelCache : IMvxChildViewModelCache
    {
        private readonly Dictionary<int, IMvxViewModel> _viewModels = new Dictionary<int, IMvxViewModel>();
        private int _next = 1;

        public int Cache(IMvxViewModel viewModel)
        {
            lock (_viewModels)
            {
                var index = _next++;
                _viewModels[index] = viewModel;
                return index;
            }
        }

        public bool Exists(int index)
        {
            lock (_viewModels)
            {
                return _viewModels.ContainsKey(index);
            }
        }

        public IMvxViewModel Get(int index)
        {
            lock (_viewModels)
            {
                return _viewModels.TryGetValue(index, out var viewModel) ? viewModel : null;
            }
        }

        public void Remove(int index)
        {
            lock (_viewModels)
            {
                _viewModels.Remove(index);
            }
        }
    }
}
