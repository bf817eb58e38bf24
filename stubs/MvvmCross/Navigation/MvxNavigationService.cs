// Stand-in for MvvmCross (MvvmCross.Navigation): navigation service. Navigate builds the view model through
// IMvxViewModelLoader (IoC constructor injection, then the MvvmCross 6 order Start, Prepare(), Prepare(param),
// Initialize) and hands an MvxViewModelInstanceRequest (PresentationValues = the bundle's data) to the
// IMvxViewDispatcher resolved from IoC (once found, kept: a view model of an app that has stopped does not reach the
// dispatcher of a later launch). Close sends an MvxClosePresentationHint through ChangePresentation, as MvvmCross
// does; the presenter turns it into Close(viewModel). Without a registered dispatcher it only raises the events and
// returns true. Nothing waits on another thread, so calls from thread-pool threads cannot deadlock.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    public class MvxNavigationService : IMvxNavigationService
    {
        public event EventHandler<NavigateEventArgs> AfterNavigate;

        public event EventHandler<NavigateEventArgs> AfterClose;

        public event EventHandler<ChangePresentationEventArgs> AfterChangePresentation;

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), presentationBundle, cancellationToken);

        public async Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelRequest(viewModelType, presentationBundle);
            var viewModel = Loader.LoadViewModel(request, null);
            return await Show(viewModel, presentationBundle).ConfigureAwait(false);
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null,
            CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), presentationBundle);
            var viewModel = Loader.LoadViewModel(request, param, null);
            return await Show(viewModel, presentationBundle).ConfigureAwait(false);
        }

        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var dispatcher = ViewDispatcher;
            var result = dispatcher == null
                || await dispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel)).ConfigureAwait(false);
            AfterClose?.Invoke(this, new NavigateEventArgs(viewModel));
            return result;
        }

        public async Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default)
        {
            var dispatcher = ViewDispatcher;
            var result = dispatcher == null || await dispatcher.ChangePresentation(hint).ConfigureAwait(false);
            AfterChangePresentation?.Invoke(this, new ChangePresentationEventArgs(hint, result));
            return result;
        }

        private async Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle)
        {
            var request = new MvxViewModelInstanceRequest(viewModel)
            {
                PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>()
            };
            var dispatcher = ViewDispatcher;
            var result = dispatcher == null || await dispatcher.ShowViewModel(request).ConfigureAwait(false);
            AfterNavigate?.Invoke(this, new NavigateEventArgs(viewModel));
            return result;
        }

        private static IMvxViewModelLoader Loader
            => Mvx.IoCProvider.TryResolve(out IMvxViewModelLoader loader) ? loader : new MvxViewModelLoader();

        private IMvxViewDispatcher _viewDispatcher;

        private IMvxViewDispatcher ViewDispatcher
            => _viewDispatcher ??= Mvx.IoCProvider.TryResolve(out IMvxViewDispatcher dispatcher) ? dispatcher : null;
    }
}
