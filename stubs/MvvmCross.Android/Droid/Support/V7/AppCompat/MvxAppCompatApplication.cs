// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatApplication): the Application base of
// an AppCompat app; registers TSetup on construction (see MvxAndroidApplication).
using System;
using Android.Runtime;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public abstract class MvxAppCompatApplication<TMvxAndroidSetup, TApplication> : MvxAndroidApplication<TMvxAndroidSetup, TApplication>
        where TMvxAndroidSetup : MvxAppCompatSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAppCompatApplication()
        {
        }

        protected MvxAppCompatApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
