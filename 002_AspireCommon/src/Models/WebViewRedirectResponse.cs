/*
 * Holds one redirect URL, which defaults to empty rather than null.
 */
namespace Aspire.Common.Models
{
    public class WebViewRedirectResponse
    {
        public string redirect_url { get; set; } = string.Empty;
    }
}
