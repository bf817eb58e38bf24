// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatViewPresenter): the presenter of an
// AppCompat app. Activities and support fragments are shown as MvxAndroidViewPresenter shows them.
using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Platforms.Android.Presenters;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public class MvxAppCompatViewPresenter : MvxAndroidViewPresenter
    {
        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
            : base(androidViewAssemblies)
        {
        }
    }
}
