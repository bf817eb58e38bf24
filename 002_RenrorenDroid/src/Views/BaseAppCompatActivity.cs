/*
 * Provides two abstract activity bases with the same behaviour: one built on the AppCompat
 * activity and one on the plain activity. Each exposes a typed ViewModel, creates a BindableHud in
 * its constructor and supports shaking the device to show the club card. OnCreate prepares an
 * accelerometer listener only when the view model has a club card or is the home view model.
 * OnResume registers that listener and OnPause removes it, so a shake can run ShowClubCardCommand
 * only while the activity is in the foreground.
 */
using Android.Hardware;
using Android.OS;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Droid.Helpers;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// TViewModel must derive from BaseViewModel&lt;object&gt; because OnCreate reads HasClubCard
    /// and ShowClubCardCommand from it.
    /// </summary>
    public abstract class BaseAppCompatActivity<TViewModel> : MvxAppCompatActivity<TViewModel> where TViewModel : BaseViewModel<object>
    {
        private SensorManager _sensorManager;
        private Sensor _sensor;
        private ShakeDetector _shakeDetector;

        /// <summary>
        /// Hides the untyped base property; the explicit cast throws if a view model of another
        /// type is present.
        /// </summary>
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected BaseAppCompatActivity()
        {
            // The hud exists before OnCreate runs, so a subclass can bind it in its own OnCreate
            // after calling base.
            this.BindableHud = new BindableHud(this);
        }

        protected BindableHud BindableHud { get; set; }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // When neither condition holds, the sensor fields stay null, and OnResume and OnPause
            // take that null as the sign to skip registration.
            if (ViewModel.HasClubCard || ViewModel is HomeViewModel)
            {
                _sensorManager = (SensorManager)GetSystemService(SensorService);
                _sensor = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
                _shakeDetector = new ShakeDetector();
                // The shake count is ignored, so every Shaken event runs the command.
                _shakeDetector.Shaken += (sender, shakeCount) =>
                {
                    ViewModel.ShowClubCardCommand.Execute();
                };
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (_sensorManager != null)
            {
                // Registering in OnResume and removing in OnPause keeps this pair balanced, so the
                // listener never stays attached after the activity leaves the foreground.
                _sensorManager.RegisterListener(_shakeDetector, _sensor, SensorDelay.Ui);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_sensorManager != null)
            {
                _sensorManager.UnregisterListener(_shakeDetector);
            }
        }
    }

    /// <summary>
    /// Same shake and hud behaviour as the AppCompat base above, for activities built on
    /// MvxActivity.
    /// </summary>
    public abstract class BaseActivity<TViewModel> : MvxActivity<TViewModel> where TViewModel : BaseViewModel<object>
    {
        private SensorManager _sensorManager;
        private Sensor _sensor;
        private ShakeDetector _shakeDetector;

        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected BaseActivity()
        {
            this.BindableHud = new BindableHud(this);
        }

        protected BindableHud BindableHud { get; set; }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (ViewModel.HasClubCard || ViewModel is HomeViewModel)
            {
                _sensorManager = (SensorManager)GetSystemService(SensorService);
                _sensor = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
                _shakeDetector = new ShakeDetector();
                _shakeDetector.Shaken += (sender, shakeCount) =>
                {
                    ViewModel.ShowClubCardCommand.Execute();
                };
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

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
                _sensorManager.UnregisterListener(_shakeDetector);
            }
        }
    }
}
