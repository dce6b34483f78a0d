// Stand-in for the Aspire portal server (see README): its start. HTTPS on a loopback port, a CONNECT
// relay for HTTPS_PROXY, a local CA whose certificates answer every host name, the seed data.
//   dotnet run --project stubs/AspireServer -- [--port 5443] [--proxy-port 5480] [--state-dir DIR] [--token-seconds 3600] [--trust]
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using AspireServer;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

if (args.Contains("--help"))
{
    Console.WriteLine("dotnet run --project stubs/AspireServer -- [--port 5443] [--proxy-port 5480] [--state-dir ~/.aspire-server] [--data-dir DIR] [--token-seconds 3600] [--trust]");
    return;
}
string Setting(string name, string fallback)
{
    var at = Array.IndexOf(args, "--" + name);
    return at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable("ASPIRE_SERVER_" + name.Replace('-', '_').ToUpperInvariant()) ?? fallback;
}
var settings = new PortalSettings
{
    Port = int.Parse(Setting("port", "5443")),
    ProxyPort = int.Parse(Setting("proxy-port", "5480")),
    StateFolder = Setting("state-dir", PortalSettings.DefaultStateFolder),
    DataFolder = Setting("data-dir", PortalSettings.DefaultDataFolder),
    TokenSeconds = int.Parse(Setting("token-seconds", "3600")),
};
var portal = await Portal.StartAsync(settings);
if (args.Contains("--trust"))
{
    portal.Authority.TrustForCurrentUser();
    Console.WriteLine("The CA was added to this user's Root certificate store (.NET's trust on Linux).");
}
Console.WriteLine($"Aspire portal server stand-in on https://127.0.0.1:{portal.HttpsPort}/");
Console.WriteLine($"HTTPS_PROXY={portal.ProxyUrl}");
Console.WriteLine($"CA to trust: {portal.Authority.CertificatePath}  (or SSL_CERT_FILE={portal.Authority.CertificatePath})");
Console.WriteLine("Company: demo   Users: jsmith / Welcome1!   bnewman / Temp1234   admin / Admin123!   cvega / Coach123!");
Console.WriteLine("Company: harbor   single sign-on as sortiz: the app's callback address is printed here");
await portal.WaitForShutdownAsync();

namespace AspireServer
{
    public class PortalSettings
    {
        public static string DefaultStateFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".aspire-server");
        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>HTTPS port on loopback; 0 takes a free one.</summary>
        public int Port { get; set; }

        /// <summary>CONNECT relay port on loopback; 0 takes a free one.</summary>
        public int ProxyPort { get; set; }

        /// <summary>Where the CA, the token key and uploaded files are kept.</summary>
        public string StateFolder { get; set; } = DefaultStateFolder;

        public string DataFolder { get; set; } = DefaultDataFolder;

        /// <summary>How long an access token lasts.</summary>
        public int TokenSeconds { get; set; } = 3600;
    }

    /// <summary>The running server: its data, its tokens, and what the endpoints share.</summary>
    public class Portal : IAsyncDisposable
    {
        WebApplication _app = null!;
        ConnectRelay _relay = null!;

        public DataStore Store { get; private set; } = null!;
        public Tokens Tokens { get; private set; } = null!;
        public CertificateAuthority Authority { get; private set; } = null!;
        public int HttpsPort { get; private set; }
        public string ProxyUrl => $"http://127.0.0.1:{_relay.Port}";

        public static async Task<Portal> StartAsync(PortalSettings settings)
        {
            var portal = new Portal();
            Directory.CreateDirectory(settings.StateFolder);
            portal.Authority = new CertificateAuthority(settings.StateFolder);
            portal.Tokens = new Tokens(settings.StateFolder) { AccessLifetime = TimeSpan.FromSeconds(settings.TokenSeconds) };
            portal.Store = new DataStore(settings.DataFolder, Path.Combine(settings.StateFolder, "uploads"));

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Limits.MaxRequestBodySize = 200 * 1024 * 1024;
                kestrel.Listen(IPAddress.Loopback, settings.Port, listen =>
                    listen.UseHttps(https => https.ServerCertificateSelector = (_, name) => portal.Authority.LeafFor(name)));
            });
            builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(form => form.MultipartBodyLengthLimit = 200 * 1024 * 1024);
            var app = builder.Build();
            app.UseWebSockets();
            SignInEndpoints.Map(app, portal);
            ProfileEndpoints.Map(app, portal);
            TrainingEndpoints.Map(app, portal);
            MediaEndpoints.Map(app, portal);
            WebPages.Map(app, portal);
            await app.StartAsync();
            portal._app = app;
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            portal.HttpsPort = new Uri(address).Port;
            portal._relay = new ConnectRelay(settings.ProxyPort, portal.HttpsPort);
            return portal;
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            _relay.Dispose();
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        // ---- what the endpoints share ----

        public static IResult Json(object? value, int status = 200) =>
            Results.Content(value is JsonNode node ? node.ToJsonString() : JsonSerializer.Serialize(value), "application/json; charset=utf-8", null, status);

        public static async Task<JsonObject> Body(HttpContext context)
        {
            try
            {
                return JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
            }
            catch (JsonException)
            {
                return new JsonObject();
            }
        }

        public static int Query(HttpContext context, string key) => int.TryParse(context.Request.Query[key], out var value) ? value : 0;

        /// <summary>Answers for the company the request's host names; 404 for a host that is no company.</summary>
        public IResult ForCompany(HttpContext context, Func<JsonObject, IResult> answer)
        {
            lock (Store)
            {
                var company = Store.CompanyForHost(context.Request.Host.Host);
                return company is null ? Results.NotFound() : answer(company);
            }
        }

        /// <summary>Answers for the signed-in user (Bearer token); 401 for a missing, bad or expired token.</summary>
        public IResult ForUser(HttpContext context, Func<JsonObject, JsonObject, IResult> answer)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return ForUser(context, header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "", answer);
        }

        public IResult ForUser(HttpContext context, string token, Func<JsonObject, JsonObject, IResult> answer) => ForCompany(context, company =>
        {
            var user = Store.User(Tokens.RosterIdOf(token));
            return user is null || DataStore.Int(user, "courseID") != DataStore.CourseIdOf(company) ? Results.Unauthorized() : answer(company, user);
        });
    }
}
