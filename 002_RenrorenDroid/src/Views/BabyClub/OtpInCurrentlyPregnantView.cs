/*
 * A portrait MvvmCross activity for entering an expected birth date and choosing a gender. The
 * gender spinner is filled from a fixed three-item list. Tapping the date field opens a date
 * picker seeded from the field's text, and the chosen date is written to ViewModel.ExpectedDate.
 * Setup runs once in OnCreate, and OnDestroy detaches the click handler and disposes the last
 * dialog.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using Renroren.ViewModels.BabyClub;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BabyClub
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait)]
    public class OtpInCurrentlyPregnantView : MvxActivity<OtpInCurrentlyPregnantViewModel>, DatePickerDialog.IOnDateSetListener
    {
        //Spinner
        private List<KeyValuePair<object, object>> genderList;

        //DateSelect
        private EditText _dateSelect;
        private DatePickerDialog _datePicker;
        private EventHandler _dateSelectClickHandler;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_otpincurrentlypregnantview);

            // Both setups run once, after SetContentView, because they look up views in that
            // layout.
            SpinnerInit();
            ExcpectedDateInit();
        }

        /// <summary>
        /// Only the Keys become spinner labels, in list order; the single-space Values are not
        /// read.
        /// </summary>
        private void SpinnerInit()
        {
            genderList = new List<KeyValuePair<object, object>>();
            genderList.Add(new KeyValuePair<object, object>("Not sure yet", " "));
            genderList.Add(new KeyValuePair<object, object>("Boy", " "));
            genderList.Add(new KeyValuePair<object, object>("Girl", " "));

            var genderList_stringArray = new List<string>();
            foreach(KeyValuePair<object, object> pair in genderList)
            {
                genderList_stringArray.Add(pair.Key.ToString());
            }

            var adapter = new ArrayAdapter<string>(
                this,
                Android.Resource.Layout.SimpleSpinnerItem,
                genderList_stringArray
            );

            var spinner = FindViewById<Spinner>(Resource.Id.spinner_gender);
            spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;

        }

        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = (Spinner)sender;
        }

        /// <summary>
        /// Runs once, so unlike the multi-child view it doesn't detach an earlier handler first.
        /// </summary>
        private void ExcpectedDateInit()
        {
            _dateSelect = FindViewById<EditText>(Resource.Id.dateExpectedSelect);
            _dateSelectClickHandler = (object sender, EventArgs args) =>
            {
                // Falls back to today when the field is empty or unparsable. The month passed is
                // one less, because the dialog is zero-based.
                if (!DateTime.TryParse(_dateSelect.Text, out DateTime dateTime))
                    dateTime = DateTime.Today;

                // Initialize the datepicker
                _datePicker = new DatePickerDialog(this, this, dateTime.Year, dateTime.Month - 1, dateTime.Day);
                _datePicker.Show();
            };

            _dateSelect.Click += _dateSelectClickHandler;
        }

        /// <summary>
        /// The dialog is disposed only if the field was ever tapped. The stored handler is detached
        /// before the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            if(_datePicker != null)
             _datePicker.Dispose();

            _dateSelect.Click -= _dateSelectClickHandler;
            base.OnDestroy();
        }

        /// <summary>
        /// Adds one to the dialog's zero-based month, so index 11 becomes December before it is
        /// stored.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            DateTime selectedDate = new DateTime(year, month + 1, dayOfMonth);
            ViewModel.ExpectedDate = selectedDate;
        }
    }
}
