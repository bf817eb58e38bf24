// Stand-in for the retailer's REST API: store locator (public, no token). stores?query= matches name, centre, street,
// suburb, town or postal code; stores?latitude=&longitude= lists every store nearest first; both paged by currentPage
// (from 0) and pageSize. stores/{id} gives one store with its store ("Str") and clinic ("Cl") hours and its phone numbers
// ("StrTel", "PhTel", "PhFax"); an unknown id is a 404 error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class StoreEndpoints
    {
        private const string Stores = "/rest/v2/renroren/stores";

        private static readonly string[] Weekdays = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };

        public static void Map(WebApplication app)
        {
            app.MapGet(Stores, Search);
            app.MapGet(Stores + "/{id}", Detail);
        }

        private static IResult Search(HttpContext context, ApiState state)
        {
            var query = context.Request.Query;
            var page = int.TryParse(query["currentPage"], out var p) && p >= 0 ? p : 0;
            var size = int.TryParse(query["pageSize"], out var s) && s > 0 ? s : 20;
            var hasPoint = double.TryParse(query["latitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                & double.TryParse(query["longitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude);
            var text = query["query"].ToString().Trim();

            if (!hasPoint && text.Length == 0)
            {
                return Http.Errors(StatusCodes.Status400BadRequest, "ValidationError", "Either query or latitude and longitude are required");
            }

            lock (state.Sync)
            {
                List<(Store Store, double? Km)> found;
                if (hasPoint)
                {
                    found = state.Stores
                        .Select(store => (store, (double?)Distance(latitude, longitude, store.Latitude, store.Longitude)))
                        .OrderBy(x => x.Item2)
                        .ToList();
                }
                else
                {
                    found = state.Stores
                        .Where(store => new[] { store.DisplayName, store.CenterName, store.Line1, store.Line2, store.Town, store.PostalCode }
                            .Any(field => field != null && field.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                        .OrderBy(store => store.DisplayName)
                        .Select(store => (store, (double?)null))
                        .ToList();
                }

                var pageItems = found.Skip(page * size).Take(size).ToList();

                return Http.Json(new
                {
                    boundEastLongitude = pageItems.Count == 0 ? 0 : pageItems.Max(x => x.Store.Longitude),
                    boundNorthLatitude = pageItems.Count == 0 ? 0 : pageItems.Max(x => x.Store.Latitude),
                    boundSouthLatitude = pageItems.Count == 0 ? 0 : pageItems.Min(x => x.Store.Latitude),
                    boundWestLongitude = pageItems.Count == 0 ? 0 : pageItems.Min(x => x.Store.Longitude),
                    pagination = new
                    {
                        currentPage = page,
                        pageSize = size,
                        sort = hasPoint ? "distance" : "name",
                        totalPages = (found.Count + size - 1) / size,
                        totalResults = found.Count
                    },
                    sourceLatitude = hasPoint ? latitude : 0,
                    sourceLongitude = hasPoint ? longitude : 0,
                    stores = pageItems.Select(x => StoreResult(state, x.Store, x.Km))
                });
            }
        }

        private static IResult Detail(ApiState state, string id)
        {
            lock (state.Sync)
            {
                var store = state.FindStore(id);
                return store == null
                    ? Http.Errors(StatusCodes.Status404NotFound, "UnknownIdentifierError", $"Store with name '{id}' not found")
                    : Http.Json(StoreResult(state, store, null));
            }
        }

        /// <summary>
        /// Great-circle distance in km.
        /// </summary>
        private static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            const double radius = 6371.0;
            var dLat = (lat2 - lat1) * Math.PI / 180;
            var dLon = (lon2 - lon1) * Math.PI / 180;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return radius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static object StoreResult(ApiState state, Store store, double? km)
        {
            var features = new List<object>
            {
                new { id = "STORE", feature = "Store", store = true, pharmacy = false, clinic = false, value = "Y" }
            };
            if (store.Pharmacy)
            {
                features.Add(new { id = "PHARMACY", feature = "Pharmacy", store = false, pharmacy = true, clinic = false, value = "Y" });
            }

            if (store.Clinic)
            {
                features.Add(new { id = "CLINIC", feature = "Clinic", store = false, pharmacy = false, clinic = true, value = "Y" });
            }

            var hours = new List<object> { Hours("Str", state.StoreHours, state) };
            if (store.Clinic)
            {
                hours.Add(Hours("Cl", state.ClinicHours, state));
            }

            var phones = new List<object>();
            AddPhones(phones, "StrTel", store.StrTel);
            AddPhones(phones, "PhTel", store.PhTel);
            AddPhones(phones, "PhFax", store.PhFax);

            return new
            {
                address = new
                {
                    centerName = store.CenterName,
                    country = new { isocode = "ZA" },
                    formattedAddress = store.FormattedAddress,
                    id = "A" + store.Id,
                    line1 = store.Line1,
                    line2 = store.Line2,
                    postalCode = store.PostalCode,
                    shopNumber = store.ShopNumber,
                    town = store.Town
                },
                displayName = store.DisplayName,
                formattedDistance = km == null ? null : km.Value.ToString("0.0", CultureInfo.InvariantCulture) + " Km",
                geoPoint = new { latitude = store.Latitude, longitude = store.Longitude },
                name = store.Id.ToString(CultureInfo.InvariantCulture),
                featureAttrList = features,
                openingHoursList = hours,
                phoneNumberLists = phones
            };
        }

        private static void AddPhones(List<object> phones, string name, List<string> numbers)
        {
            if (numbers != null && numbers.Count > 0)
            {
                phones.Add(new { code = name, name, number = numbers });
            }
        }

        private static object Time(string text)
        {
            var parts = text.Split(':');
            var hour = int.Parse(parts[0], CultureInfo.InvariantCulture);
            var minute = int.Parse(parts[1], CultureInfo.InvariantCulture);
            return new { hour, minute, formattedHour = $"{hour:D2}:{minute:D2}" };
        }

        private static (bool Closed, object Open, object Close) Span(string hours)
        {
            if (string.IsNullOrEmpty(hours) || hours.Equals("closed", StringComparison.OrdinalIgnoreCase))
            {
                return (true, Time("00:00"), Time("00:00"));
            }

            var parts = hours.Split('-');
            return (false, Time(parts[0]), Time(parts[1]));
        }

        private static object Hours(string name, Dictionary<string, string> week, ApiState state)
        {
            return new
            {
                code = name,
                name,
                weekDayOpeningList = Weekdays.Select(day =>
                {
                    var span = Span(week.TryGetValue(day, out var hours) ? hours : "closed");
                    return new { weekDay = day, openingTime = span.Open, closingTime = span.Close, closed = span.Closed };
                }),
                specialDayOpeningList = state.SpecialDays.Select(day =>
                {
                    var span = Span(day.Hours);
                    var date = day.NextDate;
                    return new
                    {
                        name = day.Name,
                        date = Http.DateTimeText(date),
                        formattedDate = date.ToString("d MMM yyyy", CultureInfo.InvariantCulture),
                        openingTime = span.Open,
                        closingTime = span.Close,
                        closed = span.Closed
                    };
                })
            };
        }
    }
}
