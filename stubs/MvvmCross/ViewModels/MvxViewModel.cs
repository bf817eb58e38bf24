// Stand-in for MvvmCross (MvvmCross.ViewModels): view model base. Lifecycle order (run by MvxViewModelLoader):
// Start, Prepare(), Prepare(parameter), Initialize. InvokeOnMainThread (from MvxNotifyPropertyChanged) runs through
// the main-thread dispatcher (at once on the UI thread, posted to it from another thread on Android), or inline when
// there is none.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        protected MvxViewModel()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize() => Task.CompletedTask;
    }
}
