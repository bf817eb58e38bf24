/*
 * Shows the More menu inside the main navigation activity. It inflates a bound layout, makes the
 * activity's shared header visible and passes the installed app's version name to the view model.
 * The Help and Competitions buttons are routed to view model commands.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.OS;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Android.Graphics;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

namespace Renroren.Droid.Views
{
	/// <summary>
	/// Presented in the content_frame of the activity that hosts GlobalNavigationViewModel, with
	/// back-stack popping enabled.
	/// </summary>
	[MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(Renroren.ViewModels.GlobalNavigationViewModel), 
        Resource.Id.content_frame, 
        ActivityHostViewModelType = typeof(Renroren.ViewModels.GlobalNavigationViewModel), 
        FragmentContentId = Resource.Id.content_frame, 
        PopBackStack = MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Is)]
	[global::Android.Runtime.Register("renroren.droid.views.MoreMenuFragment")]
	public class MoreMenuFragment : BaseFragment<Renroren.ViewModels.MoreMenuViewModel>
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			View view = this.BindingInflate(Resource.Layout.fragment_more_menu, null);

			// Headder View
			var headerView = Activity.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.maincontent_header);
			// The header belongs to the activity, not to this fragment's view, so it is looked up
			// on Activity and forced visible each time this view is created.
			headerView.Visibility = ViewStates.Visible;

			// VersionName comes from the installed package's manifest; flag 0 asks for no extra
			// package data.
			ViewModel.Version = global::Android.App.Application.Context.PackageManager.
								GetPackageInfo(global::Android.App.Application.Context.PackageName, 0).VersionName;

			//Help
			var buttonHelp = view.FindViewById<Button>(Resource.Id.btnHelp);

			//APP/COMPETITIONS
			var buttonCompetition = view.FindViewById<Button>(Resource.Id.btnCompetitions);

			// Handlers attach to buttons of the freshly inflated view, so recreating the view does
			// not stack duplicate handlers on the same buttons.
			buttonHelp.Click += delegate
			{
				ViewModel.HelpCommand.Execute();
			};

			buttonCompetition.Click += delegate
			{
				ViewModel.LinkToCompetitionCommand.Execute();
			};

			return view;
		}
	}
}
