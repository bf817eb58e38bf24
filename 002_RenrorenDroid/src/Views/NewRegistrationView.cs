/*
 * Drives the main registration screen. OnCreate prepares the ZXing scanner, wires the scan button
 * and the date-of-birth field, and the date flow matches the profile screen: a picker opened on
 * the field's date reports back through OnDateSet to ViewModel.DateOfBirth. A tap on the scan
 * button first checks camera permission through ZXing's PermissionsHandler and requests it if
 * needed. The activity's permission callback is forwarded to that handler, and a scanned code
 * fills both the card-number field and ViewModel.ClubCardNumber.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Android;
using System;
using MvvmCross.ViewModels;
using MvvmCross.Droid.Support.V4;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Binding.BindingContext;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using System.Threading.Tasks;
using static ZXing.Net.Mobile.Android.PermissionsHandler;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// AdjustPan pans the window so the focused field stays visible above the keyboard instead of
    /// resizing the layout.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ResizeableActivity = true)]
    public class NewRegistrationView : BaseAppCompatActivity<NewRegistrationViewModel>, DatePickerDialog.IOnDateSetListener
    {
        private EditText _dateSelect;
        private DatePickerDialog _datePicker;
        private EventHandler _dateSelectClickHandler;
        TextInputEditText edit_club_card_number;
        /// <summary>
        /// Forwards the result to ZXing's handler, so the permission request awaited in Scan can
        /// learn what the user decided.
        /// </summary>
        public override void OnRequestPermissionsResult(
      int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.NewRegistrationView);
            // Must run before any MobileBarcodeScanner is created in ScanUserClubCard.
            MobileBarcodeScanner.Initialize(Application);
            edit_club_card_number = FindViewById<TextInputEditText>(Resource.Id.edit_club_card_number);
            // Only attaches the button handler; no scan starts until the button is tapped.
            Scan();

            _dateSelect = FindViewById<EditText>(Resource.Id.edit_dob);
            _dateSelectClickHandler = (sender, args) =>
            {
                // Starts the picker on the field's current date, or on today if the text is empty
                // or does not parse.
                var date = DateTime.TryParse(_dateSelect.Text, out var parsedDate) ? parsedDate : DateTime.Today;
                _datePicker = new DatePickerDialog(this, this, date.Year, date.Month - 1, date.Day);
                _datePicker.Show();
            };
            _dateSelect.Click += _dateSelectClickHandler;
        }

        void Scan()
        {
            var buttonScan = FindViewById<Button>(Resource.Id.button_scan_card);
            buttonScan.Click += (async (e, o) =>
            {
                // Scans at once if permission is already held; otherwise it requests permission,
                // checks again and scans only if it was granted, so a refusal just ends the tap
                // silently.
                if (!NeedsPermissionRequest(this))
                {
                    await ScanUserClubCard();
                    return;
                }
                else
                {
                    await RequestPermissionsAsync(this);
                    if (!NeedsPermissionRequest(this))
                    {
                        await ScanUserClubCard();
                        return;
                    }
                }
            });
        }

        private async System.Threading.Tasks.Task ScanUserClubCard()
        {
            var options = new MobileBarcodeScanningOptions();
            // Turning off auto-rotate keeps the scanner's orientation fixed, in line with this
            // portrait-only activity.
            options.AutoRotate = false;
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan(options);

            // A null result, such as a cancelled scan, leaves both the field and the view model
            // unchanged.
            if (result == null)
                return;

            // The field and the view model are both set from the scanned text.
            edit_club_card_number.Text = result.Text;
            ViewModel.ClubCardNumber = result.Text;
        }



        protected override void OnDestroy()
        {
            _datePicker?.Dispose();
            _dateSelect.Click -= _dateSelectClickHandler;
            base.OnDestroy();
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // The picker's month is zero-based, so 11 becomes December.
            DateTime isoDateValue = new DateTime(year, monthOfYear + 1, dayOfMonth);
            ViewModel.DateOfBirth = isoDateValue;
        }
    }
}
