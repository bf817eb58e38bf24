// Stand-in for the retailer's REST API: lookup lists (public, no token): titles and contact-us topics.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class LookupEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/rest/v2/renroren/titles", (ApiState state) =>
            {
                lock (state.Sync)
                {
                    return Http.Json(new { titles = state.Titles.Select(t => new { code = t.Code, name = t.Name }) });
                }
            });

            app.MapGet("/rest/v2/renroren/topics", (ApiState state) =>
            {
                lock (state.Sync)
                {
                    return Http.Json(new { topics = state.Topics.Select(t => new { code = t.Code, name = t.Name, pharmacyRelated = t.PharmacyRelated }) });
                }
            });
        }
    }
}
