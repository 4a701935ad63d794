// Stand-in for the workshop's REST server, which can't be had here: the server the SyveTro client (003) syncs with and
// acts through. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Tests start it in-process with ServerHost.Start("http://127.0.0.1:0") and stop it with StopAsync/DisposeAsync.
using System.Net;

namespace WorkshopServer
{
    public static class Program
    {
        public static void Main(string[] args) => ServerHost.Build(args).Run();
    }

    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>The seed file copied beside the assembly.</summary>
        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "SeedData", "seed.json");

        /// <summary>Builds and starts the server on url (port 0 takes a free port); the bound address is BaseUrl(app).</summary>
        public static WebApplication Start(string url, string seedPath = null)
        {
            WebApplication app = Build(new[] { "--urls", url }, seedPath);
            app.Start();
            return app;
        }

        /// <summary>The first address the started server listens on, e.g. http://127.0.0.1:41234.</summary>
        public static string BaseUrl(WebApplication app) => app.Urls.First();

        /// <summary>The running server's store.</summary>
        public static Store GetStore(WebApplication app) => app.Services.GetRequiredService<Store>();

        public static WebApplication Build(string[] args, string seedPath = null)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(ServerHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            string urls = builder.Configuration["urls"];
            if (string.IsNullOrEmpty(urls))
                builder.WebHost.UseUrls(urls = DefaultUrl);
            foreach (string u in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string host = new Uri(u.Trim()).Host.Trim('[', ']');
                if (host != "localhost" && !(IPAddress.TryParse(host, out IPAddress ip) && IPAddress.IsLoopback(ip)))
                    throw new ArgumentException("The stand-in server binds to loopback only, not " + u);
            }
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 256L * 1024 * 1024);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(Store.Load(seedPath ?? DefaultSeedPath));

            WebApplication app = builder.Build();
            Api.Map(app);
            return app;
        }
    }
}
