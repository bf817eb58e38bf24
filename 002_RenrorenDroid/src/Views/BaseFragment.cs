/*
 * Abstract fragment bases: each keeps its instance when the host activity is recreated, and the
 * generic one returns ViewModel cast to TViewModel.
 */
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V4;
using Renroren.Droid.Controls;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Renroren.Droid.Views
{
    public abstract class BaseFragment : MvxFragment
    {
        protected BaseFragment()
        {
            // Set in the constructor so the fragment object, and the fields it holds, survive
            // activity recreation such as a rotation.
            RetainInstance = true;
        }

        protected BindableHud BindableHud { get; set; }
    }

    public abstract class BaseFragment<TViewModel> : BaseFragment where TViewModel : class, MvvmCross.ViewModels.IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
