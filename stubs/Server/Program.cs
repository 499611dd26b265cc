// Stand-in for the exchange's servers: one ASP.NET Core program on loopback answering the Account service, the orders API, the coin-rate hub, the chart page and Binance's market data.

namespace ElvaTor.Server
{
    public static partial class ServerHost
    {
        public static async Task Main(string[] args)
        {
            int index = Array.IndexOf(args, "--urls");
            WebApplication app = Build(index >= 0 && index + 1 < args.Length ? args[index + 1] : "http://127.0.0.1:5080");
            await app.StartAsync();
            Console.WriteLine("ElvaTor server listening on " + app.Urls.First());
            await app.WaitForShutdownAsync();
        }

        public static async Task<string> StartAsync(string url = "http://127.0.0.1:0")
        {
            WebApplication app = Build(url);
            await app.StartAsync();
            return app.Urls.First();
        }

        static WebApplication Build(string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            builder.Services.AddSignalR();
            WebApplication app = builder.Build();
            app.MapPost("/Account.svc", AccountService.Handle);
            app.MapPost("/api/{area}/{method}", Api.Handle);
            MapTrade(app);
            MapHub(app);
            MapWallet(app);
            MapReferral(app);
            MapSupport(app);
            MapBinance(app);
            return app;
        }

        static partial void MapTrade(WebApplication app);
        static partial void MapHub(WebApplication app);
        static partial void MapWallet(WebApplication app);
        static partial void MapReferral(WebApplication app);
        static partial void MapSupport(WebApplication app);
        static partial void MapBinance(WebApplication app);
    }
}
