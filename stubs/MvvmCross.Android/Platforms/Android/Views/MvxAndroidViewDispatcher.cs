// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Views.MvxAndroidViewDispatcher): the navigation service's
// way to the presenter. Main-thread actions run inline (base class); ShowViewModel and ChangePresentation call the
// presenter directly so that its exceptions (e.g. no view for a view model) reach the caller.
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    public class MvxAndroidViewDispatcher : MvxMainThreadDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxViewPresenter _presenter;

        public MvxAndroidViewDispatcher(IMvxViewPresenter presenter)
        {
            _presenter = presenter;
        }

        public Task<bool> ShowViewModel(MvxViewModelRequest request) => _presenter.Show(request);

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => _presenter.ChangePresentation(hint);
    }
}
