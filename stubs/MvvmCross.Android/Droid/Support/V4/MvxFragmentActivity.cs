// Stand-in for MvvmCross (MvvmCross.Droid.Support.V4.MvxFragmentActivity): a FragmentActivity that shows a view
// model; same view model and binding handling as MvxActivity (see MvxAndroidViewHelper).
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Droid.Support.V4
{
    public abstract class MvxFragmentActivity : FragmentActivity, IMvxView, IMvxBindingContextOwner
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

        protected override void OnCreate(Bundle bundle)
        {
            _helper.OnActivityCreate(this);
            base.OnCreate(bundle);
        }

        // As MvvmCross's: the layout is inflated with its MvxBind bindings made in this activity's binding context.
        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _helper.OnViewDestroy();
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
