// Stand-in for MvvmCross (the activity/fragment adapters of MvvmCross.Platforms.Android.Views): what every Mvx
// activity and fragment does when it is created: run the setup if needed, then take its view model from the
// request that started it (the IMvxChildViewModelCache key in the Intent, put there by the presenter) or, when it
// was started without one, load one through IMvxViewModelLoader (IoC construction + lifecycle) by its view model
// type (generic argument, or by name for non-generic views).
using System;
using Android.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    internal static class MvxAndroidViewHelper
    {
        public const string ViewModelKeyExtra = "MvxChildViewModelKey";

        public static void OnActivityCreate(Activity activity, IMvxView view)
        {
            MvxAndroidSetupSingleton.EnsureInitialized();
            if (view.ViewModel != null)
            {
                return;
            }
            var key = activity.Intent?.GetIntExtra(ViewModelKeyExtra, 0) ?? 0;
            if (key != 0 && Mvx.IoCProvider.TryResolve(out IMvxChildViewModelCache cache) && cache.Exists(key))
            {
                view.ViewModel = cache.Get(key);
                cache.Remove(key);
                return;
            }
            view.ViewModel = LoadViewModel(activity.GetType());
        }

        // A view model for a view shown without one; null when the view has no view model type (e.g. the splash).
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
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
            {
                return instanceRequest.ViewModelInstance;
            }
            var provider = Mvx.IoCProvider ?? throw new MvxException("MvvmCross is not initialized: no IoC provider");
            var loader = provider.TryResolve(out IMvxViewModelLoader registered) ? registered : new MvxViewModelLoader();
            return loader.LoadViewModel(request, null);
        }

        public static void OnViewDestroy(IMvxBindingContextOwner owner)
        {
            owner.BindingContext?.ClearAllBindings();
        }
    }
}
