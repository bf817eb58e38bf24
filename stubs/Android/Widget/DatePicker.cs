// Stand-in for Mono.Android (Android.Widget.DatePicker): the picked date (month 0-based, as on Android) and the
// allowed range in milliseconds since 1970.
using System;
using Android.Content;

namespace Android.Widget
{
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
            var today = DateTime.Today;
            UpdateDate(today.Year, today.Month - 1, today.Day);
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        public long MinDate { get; set; } = long.MinValue;

        public long MaxDate { get; set; } = long.MaxValue;

        public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }
}
