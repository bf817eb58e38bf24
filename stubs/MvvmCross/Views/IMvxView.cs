// Stand-in for MvvmCross (MvvmCross.Views): a view that shows a view model (activities and fragments in the Android part).
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; set; }
    }
}
