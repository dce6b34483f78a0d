namespace Aspire.Plugin
{
    /// <summary>
    /// A web view with a bridge from the page's script to C#: the page calls invokeCSharpAction(data) and the view raises
    /// JSInvokedCSharp. Navigation is reported (and can be cancelled from Navigating), new-window requests are raised or shown
    /// in a popup web view, and base64 downloads are handed to DownloadedFile. The script and navigation delegates work
    /// through the WebView itself; a platform handler may replace them, and calls the Send/Handle members for what only
    /// the platform sees (the page's script, new windows, downloads).
    /// </summary>
    public class HybridWebView : WebView
    {
        /// <summary>The script that defines invokeCSharpAction on each page; the handler's bridge object is named BridgeName.</summary>
        public const string BridgeName = "csharpBridge";
        public const string BridgeScript = "function invokeCSharpAction(data) { " + BridgeName + ".invokeAction('' + data); }";

        public string JSAlertCancelText { get; set; } = "Cancel";
        public string JSAlertConfirmText { get; set; } = "Confirm";
        public string JSAlertSubmitText { get; set; } = "Submit";
        public string JSAlertOkText { get; set; } = "OK";

        public bool CanAutoPlayVideo { get; set; }
        public Action<string> LogInfo { get; set; } = _ => { };

        /// <summary>Script run when each page starts loading, before the page's own scripts.</summary>
        public string OnPageStartJS { get; set; } = string.Empty;

        /// <summary>Runs a script in the page and hands its result (as a string) to the callback.</summary>
        public Action<string, Action<string>> EvaluteJavascript { get; set; }

        /// <summary>Adds a script to the current page.</summary>
        public Action<string> InjectUserScript { get; set; }

        /// <summary>Cancels the navigation being reported by Navigating.</summary>
        public Action CancelNavigation { get; set; }

        /// <summary>Shows the URL in a popup web view over this one.</summary>
        public Action<string> TriggerPopupForUrl { get; set; }

        /// <summary>Receives a downloaded file as a data:…;base64, URI.</summary>
        public Action<string> DownloadedFile { get; set; }

        public Action FileDownloadFailed { get; set; }

        public bool CanGoBackward => CanGoBack;

        public new event EventHandler<HybridWebNavigationEventArgs> Navigating;
        public new event EventHandler<HybridWebNavigationEventArgs> Navigated;
        public event EventHandler<HybridWebNavigationEventArgs> TryingToOpenNewWindow;
        public event EventHandler<JSInvokeCSharpEventArgs> JSInvokedCSharp;
        public event EventHandler<PopupWebViewWasShownEventArgs> PopupWebViewWasShown;
        public event EventHandler<PopupWebViewWasDismissedEventArgs> PopupWebViewWasDismissed;

        private bool _CancelRequested;

        public HybridWebView()
        {
            base.Navigating += WebViewNavigating;
            base.Navigated += WebViewNavigated;

            EvaluteJavascript = async (script, callback) =>
            {
                var result = await EvaluateJavaScriptAsync(script);
                callback?.Invoke(result ?? "null");
            };
            InjectUserScript = script => EvaluateJavaScriptAsync(script);
            CancelNavigation = () => _CancelRequested = true;
            TriggerPopupForUrl = ShowPopup;
        }

        public void ClearCookies()
        {
            Handler?.Invoke(nameof(ClearCookies));
        }

        /// <summary>Called by the handler when the page's script calls invokeCSharpAction.</summary>
        public void HandleScriptReceived(string data)
        {
            JSInvokedCSharp?.Invoke(this, new JSInvokeCSharpEventArgs { Data = data });
        }

        /// <summary>Called by the handler before it loads a URL; a listener may call CancelNavigation.</summary>
        public void SendNavigating(string url)
        {
            LogInfo?.Invoke($"Navigating {url}");
            Navigating?.Invoke(this, new HybridWebNavigationEventArgs { Url = url });
        }

        public void SendNavigated(string url)
        {
            LogInfo?.Invoke($"Navigated {url}");
            Navigated?.Invoke(this, new HybridWebNavigationEventArgs { Url = url });
        }

        public void SendTryingToOpenNewWindow(string url)
        {
            TryingToOpenNewWindow?.Invoke(this, new HybridWebNavigationEventArgs { Url = url });
        }

        public void SendPopupWebViewShown(string url)
        {
            PopupWebViewWasShown?.Invoke(this, new PopupWebViewWasShownEventArgs { ForUrl = url });
        }

        public void SendPopupWebViewDismissed(string url)
        {
            PopupWebViewWasDismissed?.Invoke(this, new PopupWebViewWasDismissedEventArgs { ForUrl = url });
        }

        private void WebViewNavigating(object? sender, WebNavigatingEventArgs e)
        {
            _CancelRequested = false;
            SendNavigating(e.Url);
            e.Cancel = _CancelRequested;
        }

        private void WebViewNavigated(object? sender, WebNavigatedEventArgs e)
        {
            if (e.Result == WebNavigationResult.Success)
                SendNavigated(e.Url);
        }

        /// <summary>Shows the URL in a web view on a modal page over this one until the person closes it.</summary>
        private async void ShowPopup(string url)
        {
            var navigation = Window?.Page?.Navigation ?? Application.Current?.MainPage?.Navigation;
            if (navigation is null)
                return;

            var close = new Button { Text = JSAlertOkText };
            var popupWebView = new WebView { Source = url };
            var layout = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
            layout.Add(close, 0, 0);
            layout.Add(popupWebView, 0, 1);
            var popup = new ContentPage { Content = layout };

            close.Clicked += async (_, _) =>
            {
                await navigation.PopModalAsync();
                SendPopupWebViewDismissed(url);
            };
            await navigation.PushModalAsync(popup);
            SendPopupWebViewShown(url);
        }
    }
}
