// Stand-in for the Aspire portal server (see README): how the app reaches it. The server's own
// certificate authority, which signs a certificate for each host name asked for (SNI), and the
// CONNECT relay that HTTPS_PROXY names, which hands every tunnel to the stand-in's HTTPS port.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AspireServer;

public class CertificateAuthority
{
    readonly ConcurrentDictionary<string, X509Certificate2> _leaves = new(StringComparer.OrdinalIgnoreCase);

    public X509Certificate2 Certificate { get; }

    /// <summary>The CA certificate (PEM) that the app's process trusts.</summary>
    public string CertificatePath { get; }

    public CertificateAuthority(string folder)
    {
        Directory.CreateDirectory(folder);
        CertificatePath = Path.Combine(folder, "aspire-server-ca.crt");
        var keyPath = Path.Combine(folder, "aspire-server-ca.key");
        try
        {
            Certificate = X509Certificate2.CreateFromPemFile(CertificatePath, keyPath);
            if (Certificate.NotAfter > DateTime.Now.AddDays(1))
            {
                return;
            }
        }
        catch (Exception exception) when (exception is IOException or CryptographicException)
        {
            // none yet, or one half-written by another server starting at the same time: make a new one
        }
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Aspire server stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        Certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
        File.WriteAllText(CertificatePath, Certificate.ExportCertificatePem());
        File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
    }

    /// <summary>Adds the CA to the current user's Root store, which .NET on Linux reads when it checks a chain.</summary>
    public void TrustForCurrentUser()
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        if (store.Certificates.Find(X509FindType.FindByThumbprint, Certificate.Thumbprint, false).Count == 0)
        {
            store.Add(X509CertificateLoader.LoadCertificate(Certificate.RawData));
        }
    }

    public X509Certificate2 LeafFor(string? hostName)
    {
        hostName = string.IsNullOrEmpty(hostName) ? "localhost" : hostName;
        return _leaves.GetOrAdd(hostName, MakeLeaf);
    }

    X509Certificate2 MakeLeaf(string hostName)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={hostName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        if (IPAddress.TryParse(hostName, out var address))
        {
            names.AddIpAddress(address);
        }
        else
        {
            names.AddDnsName(hostName);
        }
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Certificate, true, false));
        var serial = RandomNumberGenerator.GetBytes(12);
        serial[0] &= 0x7f;
        using var signed = request.Create(Certificate, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1), serial);
        // Kestrel needs the key in an exportable, loaded form.
        return X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
    }
}

/// <summary>A CONNECT relay on loopback: every tunnel, whatever host it names, goes to the HTTPS port.</summary>
public class ConnectRelay : IDisposable
{
    readonly TcpListener _listener;
    readonly int _targetPort;
    readonly CancellationTokenSource _stop = new();

    public int Port { get; }

    public ConnectRelay(int port, int targetPort)
    {
        _targetPort = targetPort;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptLoop();
    }

    async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch
            {
                return;
            }
            _ = Serve(client);
        }
    }

    async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var head = await ReadHead(stream);
                var requestLine = head.Split("\r\n")[0].Split(' ');
                if (requestLine.Length < 2 || requestLine[0] != "CONNECT")
                {
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 405 Only CONNECT\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                    return;
                }
                using var server = new TcpClient();
                await server.ConnectAsync(IPAddress.Loopback, _targetPort);
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                var upstream = server.GetStream();
                await Task.WhenAny(stream.CopyToAsync(upstream, _stop.Token), upstream.CopyToAsync(stream, _stop.Token));
            }
            catch
            {
                // a tunnel that breaks just ends
            }
        }
    }

    static async Task<string> ReadHead(NetworkStream stream)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (bytes.Count < 8192 && await stream.ReadAsync(one) == 1)
        {
            bytes.Add(one[0]);
            var n = bytes.Count;
            if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
            {
                break;
            }
        }
        return Encoding.ASCII.GetString(bytes.ToArray());
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }
}
