/*
 * Shows the virtual club card as a dialog-styled activity on a transparent background; it only
 * removes the title bar and inflates its layout.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Android.Locations;
using Android.Support.Design.Widget;
using Android.Support.Graphics.Drawable;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Renroren.Droid.Adapters;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using static Android.Support.Design.Widget.TabLayout;
using Android.Support.V4.View;
using MvvmCross.Binding.Extensions;

namespace Renroren.Droid.Views
{
	/// <summary>
	/// Unlike the other screens here, this one sets no portrait lock, so the card follows device
	/// orientation.
	/// </summary>
	[Activity(
		Theme = "@style/DialogTheme.Transparent",
		WindowSoftInputMode = SoftInput.StateAlwaysHidden,
		ResizeableActivity = true)]
	public class VirtualClubCardView : MvxActivity<VirtualClubCardViewModel>
	{
		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);

			// This must precede SetContentView, because Android refuses feature requests after
			// content is set.
			RequestWindowFeature(WindowFeatures.NoTitle);
			
            SetContentView(Resource.Layout.VirtualClubCardView);
		}
	}
}
