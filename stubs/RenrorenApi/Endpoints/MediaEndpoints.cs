// Stand-in for the retailer's REST API: media (https://retailer.example/media/...). Answers give media URLs on the address
// the request came to (Http.Json builds them from the request's base address), and every path under /media/ is a
// blank PNG, so the app loads its images from the stand-in and no request leaves the machine.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RenrorenApi.Endpoints
{
    public static class MediaEndpoints
    {
        private static readonly byte[] Blank = Barcode.Png(64, 64, (x, y) => false);

        public static void Map(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                Http.RequestBase.Value = context.Request.Scheme + "://" + context.Request.Host;
                await next();
            });

            app.MapGet("/media/{**path}", () => Results.Bytes(Blank, "image/png"));
        }
    }
}
