/*
 * Declares the all-results store fragment. It adds nothing of its own, and the base fragment for
 * StoreResultsAllViewModel supplies all of its behaviour.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels;
using Java.Lang;
using Xamarin.Android.Net;

namespace Renroren.Droid.Views
{
    [Android.Runtime.Register("renroren.droid.views.StoreResultsAllFragment")]
    public class StoreResultsAllFragment : StoreResultsBaseFragment<StoreResultsAllViewModel>
    {
    }
}
