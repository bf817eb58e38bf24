// Stand-in for MvvmCross (MvvmCross.Presenters.Hints): the hint the navigation service sends to close a view model.
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Hints
{
    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }
}
