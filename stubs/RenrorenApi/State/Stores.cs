// Stand-in for the retailer's REST API: stores and their opening hours.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RenrorenApi.State
{
    /// <summary>
    /// Store records and special days. A special day's NextDate reads its MM-dd as a day in this
    /// year, and moves it to next year once that day has passed.
    /// </summary>
    public class Store
    {
        public int Id { get; set; }

        public string DisplayName { get; set; }

        public string CenterName { get; set; }

        public string ShopNumber { get; set; }

        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string Town { get; set; }

        public string PostalCode { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool Pharmacy { get; set; }

        public bool Clinic { get; set; }

        public List<string> StrTel { get; set; } = new List<string>();

        public List<string> PhTel { get; set; } = new List<string>();

        public List<string> PhFax { get; set; } = new List<string>();

        public string FormattedAddress => string.Join(", ", new[] { CenterName, Line1, Line2, Town, PostalCode }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    public class SpecialDay
    {
        public string Name { get; set; }

        /// <summary>MM-dd: the day's next occurrence (today or later).</summary>
        public string Date { get; set; }

        public DateTime NextDate
        {
            get
            {
                var today = DateTime.Today;
                var date = DateTime.ParseExact(today.Year + "-" + Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return date < today ? date.AddYears(1) : date;
            }
        }

        /// <summary>"HH:mm-HH:mm" or "closed".</summary>
        public string Hours { get; set; }
    }
}
