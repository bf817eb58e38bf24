// Stand-in for MvvmCross (MvvmCross.Navigation): navigation API as the project calls it (all Task<bool>), plus the
// After* events for observers (tests).
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Only the After* events are declared here; the MvvmCross navigation service also has Before*
    /// events (BeforeNavigate, BeforeClose, BeforeChangePresentation).
    /// </summary>
    public interface IMvxNavigationService
    {
        event EventHandler<NavigateEventArgs> AfterNavigate;

        event EventHandler<NavigateEventArgs> AfterClose;

        event EventHandler<ChangePresentationEventArgs> AfterChangePresentation;

        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null,
            CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);

        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default);
    }
}
