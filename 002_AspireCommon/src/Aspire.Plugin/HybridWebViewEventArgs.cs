/*
 * Event data for HybridWebView's navigation, script-bridge and popup events; every string property
 * starts as empty, so handlers see null only if a sender sets it.
 */
namespace Aspire.Plugin
{
    public class HybridWebNavigationEventArgs : EventArgs
    {
        public string Url { get; set; } = string.Empty;
    }

    /// <summary>What the page's script passed to invokeCSharpAction.</summary>
    public class JSInvokeCSharpEventArgs : EventArgs
    {
        public string Data { get; set; } = string.Empty;
    }

    public class PopupWebViewWasShownEventArgs : EventArgs
    {
        public string ForUrl { get; set; } = string.Empty;
    }

    public class PopupWebViewWasDismissedEventArgs : EventArgs
    {
        public string ForUrl { get; set; } = string.Empty;
    }
}
