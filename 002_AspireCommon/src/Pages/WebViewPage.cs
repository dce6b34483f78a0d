/*
 * Shows a URL full screen in a HybridWebView, with a close button overlaid at the top end. The URL
 * is kept from construction and loaded each time the page appears. It is replaced with a blank
 * page when the page disappears, and the Navigated handler is attached and detached alongside.
 * After each navigation, a script restyles the page and rebuilds its jsPlumb drawing.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Plugin;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.ApplicationModel;

namespace Aspire.Common.Pages;

/// <summary>
/// Displays a URL in WebView
/// </summary>
public class WebViewPage : BasePage
{
    //Local Components
    private readonly CommonButton _Back;
    private readonly HybridWebView _webView;

    //Local Variables
    private readonly Grid _ContentLayout;
    /// <summary>
    /// Kept apart from the view's Source because Source is blanked on disappearing and has to be
    /// restored from here on the next appearance.
    /// </summary>
    private readonly string _URL;

    public WebViewPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, string url) : base (statusIndicator, announcementService, true)
    {
        //Local Components
        _Back = new CommonButton() { Icon = IconSet.fas_Xmark, ForegroundColor = ColorUtils.AppColor("TextColor"), BackgroundColor = ColorUtils.AppColor("CardColor"), ButtonType = CommonButtonType.Elevated, Margin = 8, ZIndex = 1 };
        _webView = new HybridWebView() { ZIndex = 0};

        //Local Variables
        _ContentLayout = new Grid();
        _URL = string.Empty;

        //Initialize the page
        HideNavBar(true, true);

        //Assign URL
        _URL = url;

        //Attach Components
        _ContentLayout.Add(_Back.Top().End());
        // The web view is added after the button into the same cell. The ZIndex values of 0 and 1
        // keep the button drawn on top.
        _ContentLayout.Add(_webView);

        Page.Content = _ContentLayout;

        //Attach Events
        _Back.Clicked += GoBack;
    }

    ~WebViewPage()
    {
        //Detach Events
        _Back.Clicked -= GoBack;
    }

    //EVENT: Back button pressed
    private void GoBack(object? sender, EventArgs e)
    {
        // Pops from the navigation stack, not a modal stack; the returned task is not awaited.
        Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _webView.Source = _URL;
        _webView.Navigated += Navigated;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _webView.Navigated -= Navigated;
        // Unloads the site while the page is hidden. OnAppearing sets the stored URL again, so
        // returning to the page reloads it from the start.
        _webView.Source = "about:blank";
    }

    //EVNET: URL Navigated
    private void Navigated(object? sender, HybridWebNavigationEventArgs e)
    {
        // The script call is dispatched to the main thread, whatever thread raises Navigated. The
        // script appends a style element that hides one banner div and overrides column and margin
        // rules. After 250 ms it removes every jsPlumb endpoint, connector, overlay and set
        // element, then calls the page's jsPlumbLoad. The removal loops run backward because
        // getElementsByClassName returns live collections that shrink as nodes are removed.
        // Errors, including a missing jsPlumbLoad, are logged to the console, and the empty
        // callback discards the result.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            //Inject CSS
            _webView.EvaluteJavascript(@"
            (function addInStyling() {
                function cleanJSPlumbEndpoints() {
                    var endpoints = document.getElementsByClassName('_jsPlumb_endpoint');
                    for (var epIndx = endpoints.length - 1; epIndx >= 0; epIndx--) {
                        endpoints[epIndx].parentNode.removeChild(endpoints[epIndx]);
                    }
                    var connectors = document.getElementsByClassName('_jsPlumb_connector');
                    for (var cIndx = connectors.length - 1; cIndx >= 0; cIndx--) {
                        connectors[cIndx].parentNode.removeChild(connectors[cIndx]);
                    }
                    var overlays = document.getElementsByClassName('_jsPlumb_overlay');
                    for (var oIndx = overlays.length - 1; oIndx >= 0; oIndx--) {
                        overlays[oIndx].parentNode.removeChild(overlays[oIndx]);
                    }
                    var plumbSets = document.getElementsByClassName('jsPlumbSet');
                    for (var psIndx = plumbSets.length - 1; psIndx >= 0; psIndx--) {
                        plumbSets[psIndx].parentNode.removeChild(plumbSets[psIndx]);
                    }
                }

                var head = document.getElementsByTagName('head')[0];
                var style = document.createElement('style');
                style.setAttribute('type', 'text/css');
                style.innerHTML = '#amabTryItOutBannedDiv { display:none !important; } .col1 { margin: 0 !important; }  .QuestionEntry { margin: 10px 8px 8px 8px !important; } .jsPlumb-container .source { margin-left: 0px !important; }  .jsPlumb-container .target { margin-left: 64px !important; margin-right: 0px !important; } .col2 { float: right; } .col2_2 { width: 50% !important; }';
                head.appendChild(style);

                setTimeout(() => {
                    try { 
                        cleanJSPlumbEndpoints();
                        jsPlumbLoad(); 
                    } catch (e) { console.log(e); }
                }, 250);
            })()",
            (data) => { });
        });
    }
}
