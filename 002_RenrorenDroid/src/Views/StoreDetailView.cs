/*
 * Android screen showing one store's details through StoreDetailViewModel. On creation it fills
 * the layout, sets a font from the app assets on the directions button, gives the offers list a
 * template selector, and makes a tap on the address open a map. A busy overlay is bound so it
 * shows whenever the view model reports IsBusy.
 */
using System;
using System.Globalization;
using Android.Support.V7.Widget;
using Android.OS;
using Android.App;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Adapters;
using Renroren.Droid.Controls;
using Renroren.Droid.Helpers;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Views;
using Uri = Android.Net.Uri;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;

namespace Renroren.Droid.Views
{
    [Activity(
	    Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
	    WindowSoftInputMode = SoftInput.StateAlwaysHidden,
        ResizeableActivity = true)]
    public class StoreDetailView : MvxActivity<StoreDetailViewModel>
    {
        // ReSharper disable once UnassignedField.Global
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A window feature has to be requested before content is set, so this call must stay
            // ahead of SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.StoreDetailView);

			// The font path must exist in the app's assets folder for the typeface to be created.
			Typeface robotoTypeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

			var directionsButton = FindViewById<Button>(Resource.Id.StoreDetailView_Directions);
			((TextView)directionsButton).SetTypeface(robotoTypeface, TypefaceStyle.Normal);

			MvxRecyclerView clubCardOffersRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.storeDetailsClubCardOffers_recyclerView);
            clubCardOffersRecyclerView.ItemTemplateSelector = new StoreDetailTemplateSelector();
            // Keeps the list from taking focus itself.
            clubCardOffersRecyclerView.Focusable = false;

			FindViewById<RenrorenUnderlinedTextView>(Resource.Id.storeDetailsView_address).Click += (sender, args) => DisplayMap();

			BindableHud = new BindableHud(this);
			var bindingSet = this.CreateBindingSet<StoreDetailView, StoreDetailViewModel>();

            // Apply makes the bindings live; until it runs the overlay does not follow IsBusy.
            bindingSet.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            bindingSet.Apply();
        }

        void DisplayMap()
        {
	        // The invariant culture keeps a dot as the decimal separator. The format keeps at
	        // least one and at most six decimals, so 51.5 gives "51.5" and 51.1234567 gives
	        // "51.123457".
	        var latitude = ViewModel.GeoPoint.Latitude.ToString("0.0#####", CultureInfo.InvariantCulture);
	        var longitude = ViewModel.GeoPoint.Longitude.ToString("0.0#####", CultureInfo.InvariantCulture);
            
			// The query value is the coordinates followed by an empty pair of parentheses. It is
			// percent-escaped so the comma and parentheses stay inside the one q parameter.
			var geo = $"{latitude},{longitude}()";
			var uri = $"geo:{latitude},{longitude}?q={System.Uri.EscapeDataString(geo)}";
	        var intent = new Intent(Intent.ActionView, Uri.Parse(uri));
	        StartActivity(intent);
        }
    }
}
