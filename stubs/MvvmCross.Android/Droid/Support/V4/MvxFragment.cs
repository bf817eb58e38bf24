// Stand-in for MvvmCross (MvvmCross.Droid.Support.V4.MvxFragment): a support fragment that shows a view model.
// The presenter (or the app's pager adapter) sets ViewModel before the fragment is added; one created without
// a view model loads it through IoC in OnCreate. BindingContext.DataContext follows ViewModel; bindings are cleared
// in OnDestroyView (the view's widgets go away; OnCreateView binds again).
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Droid.Support.V4
{
    public abstract class MvxFragment : Fragment, IMvxView, IMvxBindingContextOwner
    {
        private readonly MvxAndroidViewHelper _helper = new MvxAndroidViewHelper();

        public IMvxBindingContext BindingContext
        {
            get => _helper.BindingContext;
            set => _helper.BindingContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => _helper.ViewModel;
            set => _helper.ViewModel = value;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _helper.OnFragmentCreate(this);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _helper.OnViewDestroy();
        }
    }

    public abstract class MvxFragment<TViewModel> : MvxFragment
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
