using Aspire.Plugin.Models;

namespace Aspire.Plugin.Services
{
    public static class AspireServices
    {
        /// <summary>Opens the help page named by the options' ContextKeyword in the browser.</summary>
        public static Task<bool> OpenCaldanexHelp(Page page, CaldanexHelpOptions options)
        {
            if (!Uri.TryCreate(options?.ContextKeyword, UriKind.Absolute, out var helpUri))
                return Task.FromResult(false);
            return Browser.Default.OpenAsync(helpUri, BrowserLaunchMode.SystemPreferred);
        }
    }
}
