/*
 * Shows a web admin site in a hybrid web view, framed by a native title bar and a
 * back/home/forward bottom bar. NETAdminViewingPage hides the base nav bar and hosts a
 * NETAdminViewingView. The view first loads a dashboard redirect URL from the domain service and
 * reissues navigations so they carry isMobile=1. After a debounced Navigated event it either jumps
 * from the dashboard to the requested page URL, or reveals the page, hides the site headers and
 * injects styles and a message listener. Print and PNG messages from that listener come back
 * through RunCSharp. The web view stays transparent, with a loading indicator, from each
 * navigation start until a page is revealed.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using static Microsoft.Maui.Controls.VisualElement;

namespace Aspire.Common.Pages
{
    public class NETAdminViewingPage : BasePage
    {
        public NETAdminViewingPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announceService, IDomainService domainService, ITrainingService trainingService, 
            string title, string pageURL, Action openFlyout, bool isModal, bool shouldDoSpecialHideOfNav = true) : 
            base(statusIndicator, announceService, showNavBar: shouldDoSpecialHideOfNav)
        {
            HideNavBar(true, true);

            // isModal is passed as isFlyoutEnabled and isClosable is false, so the view's
            // back/flyout button is visible only when isModal is true.
            Page.Content = new NETAdminViewingView(statusIndicator, domainService, trainingService, title, pageURL, openFlyout, isModal, false);
        } 
    }

    public partial class NETAdminViewingView : ContentView, IStatusReadyPage
    {
        private readonly IStatusIndicatorManager _StatusIndicator;
        private readonly IDomainService _DomainService;
        private readonly ITrainingService _TrainingService;
        private readonly LanguageService LangService = LanguageService.Instance!;

        // Layout and global controls
        private readonly Border _SimpleNav, _BackButtonContainer;
        private readonly IconImage _BackImage;
        private readonly Label _PageTitle;
        public readonly Plugin.HybridWebView WebView;
        /// <summary>
        /// The target page URL. The first arrival on the dashboard adds isMobile=1 to it, and it is
        /// compared with the web view source to decide whether back is allowed.
        /// </summary>
        private string _PageURL;

        // Bottom nav
        private readonly Grid _BottomNavOptions;
        private readonly IconImage _BackButton, _GoForwardButton, _HomeButton;

        // Extra utility
        private Debouncer _NavigatedDebouncer;

        public Grid PageLayout { get; set; }

        public NETAdminViewingView(IStatusIndicatorManager statusIndicator, IDomainService domainService, ITrainingService trainingService,
            string title, string pageURL, Action openFlyout, bool isFlyoutEnabled = false, bool isClosable = true)
        {
            _StatusIndicator = statusIndicator;
            _DomainService = domainService;
            _TrainingService = trainingService;
            _PageURL = pageURL;
            _NavigatedDebouncer = new Debouncer(0.5);

            // With an openFlyout action the button shows a bars icon and opens the flyout; without
            // one it shows a chevron and pops the navigation stack.
            _BackImage = new IconImage
            {
                Icon = openFlyout != null ? IconSet.fas_Bars : IconSet.fas_Chevron_Left,
                IconSize = 25,
                IconColor = ColorUtils.AppColor("TextColor")
            };
            _BackButtonContainer = new Border
            {
                Stroke = Colors.Transparent,
                BackgroundColor = Colors.Transparent,
                WidthRequest = 30,
                HeightRequest = 30,
                IsVisible = isFlyoutEnabled || isClosable,
                Content = _BackImage
            };
            _BackButtonContainer.TapGesture(async () =>
            {
                if (openFlyout != null)
                {
                    openFlyout();
                    return;
                }
                await Navigation.PopAsync();
            });

            _PageTitle = new Label
            {
                Text = title,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorUtils.AppColor("TextColor")
            };

            _SimpleNav = new Border
            {
                Padding = 8,
                StrokeThickness = 0,
                BackgroundColor = ColorUtils.AppColor("CardColor"),
                Content = new Grid
                {
                    ColumnDefinitions = Columns.Define(30, Star, 30),
                    Children = { _BackButtonContainer.Column(0), _PageTitle.Column(1).Center() }
                }
            };

            // The three handlers subscribed here are detached in the finalizer.
            WebView = new Plugin.HybridWebView();
            WebView.Navigating += Navigating;
            WebView.Navigated += Navigated;
            WebView.JSInvokedCSharp += RunCSharp;

            _BackButton = new IconImage { Icon = IconSet.fas_Chevron_Left, IconSize = 25, IconColor = Color.FromRgb(174, 174, 178) };
            _BackButton.TapGesture(() =>
            {
                // Back works only when history exists and the current source differs from
                // _PageURL, so from the target page itself the earlier dashboard redirect cannot
                // be reached.
                if (WebView.CanGoBackward && WebView.Source.ToString() != _PageURL) WebView.GoBack();
            });
            _GoForwardButton = new IconImage { Icon = IconSet.fas_Chevron_Right, IconSize = 25, IconColor = Color.FromRgb(174, 174, 178) };
            _GoForwardButton.TapGesture(() =>
            {
                if (WebView.CanGoForward) WebView.GoForward();
            });
            _HomeButton = new IconImage { Icon = IconSet.fas_House, IconSize = 25, IconColor = ColorUtils.AppColor("TextColor") };
            // Home reloads _PageURL, which by this point may already include the added isMobile=1.
            _HomeButton.TapGesture(() => WebView.Source = _PageURL);

            _BottomNavOptions = new Grid
            {
                Padding = 12,
                ColumnDefinitions = Columns.Define(Star, Star, Star),
                BackgroundColor = ColorUtils.AppColor("CardColor"),
                Children = { _BackButton.Column(0), _HomeButton.Column(1), _GoForwardButton.Column(2) }
            };

            // The title bar and bottom bar take their natural height, and the web view fills the
            // row between them.
            PageLayout = new Grid
            {
                RowDefinitions = Rows.Define(Auto, Star, Auto),
                Children = { _SimpleNav.Row(0), WebView.Row(1), _BottomNavOptions.Row(2) }
            };
            Content = PageLayout;

            // LoadDashboard is async void, so the constructor returns before the redirect URL
            // arrives.
            LoadDashboard();
        }

        ~NETAdminViewingView()
        {
            WebView.Navigating -= Navigating;
            WebView.Navigated -= Navigated;
            WebView.JSInvokedCSharp -= RunCSharp;
        }

        private async void LoadDashboard()
        {
            WebView.Opacity = 0;
            // The view is hidden and the loading indicator shown until Navigated reveals the
            // finished page.
            _StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"]);

            WebView.Source = await _DomainService.GetWebViewRedirect("dashboard", "0");
        }

        private void Navigating(object sender, Plugin.HybridWebNavigationEventArgs e)
        {
            // Every navigation start hides the view again, including the reissued ones below.
            _StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"]);
            WebView.Opacity = 0;

            if (string.IsNullOrEmpty(e.Url))
            {
                return;
            }

            // Force no nav when content2 is present
            if (e.Url.Contains("content2"))
            {
                return;
            }

            // A URL without isMobile=1 is cancelled and requested again with it appended;
            // "/Admin/Users" becomes "/Admin/Users?isMobile=1" and "/Admin/Users?id=4" becomes
            // "/Admin/Users?id=4&isMobile=1". The new request comes back through this handler, now
            // with the flag, and proceeds.
            if (!e.Url.Contains("isMobile=1"))
            {
                WebView.CancelNavigation();
                if (e.Url.Contains("?"))
                {
                    WebView.Source = e.Url + "&isMobile=1";
                }
                else
                {
                    WebView.Source = e.Url + "?isMobile=1";
                }
            }
        }

        private void Navigated(object sender, Plugin.HybridWebNavigationEventArgs e)
        {
            // An empty URL reveals the view and dismisses the indicator right away, without the
            // debounced work.
            if (string.IsNullOrEmpty(e.Url))
            {
                WebView.Opacity = 1;
                _StatusIndicator.Dismiss();
                return;
            }

            // Because this is a web view, doing a lot of work in response to the redraws is harmful.
            // Putting it on a debounce instead of letting it spam refreshes will stop initial start jitter.
            _NavigatedDebouncer.Debounce(() =>
            {
                // Top bar buttons
                if (WebView.CanGoForward)
                {
                    _GoForwardButton.IconColor = ColorUtils.AppColor("TextColor");
                }
                else
                {
                    // The grey 174,174,178 marks a disabled button, and the back test repeats the
                    // one in the back button's tap handler so colour and behaviour agree.
                    _GoForwardButton.IconColor = Color.FromRgb(174, 174, 178);
                }

                if (WebView.CanGoBackward && WebView.Source.ToString() != _PageURL)
                {
                    _BackButton.IconColor = ColorUtils.AppColor("TextColor");
                }
                else
                {
                    _BackButton.IconColor = Color.FromRgb(174, 174, 178);
                }

                // Landing on a '/Dashboard' URL, the initial redirect, sends the view on to
                // _PageURL. isMobile=1 is added once, so "/Reports" becomes "/Reports?isMobile=1"
                // and "/Reports?id=2" becomes "/Reports?id=2&isMobile=1". The indicator stays up
                // because that navigation starts the cycle again.
                if (e.Url.Contains("/Dashboard"))
                {
                    if (_PageURL.Contains("?"))
                    {
                        if (!_PageURL.Contains("isMobile=1")) _PageURL += "&isMobile=1";
                    }
                    else
                    {
                        _PageURL += "?isMobile=1";
                    }
                    WebView.Source = _PageURL;
                }
                else
                {
                    _StatusIndicator.Dismiss();
                    WebView.Opacity = 1;
                    // The site's own header sections are hidden because the native bars replace
                    // them; the script results are ignored.
                    WebView.EvaluteJavascript("document.getElementById(\"BlankThemeBody_headersection\").style.display = 'none';", (string _) => { });
                    WebView.EvaluteJavascript("document.getElementById('header').style.display = 'none'", (string _) => { });
                    // The style is appended on every revealed navigation. The
                    // window.addedMsgListener flag keeps the message listener to one per document.
                    // Only 'event-action' messages containing 'print-' and 'copy-link' messages
                    // containing 'data:' are forwarded.
                    WebView.EvaluteJavascript($@"
(function loadAdminPage() {{
    try {{
        var styleStr = '#amabTryItOutBannedDiv {{ display:none !important; }} .modal-dialog {{ width: 100% !important; max-width: 100% !important; margin: 0 !important; }}';

        var head = document.getElementsByTagName('head')[0];

        var style = document.createElement('style');
        style.setAttribute('type', 'text/css');
        style.innerHTML = styleStr;
        head.appendChild(style);
        
        if (Object.hasOwn(window, 'addedMsgListener')) {{
            return 'success';
        }}
        
        window.addEventListener('message', (event) => {{
            if (!event.data) return;

            if (event.data.origin == 'event-action') {{
                if (event.data.triggered.includes('print-')) {{
                    invokeCSharpAction(event.data.triggered);
                }}
            }} else if (event.data.origin == 'copy-link') {{
                if (event.data.triggered.includes('data:')) {{
                    invokeCSharpAction(event.data.triggered);
                }}
            }}
        }});
        window.addedMsgListener = 1;

        return 'success';
    }} catch (e) {{
        return `failure-${{e}}`;
    }}
}})()", (string _) => { });
                }
            });
        }

        /// <summary>
        /// Empty data is ignored, and the rest runs on the main thread. 'print-42' parses to 42 and
        /// prints that attendee list, while 'print-abc' fails to parse and is ignored. A PNG data
        /// URL is saved as "download.png" from its base64 payload, and other data URL types are
        /// ignored.
        /// </summary>
        private void RunCSharp(object sender, Plugin.JSInvokeCSharpEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (e.Data!.StartsWith("print-") && int.TryParse(e.Data.Replace("print-", ""), out var tID))
                {
                    UIUtils.PrintAttendeeList(_StatusIndicator, this, _TrainingService, tID);
                }
                else if (e.Data.StartsWith("data:image/png"))
                {
                    var base64 = e.Data.Replace("data:image/png;base64,", "");
                    var extension = "png";
                    UIUtils.FileSave(_StatusIndicator, this, "download", extension, base64);
                }
            });
        }
    }
}
