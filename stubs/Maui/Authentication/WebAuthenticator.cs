// Stand-in for Microsoft.Maui.Authentication.WebAuthenticator and WebAuthenticatorResult (MAUI Essentials): the
// sign-in page is handed to the person at the screen, who types the address it called back; the values in
// that address's query and fragment are the result. An empty answer cancels.
using System.Web;

namespace Microsoft.Maui.Authentication;

public class WebAuthenticatorResult
{
    public Dictionary<string, string> Properties { get; } = new();
}

public interface IWebAuthenticator
{
    Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl);
}

public static class WebAuthenticator
{
    public static IWebAuthenticator Default { get; } = new ScreenWebAuthenticator();

    sealed class ScreenWebAuthenticator : IWebAuthenticator
    {
        public async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            Screen.Tell($"Sign in: {url}");
            var answer = await Screen.Ask($"Address the sign-in called back ({callbackUrl}...)?", null, []);
            if (string.IsNullOrWhiteSpace(answer))
                throw new TaskCanceledException("Sign-in cancelled.");
            // Any address is accepted and callbackUrl is not matched, unlike MAUI, which waits for
            // that callback.
            var callback = new Uri(answer);
            var result = new WebAuthenticatorResult();
            foreach (var part in new[] { callback.Query, callback.Fragment })
            {
                var values = HttpUtility.ParseQueryString(part.TrimStart('?', '#'));
                foreach (string? key in values)
                    if (key != null)
                        result.Properties[key] = values[key]!;
            }
            return result;
        }
    }
}
