/*
 * Deserializes one store from the locator service: address, display name, preformatted distance,
 * coordinates, feature flags, opening hours and phone numbers. Each nested class mirrors one JSON
 * object and is reached only through its parent. For example, a store's hours come from
 * OpeningHours, whose entries hold weekday and special-day lists of Time pairs. No member computes
 * anything; values arrive through Newtonsoft.Json, and missing keys leave nulls, false or
 * DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace Renroren.Models
{
    public class StoreResult
    {
        [JsonProperty("address")]
        public StoreAddress Address { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Distance arrives already formatted as text, so it can be shown directly but not compared
        /// numerically without parsing.
        /// </summary>
        [JsonProperty("formattedDistance")]
        public string FormattedDistance { get; set; }

        [JsonProperty("geoPoint")]
        public StoreGeoPoint GeoPoint { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Each FeatureAttribute carries its own clinic, pharmacy and store flags, so whether a
        /// store offers a pharmacy or clinic has to be gathered across the whole array.
        /// </summary>
        [JsonProperty("featureAttrList")]
        public FeatureAttribute[] FeatureAttributes { get; set; }

        [JsonProperty("openingHoursList")]
        public OpeningHoursList[] OpeningHours { get; set; }

        [JsonProperty("phoneNumberLists")]
        public PhoneNumberList[] PhoneNumbers { get; set; }

        public class StoreAddress
        {
            [JsonProperty("centerName")]
            public string CenterName { get; set; }

            [JsonProperty("country")]
            public Country Country { get; set; }

            [JsonProperty("formattedAddress")]
            public string FormattedAddress { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("line1")]
            public string Line1 { get; set; }

            [JsonProperty("line2")]
            public string Line2 { get; set; }

            [JsonProperty("postalCode")]
            public string PostalCode { get; set; }

            [JsonProperty("shopNumber")]
            public string ShopNumber { get; set; }

            [JsonProperty("town")]
            public string Town { get; set; }
        }

        /// <summary>
        /// Separate from CustomerResponse.Country even though both map only "isocode"; the two
        /// types are not interchangeable.
        /// </summary>
        public class Country
        {
            [JsonProperty("isocode")]
            public string IsoCode { get; set; }
        }

        public class StoreGeoPoint
        {
            [JsonProperty("latitude")]
            public float Latitude { get; set; }

            [JsonProperty("longitude")]
            public float Longitude { get; set; }
        }

        public class FeatureAttribute
        {
            [JsonProperty("clinic")]
            public bool IsClinic { get; set; }

            [JsonProperty("feature")]
            public string Feature { get; set; }

            [JsonProperty("pharmacy")]
            public bool IsPharmacy { get; set; }

            [JsonProperty("store")]
            public bool IsStore { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// One named set of hours; WeekdayOpenings lists the regular week and SpecialDayOpenings
        /// lists exceptions, each with its own Date.
        /// </summary>
        public class OpeningHoursList
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("specialDayOpeningList")]
            public SpecialDayOpening[] SpecialDayOpenings { get; set; }

            [JsonProperty("weekDayOpeningList")]
            public WeekdayOpening[] WeekdayOpenings { get; set; }
        }

        public class SpecialDayOpening
        {
            [JsonProperty("closingTime")]
            public Time ClosingTime { get; set; }

            [JsonProperty("openingTime")]
            public Time OpeningTime { get; set; }

            /// <summary>
            /// Nothing links IsClosed to the Time properties, so a reader deciding whether the
            /// store is open should check this flag before the times.
            /// </summary>
            [JsonProperty("closed")]
            public bool IsClosed { get; set; }

            [JsonProperty("date")]
            public DateTime Date { get; set; }

            [JsonProperty("formattedDate")]
            public string FormattedDate { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }

        /// <summary>
        /// Hour and Minute are ints for computing, while FormattedHour is the service's display
        /// string; nothing checks, say, Hour 17 and Minute 30 against that text.
        /// </summary>
        public class Time
        {
            [JsonProperty("hour")]
            public int Hour { get; set; }

            [JsonProperty("minute")]
            public int Minute { get; set; }

            [JsonProperty("formattedHour")]
            public string FormattedHour { get; set; }
        }

        public class WeekdayOpening
        {
            [JsonProperty("closingTime")]
            public Time ClosingTime { get; set; }

            [JsonProperty("openingTime")]
            public Time OpeningTime { get; set; }

            [JsonProperty("closed")]
            public bool IsClosed { get; set; }

            /// <summary>
            /// Weekday is a name string from the service, not a DayOfWeek, so matching it to today
            /// needs a string comparison.
            /// </summary>
            [JsonProperty("weekDay")]
            public string Weekday { get; set; }
        }

        public class PhoneNumberList
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// The JSON key is singular "number" but holds an array of strings, one per number
            /// listed under this code and name.
            /// </summary>
            [JsonProperty("number")]
            public string[] Numbers { get; set; }
        }
    }
}
