// Stand-in for MvvmCross (the activity/fragment adapters of MvvmCross.Platforms.Android.Views): the view model and
// binding plumbing every Mvx activity and fragment delegates to, one helper per view. It keeps the view's binding
// context and view model (BindingContext.DataContext follows ViewModel). When an activity is created it runs the
// setup if needed, then takes its view model from the request that started it (the IMvxChildViewModelCache key in
// the Intent, put there by the presenter) or, when it was started without one, loads one through IMvxViewModelLoader
// (IoC construction + lifecycle) by its view model type (generic argument, or by name for non-generic views); a
// fragment created without a view model loads one the same way. When the view goes, its bindings are cleared.
using System;
using Android.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;
using Fragment = Android.Support.V4.App.Fragment;

namespace MvvmCross.Platforms.Android.Views
{
    internal sealed class MvxAndroidViewHelper
    {
        public const string ViewModelKeyExtra = "MvxChildViewModelKey";

        private IMvxViewModel _viewModel;

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                if (BindingContext != null)
                {
                    BindingContext.DataContext = value;
                }
            }
        }

        public void OnActivityCreate(Activity activity)
        {
            MvxAndroidSetupSingleton.EnsureInitialized();
            if (ViewModel != null)
            {
                return;
            }
            var key = activity.Intent?.GetIntExtra(ViewModelKeyExtra, 0) ?? 0;
            if (key != 0 && Mvx.IoCProvider.TryResolve(out IMvxChildViewModelCache cache) && cache.Exists(key))
            {
                ViewModel = cache.Get(key);
                cache.Remove(key);
                return;
            }
            ViewModel = LoadViewModel(activity.GetType());
        }

        public void OnFragmentCreate(Fragment fragment)
        {
            if (ViewModel == null)
            {
                ViewModel = LoadViewModel(fragment.GetType());
            }
        }

        public void OnViewDestroy()
        {
            BindingContext?.ClearAllBindings();
        }

        // A view model for a view shown without one; null when the view has no view model type.
        public static IMvxViewModel LoadViewModel(Type viewType)
        {
            var viewModelType = MvxAndroidViewsContainer.GetViewModelType(viewType);
            if (viewModelType == null)
            {
                return null;
            }
            return LoadViewModel(new MvxViewModelRequest(viewModelType));
        }

        public static IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var provider = Mvx.IoCProvider ?? throw new MvxException("MvvmCross is not initialized: no IoC provider");
            var loader = provider.TryResolve(out IMvxViewModelLoader registered) ? registered : new MvxViewModelLoader();
            // Saved state is always null here; MvvmCross reads it from the view's Bundle, so
            // nothing is restored when a view is recreated.
            return loader.LoadViewModel(request, null);
        }
    }
}
