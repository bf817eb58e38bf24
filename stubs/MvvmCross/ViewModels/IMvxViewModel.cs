// Stand-in for MvvmCross (MvvmCross.ViewModels): view model lifecycle run by the navigation service / loader.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void Start();

        void Prepare();

        Task Initialize();
    }

    // Contravariant so Navigate<HomeViewModel, string> reaches a view model that takes object.
    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }
}
