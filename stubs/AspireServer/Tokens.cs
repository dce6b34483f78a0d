// Stand-in for the Aspire portal server (see README): the access tokens it signs (JWT, HS256) with
// the claims the app reads (sid = roster id, exp), and the refresh tokens it keeps.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace AspireServer;

public class Tokens
{
    public const string SidClaim = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid";

    readonly byte[] _secret;
    readonly Dictionary<string, int> _refreshTokens = new();

    public TimeSpan AccessLifetime { get; set; } = TimeSpan.FromHours(1);

    public Tokens(string folder)
    {
        var path = Path.Combine(folder, "aspire-server-jwt.key");
        if (!File.Exists(path))
        {
            File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
        }
        _secret = File.ReadAllBytes(path);
    }

    public string Issue(int rosterId, int courseId, string userName, DateTimeOffset? expires = null)
    {
        var now = DateTimeOffset.UtcNow;
        var payload = new JsonObject
        {
            [SidClaim] = rosterId.ToString(),
            ["unique_name"] = userName,
            ["cid"] = courseId.ToString(),
            ["iat"] = now.ToUnixTimeSeconds(),
            ["exp"] = (expires ?? now + AccessLifetime).ToUnixTimeSeconds(),
        };
        var unsigned = Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8.ToArray()) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return unsigned + "." + Base64Url(HMACSHA256.HashData(_secret, Encoding.ASCII.GetBytes(unsigned)));
    }

    public string IssueRefresh(int rosterId)
    {
        var token = Base64Url(RandomNumberGenerator.GetBytes(32));
        lock (_refreshTokens)
        {
            _refreshTokens[token] = rosterId;
        }
        return token;
    }

    /// <summary>Takes a refresh token back (it is used once); the roster id it was given to, or 0.</summary>
    public int Redeem(string refreshToken)
    {
        lock (_refreshTokens)
        {
            return _refreshTokens.Remove(refreshToken, out var rosterId) ? rosterId : 0;
        }
    }

    /// <summary>The roster id of a well-signed token, 0 otherwise; an expired one counts only when allowed.</summary>
    public int RosterIdOf(string? token, bool allowExpired = false)
    {
        var parts = (token ?? "").Split('.');
        if (parts.Length != 3)
        {
            return 0;
        }
        try
        {
            var expected = HMACSHA256.HashData(_secret, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(expected, FromBase64Url(parts[2])))
            {
                return 0;
            }
            var payload = JsonNode.Parse(FromBase64Url(parts[1]))!.AsObject();
            if (!allowExpired && payload["exp"]!.GetValue<long>() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                return 0;
            }
            return int.Parse(payload[SidClaim]!.GetValue<string>());
        }
        catch
        {
            return 0;
        }
    }

    static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    static byte[] FromBase64Url(string text)
    {
        text = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
    }
}
