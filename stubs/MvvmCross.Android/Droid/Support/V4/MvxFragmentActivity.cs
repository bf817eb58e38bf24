// Stand-in for MvvmCross (MvvmCross.Droid.Support.V4.MvxFragmentActivity): a FragmentActivity that shows a view
// model; same view model and binding handling as MvxActivity (see MvxAndroidViewHelper).
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Droid.Support.V4
{
    public abstract class MvxFragmentActivity : FragmentActivity, IMvxView, IMvxBindingContextOwner
    {
        private IMvxViewModel _viewModel;

        protected MvxFragmentActivity()
        {
            BindingContext = new MvxBindingContext();
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                if (BindingContext != null)
                {
                    BindingContext.DataContext = value;
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidViewHelper.OnActivityCreate(this, this);
            base.OnCreate(bundle);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MvxAndroidViewHelper.OnViewDestroy(this);
        }
    }

    public abstract class MvxFragmentActivity<TViewModel> : MvxFragmentActivity
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
