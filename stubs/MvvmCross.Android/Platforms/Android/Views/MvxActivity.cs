// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Views.MvxActivity): an activity that shows a view model.
// OnCreate (before the derived class's code runs) makes sure the setup ran and sets ViewModel (see
// MvxAndroidViewHelper); BindingContext.DataContext follows ViewModel; bindings are cleared in OnDestroy.
// The non-generic ViewModel is settable so project bases can hide it with `new TViewModel ViewModel`.
using Android.App;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxActivity : Activity, IMvxView, IMvxBindingContextOwner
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

    public abstract class MvxActivity<TViewModel> : MvxActivity
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
