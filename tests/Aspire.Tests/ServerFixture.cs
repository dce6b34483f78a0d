// Starts the portal server stand-in (stubs/AspireServer) inside the test process, once, on free
// loopback ports, and points the app's process at it the way the README says a person does:
// HTTPS_PROXY (here HttpClient.DefaultProxy) names the server's CONNECT relay, and the server's CA
// is added to the current user's Root store, so MobileRequest's strict certificate check passes.
using System.Net;
using System.Runtime.CompilerServices;
using AspireServer;

namespace Aspire.Tests;

public static class ServerFixture
{
    /// <summary>What a person types on the handshake page, and the host the app then calls.</summary>
    public const string Company = "demo";
    public const string Host = "demo.yardiaspire.com";

    /// <summary>The CA, the token key and the uploads; a second server started here shares the trusted CA.</summary>
    public static readonly string StateFolder = Path.Combine(Path.GetTempPath(), "aspire-tests-server");

    static Task<Portal>? _started;
    static Portal? _portal;

    /// <summary>
    /// The app's HttpClients read the default proxy once, at their first request, so it is set before any
    /// test runs; it names the relay once the server is up and leaves requests alone before that.
    /// </summary>
    [ModuleInitializer]
    internal static void UseRelay()
    {
        HttpClient.DefaultProxy = new RelayProxy();
        if (Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR") is null)
        {
            // An outside value is kept. Otherwise each process gets its own folder, so saved app
            // state does not carry over between runs.
            Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", Path.Combine(Path.GetTempPath(), "aspire-tests-" + Environment.ProcessId));
        }
    }

    /// <summary>
    /// Tests run one at a time, so the first caller creates the start task and every later caller
    /// awaits that same task. The server starts and its CA is trusted once per process.
    /// </summary>
    public static Task<Portal> Start() => _started ??= StartOnce();

    static async Task<Portal> StartOnce()
    {
        var portal = await Portal.StartAsync(new PortalSettings
        {
            Port = 0,
            ProxyPort = 0,
            StateFolder = StateFolder,
        });
        // Trust comes before _portal is set, because RelayProxy starts routing through the relay
        // only once _portal is set. No request meets the server's certificate before its CA is
        // trusted.
        portal.Authority.TrustForCurrentUser();
        _portal = portal;
        return portal;
    }

    sealed class RelayProxy : IWebProxy
    {
        public ICredentials? Credentials { get; set; }

        /// <summary>
        /// Until the server is up, no proxy is named and requests go out directly.
        /// </summary>
        public Uri? GetProxy(Uri destination) => _portal is null ? null : new Uri(_portal.ProxyUrl);

        /// <summary>
        /// Loopback is always bypassed, so requests to the server's own ports are not sent back
        /// through its relay.
        /// </summary>
        public bool IsBypassed(Uri host) => _portal is null || host.IsLoopback;
    }
}
