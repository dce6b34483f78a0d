/*
 * Shows the page at the view model's RedirectUrl in a HybridWebView and keeps a loading indicator
 * up until the page contains the signing popup element. OnAppearing subscribes the web view
 * events, clears cookies, rebinds the source and starts a background loop that checks the page
 * through JavaScript every 250 ms. OnDisappearing undoes the subscriptions, blanks the source and
 * cancels that loop. Once the popup is found, the indicator is dismissed and a script sets the
 * embedded PDF viewer's zoom. After the first navigation to a real URL, a one-time script adds a
 * viewport tag and hides a banner.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;
using Aspire.Plugin;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class SigningPage : BasePage
{
    /// <summary>
    /// Casts BindingContext, so it throws InvalidCastException if the context is ever replaced with
    /// another type.
    /// </summary>
    public SigningViewModel SigningViewModel => (SigningViewModel)BindingContext;

    private readonly IStatusIndicatorManager _indicatorManager;

    HybridWebView _webView = new();

    /// <summary>
    /// Set by the poll callback when the popup element exists, which ends the polling loop; reset
    /// in OnAppearing so each appearance polls again.
    /// </summary>
    private bool _IsPanelShowing = false;

    /// <summary>
    /// Replaced by each StartCheckingForSignPanel call and cancelled in OnDisappearing.
    /// </summary>
    private CancellationTokenSource _PanelCheck = new();

    /// <summary>
    /// Never reset, so the cleanup script runs once per page instance, even across re-appearances.
    /// </summary>
    private bool _injectedUserScript;

    public SigningPage(IStatusIndicatorManager statusIndicatorManager,
                       IAnnouncementService announcementService,
                       SigningViewModel viewModel) : base(statusIndicatorManager, announcementService, true)
    {
        _indicatorManager = statusIndicatorManager;
        BindingContext = viewModel;
        
        PageTitle.Text = LangService["ESign"].ToString();
        NavBar.IsBackEnabled = true;
        NavBar.IsFlyoutEnabled = false;

        _webView.SetBinding(HybridWebView.SourceProperty, "RedirectUrl");
        _webView.JSAlertCancelText = LangService["Cancel"].ToString();
        _webView.JSAlertConfirmText = LangService["Confirm"].ToString();
        _webView.JSAlertSubmitText = LangService["Submit"].ToString();
        _webView.JSAlertOkText = LangService["OK"].ToString();

        Page.Content = new Grid
        {
            Children =
                        {
                            _webView
                        }
        };

    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Stays visible until the poll finds the popup and dismisses it.
        _indicatorManager.ShowLoadingWithStatus(new(this), LangService["Loading"].ToString() + "...");

        _webView.Navigating += Navigating;

        _webView.Navigated += Navigated;

        _webView.JSInvokedCSharp += RunCSharpFromJS;

        _webView.TryingToOpenNewWindow += TryingToOpenNewWindow;

        _webView.PopupWebViewWasShown += PopupShown;

        _webView.PopupWebViewWasDismissed += PopupDismissed;

        _webView.ClearCookies();

        // OnDisappearing assigns Source directly, which replaces the binding, so the binding must
        // be set again here for the page to reload.
        _webView.SetBinding(HybridWebView.SourceProperty, "RedirectUrl");

        _IsPanelShowing = false;

        StartCheckingForSignPanel();
    }

    protected override void OnDisappearing()
    {
        _webView.Navigating -= Navigating;

        _webView.Navigated -= Navigated;

        _webView.JSInvokedCSharp -= RunCSharpFromJS;

        _webView.TryingToOpenNewWindow -= TryingToOpenNewWindow;

        _webView.PopupWebViewWasShown -= PopupShown;

        _webView.PopupWebViewWasDismissed -= PopupDismissed;

        _webView.CancelNavigation();

        // An empty source produces a navigation that Navigated ignores, so the injection script is
        // not triggered by it.
        _webView.Source = "";

        _PanelCheck.Cancel();

        base.OnDisappearing();
    }

    void StartCheckingForSignPanel()
    {
        // The loop checks its own local token, so a quick disappear and reappear cancels the old
        // loop without stopping the new one.
        var panelCheck = _PanelCheck = new CancellationTokenSource();
        Task.Run(async () =>
        {
            while (!_IsPanelShowing && !panelCheck.IsCancellationRequested)
            {
                // The loop runs on a thread-pool thread while the JavaScript call is made on the
                // main thread; if EvaluteJavascript is null, nothing runs and polling continues.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _webView.EvaluteJavascript?.Invoke(@"(function checkForModal() {
                    var modal = document.getElementById('ySignDocumentEditPopupModal');

                    return modal != null;
                    })()",
                        result =>
                        {
                            // Either string is taken as "found".
                            if (result == "true" || result == "1")
                            {
                                // Ends the while loop at its next check.
                                _IsPanelShowing = true;

                                _indicatorManager.Dismiss();

                                // Every 250 ms this checks whether 'signatureModal' is gone; once
                                // it is, it stops the interval and, 1 s later, sets the embedded
                                // PDF viewer's scale to 0.35. The interval id is stored on
                                // document so the callback can clear it.
                                _webView.EvaluteJavascript?.Invoke(@"
(function () {
    document.esignTimerChecks = setInterval(() => {
        if (!document.getElementById('signatureModal')) {
            clearInterval(document.esignTimerChecks);
            setTimeout(() => {
                document
                    .getElementById('ifrmYSignEditorTest')
                    .contentWindow
                    .PDFViewerApplication
                    .pdfViewer
                    .currentScaleValue = 0.35;
            }, 1000);
        }
    }, 250);
})()", _ => { });
                            }
                        });
                });

                // 250 ms between checks gives about four checks per second until the popup appears
                // or the token is cancelled.
                await Task.Delay(250);
            }
        });
    }

    private void PopupDismissed(object? sender, PopupWebViewWasDismissedEventArgs e)
    {
    }

    private void PopupShown(object? sender, PopupWebViewWasShownEventArgs e)
    {
    }

    void TryingToOpenNewWindow(object? sender, HybridWebNavigationEventArgs e)
    {
    }

    void RunCSharpFromJS(object? sender, JSInvokeCSharpEventArgs e)
    {
    }

    void Navigated(object? sender, HybridWebNavigationEventArgs e)
    {
        // Skips empty URLs and about:blank, such as the navigation caused by blanking the source.
        if (!string.IsNullOrEmpty(e.Url) && e.Url != "about:blank")
        {
            InjectUserScript();
        }
    }

    void Navigating(object? sender, HybridWebNavigationEventArgs e)
    {
    }

    private void InjectUserScript()
    {
        if (_injectedUserScript)
        {
            return;
        }

        // Polls every 100 ms until readyState is complete. It then appends a viewport meta tag
        // that disables user zoom and a style that hides the element with that id.
        var content = @"
        var cssCleanupInterval = setInterval(function () {
            if (document.readyState == 'complete') {
                clearInterval(cssCleanupInterval);
                
                var meta = document.createElement('meta');
                meta.name = 'viewport';
                meta.content = 'width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no';
                var head = document.getElementsByTagName('head')[0];
                head.appendChild(meta);

                var style = document.createElement('style');
                style.setAttribute('type', 'text/css');
                style.innerHTML = '#amabTryItOutBannedDiv { display:none !important; }';
                head.appendChild(style);
            }
        }, 100);";

        _webView.EvaluteJavascript(content, _ => { });

        _injectedUserScript = true;
    }
}
