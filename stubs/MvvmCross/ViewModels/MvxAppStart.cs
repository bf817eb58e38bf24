// Stand-in for MvvmCross (MvvmCross.ViewModels): starts the app once by navigating to the first view model.
// StartAsync runs only the first time (IsStarted is then true).
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxAppStart
    {
        bool IsStarted { get; }

        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        private int _startHasCommenced;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        public virtual bool IsStarted => _startHasCommenced != 0;

        /// <summary>
        /// MvvmCross first awaits the application's startup step (Application.Startup) before
        /// navigating; this stub never calls Application and goes straight to
        /// NavigateToFirstViewModel.
        /// </summary>
        public virtual async Task StartAsync(object hint = null)
        {
            if (Interlocked.CompareExchange(ref _startHasCommenced, 1, 0) == 1)
            {
                return;
            }
            var navigation = NavigateToFirstViewModel(hint);
            if (navigation != null)
            {
                await navigation.ConfigureAwait(false);
            }
        }

        protected virtual Task NavigateToFirstViewModel(object hint = null) => Task.CompletedTask;
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object hint = null) => NavigationService.Navigate<TViewModel>();
    }
}
