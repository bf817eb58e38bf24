/*
 * Start screen that shows one of two club card buttons depending on whether the user has a virtual
 * club card. For those users it also listens for device shakes, which run the virtual club card
 * command. The accelerometer listener is created once in OnCreate, registered in each OnResume and
 * unregistered in each OnPause, so shakes are only detected while the screen is in the foreground.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using Android.Hardware;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Renroren.Droid.Helpers;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [MvxActivityPresentation]
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/NoAnimationTheme",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartView : MvxAppCompatActivity<StartViewModel>
    {
        private SensorManager _sensorManager;
        private Sensor _sensor;
        private ShakeDetector _shakeDetector;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.StartPageView);
            SetFont();

			// The sensor objects are only created when HasVirtualClubCard is true at creation
			// time. Otherwise _sensorManager stays null and the resume and pause steps skip
			// listener registration.
			if (ViewModel.HasVirtualClubCard)
			{
				_sensorManager = (SensorManager)GetSystemService(Context.SensorService);
				_sensor = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
				_shakeDetector = new ShakeDetector();
				_shakeDetector.Shaken += (sender, shakeCount) => {
					ViewModel.VirtualClubCardCommand.Execute();
				};
			}
		}

		/// <summary>
		/// Back opens the device home screen in a new task instead of finishing this activity, so
		/// the start screen stays in place underneath.
		/// </summary>
		public override void OnBackPressed()
        {
            var i = new Intent(Intent.ActionMain);
            i.AddCategory(Intent.CategoryHome);
            i.SetFlags(ActivityFlags.NewTask);
            StartActivity(i);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Button _yourClubCardButton = FindViewById<Button>(Resource.Id.yourClubcardsButton);
            Button _virtualCardButton = FindViewById<Button>(Resource.Id.virtualCardButton);

			// Re-evaluated on every resume. Gone removes the hidden button from the layout
			// entirely, so only one button ever takes space.
			if (this.ViewModel.HasVirtualClubCard) {
				_yourClubCardButton.Visibility = ViewStates.Gone;
				_virtualCardButton.Visibility = ViewStates.Visible;

			} else
			{
				_virtualCardButton.Visibility = ViewStates.Gone;
				_yourClubCardButton.Visibility = ViewStates.Visible;
			}

			// The shake listener is registered with UI-rate sensor delivery each time the screen
			// comes to the foreground.
			if (_sensorManager != null)
			{
				_sensorManager.RegisterListener(_shakeDetector, _sensor, SensorDelay.Ui);
			}
		}

		protected override void OnPause()
		{
			base.OnPause();

			if (_sensorManager != null)
			{
				// Paired with the registration in OnResume, so the accelerometer is not listened
				// to while the screen is in the background.
				_sensorManager.UnregisterListener(_shakeDetector);
			}
		}


		/// <summary>
		/// Applies the bundled font from assets to the in-store button, the club cards button and
		/// the version text. The virtual card button keeps its layout font.
		/// </summary>
		private void SetFont()
        {
            var typeFace = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            ((TextView)FindViewById<Button>(Resource.Id.ClubcardInstoreButton)).SetTypeface(typeFace, TypefaceStyle.Normal);
            ((TextView)FindViewById<Button>(Resource.Id.yourClubcardsButton)).SetTypeface(typeFace, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.appVersionTextView).SetTypeface(typeFace, TypefaceStyle.Normal);
        }
        
    }
}
