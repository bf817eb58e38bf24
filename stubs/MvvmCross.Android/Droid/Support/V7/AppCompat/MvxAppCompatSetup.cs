// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatSetup): the Android setup of an
// AppCompat app; its presenter is an MvxAppCompatViewPresenter. Everything else as MvxAndroidSetup.
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public abstract class MvxAppCompatSetup<TApplication> : MvxAndroidSetup<TApplication>
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxViewPresenter CreateViewPresenter() => new MvxAppCompatViewPresenter(AndroidViewAssemblies);
    }
}
