/*
 * Defines the club card walkthrough page. It inflates its bound layout and records the id of that
 * layout's scroll view for its WalkthroughBaseFragment base.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.OS;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Renroren.Droid.Controls;
using Object = Java.Lang.Object;
using ObjectsCompat = Android.Support.V4.Util.ObjectsCompat;

using Android.Content;
using MvvmCross.ViewModels;
using Android.App;
using Android.Graphics;
using Plugin.CurrentActivity;
using Android.Support.V4.Widget;
using MvvmCross.Commands;

namespace Renroren.Droid.Views
{
	/// <summary>
	/// Register fixes the Java class name that Android uses when it recreates this fragment.
	/// </summary>
	[global::Android.Runtime.Register("renroren.droid.views.WalkthroughClubCardFragment")]
	public class WalkthroughClubCardFragment : WalkthroughBaseFragment<Renroren.ViewModels.WalkthroughClubCardViewModel>
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			var view = this.BindingInflate(Resource.Layout.fragment_walkthrough_cc, null);

			// Set right after inflating, because the id refers to the scroll view inside this
			// fragment's own layout.
			ScrollViewId = Resource.Id.scrollView;

			return view;
		}
	}
}
