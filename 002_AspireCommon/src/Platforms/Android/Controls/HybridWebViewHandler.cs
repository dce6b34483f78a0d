/*
 * Extends MAUI's Android web view handler so HybridWebView can talk to the page and react to it.
 * ConnectHandler turns on multiple windows, registers the bridge object under BridgeName, installs
 * the client, chrome client and download listener, and fills the view's script and cancel
 * delegates with closures over the platform WebView. Cancelling uses a shared flag:
 * NavigationCancelled clears it, raises Navigating, and the view's CancelNavigation sets it if a
 * listener cancels during that call. Script alerts, confirms and prompts are shown through an
 * awaited Ask prompt and settled on the page's JsResult.
 */
using Android.Webkit;
using Aspire.Plugin;
using Java.Interop;
using Microsoft.Maui.Handlers;

namespace Aspire.Platforms.Android.Controls
{
    /// <summary>
    /// The Android side of HybridWebView: the page's script reaches the view through the csharpBridge interface, navigation,
    /// new windows, script dialogs and downloads are reported to it, and its script and navigation delegates act on the WebView.
    /// </summary>
    public class HybridWebViewHandler : AndroidWebViewHandler
    {
        /// <summary>
        /// Adds a ClearCookies command to the standard view commands, invoked by name from the
        /// view.
        /// </summary>
        public static CommandMapper<HybridWebView, HybridWebViewHandler> HybridWebViewCommandMapper = new(ViewCommandMapper)
        {
            [nameof(HybridWebView.ClearCookies)] = MapClearCookies,
        };

        /// <summary>
        /// Cleared before each page-made navigation is reported and set if a listener cancels
        /// during that report.
        /// </summary>
        bool _NavigationCancelled;

        /// <summary>
        /// Passing the base Mapper keeps the standard property mappings alongside the extended
        /// command mapper.
        /// </summary>
        public HybridWebViewHandler() : base(Mapper, HybridWebViewCommandMapper) { }

        HybridWebView HybridView => (HybridWebView)VirtualView;

        protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);
            // AndroidWebViewHandler's settings, with new windows allowed: only then does Android report them (OnCreateWindow).
            platformView.Settings.SetSupportMultipleWindows(true);
            platformView.Settings.JavaScriptCanOpenWindowsAutomatically = true;

            platformView.AddJavascriptInterface(new JSBridge(this), HybridWebView.BridgeName);
            platformView.SetWebViewClient(new HybridWebViewClient(this));
            platformView.SetWebChromeClient(new HybridWebChromeClient(this));
            platformView.SetDownloadListener(new HybridDownloadListener(this));

            var webView = HybridView;
            // The view's own cancel delegate is captured before it is replaced, so a cancel still
            // runs it first and then stops loading.
            var cancelOnView = webView.CancelNavigation;
            // The callback gets the string form of the Java result, or "null" when there is none.
            webView.EvaluteJavascript = (script, callback) => platformView.EvaluateJavascript(script, new ValueCallback(callback));
            // Runs the script without waiting for a result.
            webView.InjectUserScript = script => platformView.EvaluateJavascript(script, null);
            webView.CancelNavigation = () =>
            {
                // A navigation the view itself reports (its Source) is cancelled there; one the page makes is stopped here.
                _NavigationCancelled = true;
                cancelOnView?.Invoke();
                platformView.StopLoading();
            };
        }

        public static void MapClearCookies(HybridWebViewHandler handler, HybridWebView webView, object args)
        {
            // CookieManager is process-wide, so this removes the cookies of every WebView in the
            // app, then flushes so the removal is persisted.
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }

        /// <summary>Reports a navigation the page makes; true when a Navigating listener cancelled it.</summary>
        bool NavigationCancelled(string url)
        {
            // Reset first so an earlier cancel can't carry over; the flag is seen only if
            // SendNavigating runs its listeners before returning.
            _NavigationCancelled = false;
            HybridView.SendNavigating(url);
            return _NavigationCancelled;
        }

        sealed class JSBridge(HybridWebViewHandler handler) : Java.Lang.Object
        {
            /// <summary>
            /// Exposed to the page as invokeAction on the bridge object. Android calls it off the
            /// UI thread, so the data is passed to the main thread before it reaches the view.
            /// </summary>
            [JavascriptInterface]
            [Export("invokeAction")]
            public void InvokeAction(string data)
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => handler.HybridView?.HandleScriptReceived(data));
            }
        }

        sealed class ValueCallback(Action<string> callback) : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value) => callback?.Invoke(value?.ToString() ?? "null");
        }

        sealed class HybridWebViewClient(HybridWebViewHandler handler) : WebViewClient
        {
            /// <summary>
            /// Returning true stops the WebView from loading the URL, so any Navigating listener
            /// that cancels blocks the request.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
                => handler.NavigationCancelled(request.Url.ToString());

            public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                // Injected at every page start, since a new page does not keep the previous page's
                // scripts; the optional OnPageStartJS runs after it.
                view.EvaluateJavascript(HybridWebView.BridgeScript, null);
                if (!string.IsNullOrEmpty(handler.HybridView.OnPageStartJS))
                    view.EvaluateJavascript(handler.HybridView.OnPageStartJS, null);
            }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                handler.HybridView.SendNavigated(url);
            }
        }

        sealed class HybridWebChromeClient(HybridWebViewHandler handler) : WebChromeClient
        {
            public override bool OnCreateWindow(global::Android.Webkit.WebView view, bool isDialog, bool isUserGesture, global::Android.OS.Message resultMsg)
            {
                // The URL comes from the hit-test result of the last touch, so a window opened by
                // script with no link under the touch is not reported. Returning false means no
                // window is created.
                var url = view.GetHitTestResult().Extra;
                if (!string.IsNullOrEmpty(url))
                    handler.HybridView.SendTryingToOpenNewWindow(url);
                return false;
            }

            public override bool OnJsAlert(global::Android.Webkit.WebView view, string url, string message, JsResult result)
            {
                // Returning true means the dialog is handled here, and the JsResult is settled
                // later by the answer callback.
                Ask(message, null, [handler.HybridView.JSAlertOkText], _ => result.Confirm());
                return true;
            }

            public override bool OnJsConfirm(global::Android.Webkit.WebView view, string url, string message, JsResult result)
            {
                var webView = handler.HybridView;
                Ask(message, null, [webView.JSAlertConfirmText, webView.JSAlertCancelText], answer =>
                {
                    // Any answer other than the confirm text cancels, including a dismissal.
                    if (answer == webView.JSAlertConfirmText) result.Confirm();
                    else result.Cancel();
                });
                return true;
            }

            public override bool OnJsPrompt(global::Android.Webkit.WebView view, string url, string message, string defaultValue, JsPromptResult result)
            {
                var webView = handler.HybridView;
                // With no choices, the prompt shows the labels in its question and starts from the
                // default value. A null answer cancels, while any text, even empty, confirms.
                Ask($"{message} ({webView.JSAlertSubmitText} / {webView.JSAlertCancelText})", defaultValue ?? string.Empty, [], answer =>
                {
                    if (answer != null) result.Confirm(answer);
                    else result.Cancel();
                });
                return true;
            }

            /// <summary>
            /// The method returns at the await, so the dialog overrides return true before the user
            /// answers.
            /// </summary>
            static async void Ask(string question, string initial, string[] choices, Action<string> answered)
                => answered(await Microsoft.Maui.Screen.Ask(question, initial, choices));
        }

        sealed class HybridDownloadListener(HybridWebViewHandler handler) : Java.Lang.Object, IDownloadListener
        {
            public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
            {
                // Only data: URLs, whose content is in the URL itself, are passed on; any other
                // download raises FileDownloadFailed.
                if (url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                    handler.HybridView.DownloadedFile?.Invoke(url);
                else
                    handler.HybridView.FileDownloadFailed?.Invoke();
            }
        }
    }
}
