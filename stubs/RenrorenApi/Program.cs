// Stand-in for the retailer's REST API: `dotnet run --project stubs/RenrorenApi` listens on http://127.0.0.1:5080
// (or on the address given with --urls).
using System.Linq;
using Microsoft.Extensions.Logging;

namespace RenrorenApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var index = System.Array.IndexOf(args, "--urls");
            var url = index >= 0 && index + 1 < args.Length ? args[index + 1] : ApiHost.DefaultUrl;

            ApiHost.Build(url, LogLevel.Information).Run();
        }
    }
}
