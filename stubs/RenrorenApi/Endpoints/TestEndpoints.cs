// Stand-in for the retailer's REST API: test-only endpoints (not part of the real API) for tests and manual checks that run
// the API out of process: the outbox (SMS/emails sent, e.g. OTPs), the last OTP for an id, settling a payment at PayU,
// validating a patient, sending a push notification, the pushes due to a device's push token (which the Firebase
// Messaging stand-in relays to the app), and the whole state.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class TestEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/test/outbox", (ApiState state) =>
            {
                lock (state.Sync)
                {
                    return Http.Json(state.Outbox.ToList());
                }
            });

            app.MapGet("/test/otp", (ApiState state, string id) =>
            {
                var otp = state.LatestOtp(id);
                return otp == null
                    ? Http.Errors(StatusCodes.Status404NotFound, "UnknownIdentifierError", "No OTP sent for " + id)
                    : Http.Json(new { id, otp });
            });

            app.MapPost("/test/payments/{reference}/complete", (ApiState state, string reference, bool? approved) =>
                state.CompletePayment(reference, approved ?? true)
                    ? Results.NoContent()
                    : Http.Errors(StatusCodes.Status404NotFound, "UnknownIdentifierError", "No pending payment " + reference));

            app.MapPost("/test/patients/{email}/validate", (ApiState state, string email) =>
                state.ValidatePatient(email)
                    ? Results.NoContent()
                    : Http.Errors(StatusCodes.Status404NotFound, "UnknownIdentifierError", "No patient for " + email));

            app.MapPost("/test/notifications", async (HttpContext context, ApiState state) =>
            {
                var body = await Http.ReadJsonAsync(context);
                state.AddNotification(new Notification
                {
                    Email = body.Str("email"),
                    Title = body.Str("title"),
                    Body = body.Str("body"),
                    Category = body.Str("category"),
                    ExternalWebLink = body.Str("externalWebLink"),
                    InternalScreenLink = body.Str("internalScreenLink")
                });
                return Results.NoContent();
            });

            app.MapGet("/test/push/{token}", (ApiState state, string token) =>
                Http.Json(state.TakeDuePushes(token).Select(n => new { title = n.Title, body = n.Body })));

            app.MapGet("/test/state", (ApiState state) =>
            {
                lock (state.Sync)
                {
                    return Http.Json(state);
                }
            });
        }
    }
}
