// Stand-in for MvvmCross (MvvmCross.Views): the navigation service's way to the views. The Android part registers
// one in IoC that hands requests and hints on to its presenter.
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);

        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}
