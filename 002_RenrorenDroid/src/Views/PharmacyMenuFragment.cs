/*
 * Shows the pharmacy menu inside the main navigation activity. A busy overlay is bound to the view
 * model, and three buttons run the Shop, Help and clinic booking commands.
 */
using Android.Runtime;
using Android.Views;
using Android.OS;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Android.Graphics;
using Android.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Content;
using Renroren.Droid.Controls;

namespace Renroren.Droid.Views
{
	[MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(Renroren.ViewModels.GlobalNavigationViewModel), 
        Resource.Id.content_frame, 
        ActivityHostViewModelType = typeof(Renroren.ViewModels.GlobalNavigationViewModel), 
        FragmentContentId = Resource.Id.content_frame, 
        PopBackStack = MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Is)]
	[global::Android.Runtime.Register ("renroren.droid.views.PharmacyMenuFragment")]
	public class PharmacyMenuFragment : BaseFragment<Renroren.ViewModels.PharmacyMenuViewModel>
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// Inflated through the binding inflater with no parent, so bindings declared in the
			// layout attach to this fragment's view model.
			View view = this.BindingInflate(Resource.Layout.fragment_pharmacy_menu, null);

			// ActionBar top title
			var headerView = Activity.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.maincontent_header);
			// Looked up on the activity because the header is outside this fragment's layout, then
			// forced visible.
			headerView.Visibility = ViewStates.Visible;

			// The overlay shows while IsBusy is true and displays BusyMessage. Neither binding
			// takes effect until Apply runs.
			BindableHud = new BindableHud(Activity);
			var bindingSet = this.CreateBindingSet<PharmacyMenuFragment, Renroren.ViewModels.PharmacyMenuViewModel>();
			bindingSet.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
			bindingSet.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
			bindingSet.Apply();

			// FIND CLINIC
			var findAclinicButton = view.FindViewById<Button>(Resource.Id.btnFindAClinic);

			//HELP
			var helpButton = view.FindViewById<Button>(Resource.Id.btnHelp);

			var btnShop = view.FindViewById<Button>(Resource.Id.btnShop);

			btnShop.Click += delegate
			{
				ViewModel.ShopCommand.Execute();
			};

			helpButton.Click += delegate
			{
				ViewModel.HelpCommand.Execute();
			};

			// The Find a clinic button leads to clinic booking through the view model.
			findAclinicButton.Click += delegate
			{
				ViewModel.ClinicBookingCommand.Execute();
			};
			return view;
		}
	}
}
