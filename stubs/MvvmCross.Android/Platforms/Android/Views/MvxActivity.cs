// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Views.MvxActivity): an activity that shows a view model.
// OnCreate (before the derived class's code runs) makes sure the setup ran and sets ViewModel (see
// MvxAndroidViewHelper); BindingContext.DataContext follows ViewModel; bindings are cleared in OnDestroy.
// The non-generic ViewModel is settable so project bases can hide it with `new TViewModel ViewModel`.
using Android.App;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxActivity : Activity, IMvxView, IMvxBindingContextOwner
    {
        private IMvxViewModel _viewModel;

        protected MvxActivity()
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
