// Stand-in for the club's web service (not reachable here): starts it on 127.0.0.1, in-process (ClubServerHost) or as a program (--port N).
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ClubServer;

public static class ClubServerHost
{
    // starts the server on 127.0.0.1 (port 0 = any free port), fresh state from data/members.json beside the assembly;
    // returns the running app and its base address with a trailing slash, e.g. "http://127.0.0.1:45123/"
    public static async Task<(WebApplication App, string BaseUrl)> StartAsync(int port = 0)
    {
        var dir = Path.GetDirectoryName(typeof(ClubServerHost).Assembly.Location);
        if (string.IsNullOrEmpty(dir)) dir = AppContext.BaseDirectory;
        var data = ClubData.Load(Path.Combine(dir, "data", "members.json"));
        var api = new ClubApi(data, Path.Combine(dir, "data", "images"));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dir, Args = Array.Empty<string>() });
        builder.Configuration.Sources.Clear();       // no appsettings / ASPNETCORE_URLS of a hosting app
        builder.Configuration.AddInMemoryCollection();
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(data);   // its state, for whoever hosts it
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");   // port 0: Kestrel picks a free one
        var app = builder.Build();

        app.MapGet("/", () => "IxbeVan ClubServer stub: POST form data to /api/{MethodName}");
        app.MapPost("/api/{method}", async (string method, HttpContext ctx) =>
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
            lock (data) return api.Handle(method, n => form[n].ToString(), ctx.Response);
        });

        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return (app, address.TrimEnd('/') + "/");
    }
}

public static class Program
{
    // dotnet run --project stubs/ClubServer -- --port 5080
    public static async Task Main(string[] args)
    {
        int port = 5080;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
            else if (args[i].StartsWith("--port=")) port = int.Parse(args[i]["--port=".Length..]);
        }
        var (app, baseUrl) = await ClubServerHost.StartAsync(port);
        Console.WriteLine($"ClubServer listening on {baseUrl} (Ctrl+C to stop)");
        await app.WaitForShutdownAsync();
    }
}
