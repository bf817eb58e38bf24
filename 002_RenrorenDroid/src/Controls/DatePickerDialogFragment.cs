/*
 * Shows a date picker whose range runs from 120 years ago to 18 years ago, counted in whole
 * calendar years. OnCreateDialog first pulls the stored date into that window, then builds a
 * DatePickerDialog from it and sets the picker's bounds through ConvertToUnixTime. The listener
 * given to the constructor receives the date the user sets.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Renroren.Helpers;
using Android.Support.V4.App;

namespace Renroren.Droid.Controls
{
    public class DatePickerDialogFragment : Android.Support.V4.App.DialogFragment
    {
        private const int MinimumAge = 18;
        private const int MaximumAge = 120;

        private readonly Context _context;
        private readonly DatePickerDialog.IOnDateSetListener _listener;
        private DateTime _date;
        private static DateTime _unixEpoc = new DateTime(1970, 1, 1);

        /// <summary>
        /// With this constructor _context, _listener and _date stay unset, so OnCreateDialog uses
        /// Activity as the context and replaces the default date, which lies before the window.
        /// </summary>
        public DatePickerDialogFragment()
        {
        }

        public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener)
        {
            this._date = date;
            this._context = context;
            this._listener = listener;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var today = SystemTime.Today();
            var todayYear = today.Year;
            // If the current year is Y, the window runs from 1 January of Y-120 to 31 December of
            // Y-18, and any date outside it becomes 1 January of Y-18.
            var minimumDate = new DateTime(todayYear - MaximumAge, 1, 1);
            var maximumDate = new DateTime(todayYear - MinimumAge, 12, 31);
            if (this._date > maximumDate || this._date < minimumDate)
            {
                this._date = new DateTime(maximumDate.Year, 1, 1);
            }


            // DatePickerDialog counts months from zero, hence Month - 1.
            var dspd = new DatePickerDialog(this._context ?? this.Activity, this._listener, this._date.Year,
            											this._date.Month - 1, this._date.Day);

            dspd.DatePicker.MinDate = ConvertToUnixTime(minimumDate);
            dspd.DatePicker.MaxDate = ConvertToUnixTime(maximumDate);
            return dspd;
        }

        private static long ConvertToUnixTime(DateTime date)
        {
            // Counts milliseconds since the Unix epoch, truncated to long, which is the unit
            // DatePicker.MinDate and MaxDate expect.
            return (long)date.Subtract(_unixEpoc).TotalMilliseconds;
        }
    }
}
