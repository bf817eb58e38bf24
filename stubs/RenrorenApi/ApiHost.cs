// Stand-in for the retailer's REST API (https://retailer.example/authorizationserver/ and /rest/v2/renroren/...): the host.
// Tests start it in-process: var app = ApiHost.Start("http://127.0.0.1:0"); app.Address() is the bound address (point
// RENROREN_API at it), app.State() the in-memory state for assertions and test hooks; await app.StopAsync() ends it.
// It makes no outbound calls.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenrorenApi.Endpoints;
using RenrorenApi.State;

namespace RenrorenApi
{
    public static class ApiHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// Builds the API on url (port 0: a free port), its state read from the seed.json that comes with it.
        /// </summary>
        public static WebApplication Build(string url = DefaultUrl, LogLevel logLevel = LogLevel.Warning)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ApiHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(logLevel);
            builder.Services.AddSingleton(ApiState.Load());

            var app = builder.Build();

            MediaEndpoints.Map(app);
            AuthEndpoints.Map(app);
            CustomerEndpoints.Map(app);
            Bills.Map(app);
            PharmacyEndpoints.Map(app);
            StoreEndpoints.Map(app);
            ShopEndpoints.Map(app);
            CharityEndpoints.Map(app);
            PushEndpoints.Map(app);
            LookupEndpoints.Map(app);
            TestEndpoints.Map(app);

            app.MapFallback((HttpContext context) =>
                Http.Errors(StatusCodes.Status404NotFound, "UnknownResourceError", $"There is no resource for path {context.Request.Path}"));

            return app;
        }

        /// <summary>
        /// Builds and starts the API; returns once it listens.
        /// </summary>
        public static WebApplication Start(string url = DefaultUrl)
        {
            var app = Build(url);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// The address the API listens on, e.g. http://127.0.0.1:41234.
        /// </summary>
        public static string Address(this WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        /// <summary>
        /// The API's in-memory state (lock State(app).Sync to read it consistently).
        /// </summary>
        public static ApiState State(this WebApplication app)
        {
            return app.Services.GetRequiredService<ApiState>();
        }
    }
}
