// Stand-in for the retailer's REST API: push subscriptions and the notification history per contact (public calls keyed
// by the push project and the contact's email, as the push provider does). Status "success" or "error".
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class PushEndpoints
    {
        private const string Push = "/rest/v2/renroren/push/";

        public static void Map(WebApplication app)
        {
            app.MapPost(Push + "subscriptions", (HttpContext c, ApiState s) => Handle(c, s, Subscribe));
            app.MapPost(Push + "subscriptions/remove", (HttpContext c, ApiState s) => Handle(c, s, Unsubscribe));
            app.MapPost(Push + "history", (HttpContext c, ApiState s) => Handle(c, s, History));
        }

        private static async Task<IResult> Handle(HttpContext context, ApiState state, Func<ApiState, JObject, object> handler)
        {
            var body = await Http.ReadJsonAsync(context);

            lock (state.Sync)
            {
                return Http.Json(handler(state, body));
            }
        }

        private static object Failure(string message)
        {
            return new { status = "error", data = new { messages = new[] { message } } };
        }

        private static object Subscribe(ApiState state, JObject body)
        {
            var email = body.Str("contact.email");
            var token = body.Str("contact.push_token");
            if (body.Str("push_project_uuid") != state.Settings.PushProjectUuid)
            {
                return Failure("Unknown push project");
            }

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(token))
            {
                return Failure("A contact email and push token are required");
            }

            var deviceId = body.Str("device.id") ?? ApiState.NewGuid();
            var subscription = state.PushSubscriptions.FirstOrDefault(s => s.Active && s.PushToken == token && string.Equals(s.Email, email, StringComparison.OrdinalIgnoreCase));
            if (subscription == null)
            {
                subscription = new PushSubscription
                {
                    PnsId = state.NextNumber("PNS"),
                    DeviceId = deviceId,
                    ContactId = state.NextNumber("CT"),
                    Email = email,
                    PushToken = token,
                    Platform = body.Str("platform.type")
                };
                state.PushSubscriptions.Add(subscription);
            }

            return new
            {
                status = "success",
                data = new
                {
                    messages = new[] { "Subscribed" },
                    subscription = new
                    {
                        pns_id = subscription.PnsId,
                        pns_list_id = "L1",
                        pns_customer_id = "1",
                        pns_contact_id = subscription.ContactId,
                        pns_device_id = subscription.DeviceId,
                        pns_status = "subscribed",
                        pns_token_hash = token.GetHashCode().ToString("x8", CultureInfo.InvariantCulture)
                    }
                }
            };
        }

        private static object Unsubscribe(ApiState state, JObject body)
        {
            var subscription = state.PushSubscriptions.FirstOrDefault(s => s.Active && s.PnsId == body.Str("subscription_id"));
            if (subscription == null)
            {
                return Failure("Unknown subscription");
            }

            subscription.Active = false;
            return new { status = "success", data = new { messages = new[] { "Unsubscribed" } } };
        }

        /// <summary>
        /// Messages sent to the contact since from_datetime ("yyyy-MM-dd hh:mm"; all when it cannot be read), newest first.
        /// </summary>
        private static object History(ApiState state, JObject body)
        {
            var email = body.Str("contact.email");
            if (string.IsNullOrWhiteSpace(email))
            {
                return new { status = "error", data = new { messages = new object[0] } };
            }

            var from = DateTime.TryParse(body.Str("from_datetime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date.AddHours(-12)
                : DateTime.MinValue;

            var messages = state.Notifications
                .Where(n => string.Equals(n.Email, email, StringComparison.OrdinalIgnoreCase) && n.Date >= from && n.Date <= DateTime.Now)
                .OrderByDescending(n => n.Date)
                .Select(n => new
                {
                    title = n.Title,
                    body = n.Body,
                    date = Http.DateTimeText(n.Date),
                    additional_data = new[]
                    {
                        new { name = "Category", value = n.Category },
                        new { name = "ExternalWebLink", value = n.ExternalWebLink },
                        new { name = "InternalScreenLink", value = n.InternalScreenLink }
                    }.Where(d => d.value != null)
                });

            return new { status = "success", data = new { messages } };
        }
    }
}
