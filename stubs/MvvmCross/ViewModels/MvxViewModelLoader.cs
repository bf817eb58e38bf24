// Stand-in for MvvmCross (MvvmCross.ViewModels): builds a view model for a request: the instance of an
// MvxViewModelInstanceRequest as is, otherwise constructed through IoC (constructor injection) and taken through the
// MvvmCross 6 lifecycle: Start(), Prepare(), Prepare(parameter) (only when there is one), Initialize() (not awaited).
// The navigation service uses it; the Android part can use it for views created without a request.
using System;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);

        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            return Load(request, null);
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState)
        {
            return Load(request, viewModel => (viewModel as IMvxViewModel<TParameter>)?.Prepare(param));
        }

        private static IMvxViewModel Load(MvxViewModelRequest request, Action<IMvxViewModel> prepareParameter)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
            {
                return instanceRequest.ViewModelInstance;
            }
            var viewModel = Construct(request.ViewModelType);
            viewModel.Start();
            viewModel.Prepare();
            prepareParameter?.Invoke(viewModel);
            _ = viewModel.Initialize();
            return viewModel;
        }

        private static IMvxViewModel Construct(Type viewModelType)
        {
            if (!typeof(IMvxViewModel).IsAssignableFrom(viewModelType))
            {
                throw new ArgumentException($"{viewModelType?.FullName} is not a view model");
            }
            return (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
        }
    }
}
