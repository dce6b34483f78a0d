/*
 * Shows a web-hosted catalog inside a hybrid web view, under a native bar with a back button, a
 * title and a filters icon. The constructor builds the layout, subscribes to the web view's events
 * and starts Fetch, which asks the domain service for the catalog URL while a loading status is
 * shown. After each real navigation, Navigated waits, appends the extra query text once, then
 * dismisses the status and injects a script. That script replaces page functions so they send
 * short string messages back, which are handled on the main thread to push native pages or hide
 * and show the bar. Navigating intercepts some URLs before they load: it pops the page, opens the
 * mail composer or cancels the request.
 */
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;


namespace Aspire.Common.Pages;


/// <summary>
/// Implements IStatusReadyPage so the page can be handed, as a weak reference, to the status
/// indicator while loading.
/// </summary>
public class CatalogViewOld : ContentView, Components.IStatusReadyPage
{
    private readonly Services.LanguageService LangService;

    private readonly Border _SimpleNav;
    private readonly Border _BackButtonContainer;
    public readonly Label PageTitle;
    public Grid PageLayout { get; set; }

    private readonly ITrainingService _trainingService;
    private readonly IDomainService _domainService;
    
    private readonly Components.IStatusIndicatorManager _statusIndicator;

    private readonly Grid _webViewHolder;

    private readonly Plugin.HybridWebView _webView;

    /// <summary>
    /// Set once the user script has been injected; Navigated checks it so later navigations only
    /// dismiss the status and the script is not injected again.
    /// </summary>
    private bool _injectedUserScript;

    private readonly Components.IconImage _FiltersIcon;

    /// <summary>
    /// Guards Fetch so the catalog source is only requested once per view.
    /// </summary>
    private bool _fetchedAlready;

    /// <summary>
    /// Kept in a field so both alert callbacks can remove the same alert from the layout.
    /// </summary>
    private Border? _lpTakeVideoAlert;

    /// <summary>
    /// Query text appended to the loaded URL after the first navigation, then cleared so the append
    /// happens only once.
    /// </summary>
    private string _extraParams;

    public CatalogViewOld(Components.IStatusIndicatorManager statusIndicator, IDomainService domainService, ITrainingService trainingService, string extraParams, bool isBackEnabled, Action backAction)
    {
        LangService = Services.LanguageService.Instance;
        _statusIndicator = statusIndicator;
        _domainService = domainService;
        _trainingService = trainingService;
        _extraParams = extraParams;

        var backImage = new Components.IconImage { Icon = IconSet.fas_Chevron_Left, IconSize = 25, IconColor = ColorUtils.AppColor("TextColor") };
        _BackButtonContainer = new Border
        {
            Stroke = Colors.Transparent,
            BackgroundColor = Colors.Transparent,
            WidthRequest = 30,
            HeightRequest = 30,
            IsVisible = isBackEnabled,
            Content = backImage
        };
        // A supplied backAction takes precedence; only when it is null does the tap pop the
        // navigation stack.
        _BackButtonContainer.TapGesture(async () =>
        {
            if (backAction != null)
            {
                backAction();
                return;
            }
            await Navigation.PopAsync();
        });

        PageTitle = new Label
        {
            Text = LangService["Catalog"],
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            TextColor = ColorUtils.AppColor("TextColor")
        };

        _FiltersIcon = new Components.IconImage { Icon = IconSet.fas_Filter, IconSize = 25, IconColor = ColorUtils.AppColor("TextColor") };
        _FiltersIcon.TapGesture(ToggleFilters);

        _SimpleNav = new Border
        {
            Padding = 8,
            StrokeThickness = 0,
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            Content = new Grid
            {
                ColumnDefinitions = Columns.Define(30, Star, 30),
                Children = { _BackButtonContainer.Column(0), PageTitle.Column(1).Center(), _FiltersIcon.Column(2) }
            }
        };

        _webView = new Plugin.HybridWebView();
        _webView.Navigating += Navigating;
        _webView.Navigated += Navigated;
        _webView.JSInvokedCSharp += RunCSharpFromJS;
        _webView.TryingToOpenNewWindow += TryingToOpenNewWindow;
        _webView.PopupWebViewWasShown += PopupShown;
        _webView.PopupWebViewWasDismissed += PopupDismissed;

        _webViewHolder = new Grid { Children = { _webView } };

        // Row 0 sizes to the bar and row 1 takes the rest; HideNavBar and ShowNavBar move the web
        // view holder between these rows.
        PageLayout = new Grid
        {
            RowDefinitions = Rows.Define(Auto, Star),
            Children = { _SimpleNav.Row(0), _webViewHolder.Row(1) }
        };
        Content = PageLayout;

        Loaded += HasLoaded;
        Unloaded += HasUnloaded;

        // Fetch is async void and is not awaited, so the constructor returns before the catalog
        // URL is known.
        Fetch();
    }

    /// <summary>
    /// Detaches the six handlers added in the constructor, cancels any navigation and blanks the
    /// source, with the work queued to the main thread because the web view is a UI element.
    /// </summary>
    ~CatalogViewOld()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _webView.Navigating -= Navigating;
            _webView.Navigated -= Navigated;
            _webView.JSInvokedCSharp -= RunCSharpFromJS;
            _webView.TryingToOpenNewWindow -= TryingToOpenNewWindow;
            _webView.PopupWebViewWasShown -= PopupShown;
            _webView.PopupWebViewWasDismissed -= PopupDismissed;
            _webView.CancelNavigation.Invoke();
            _webView.Source = "";
        });
    }

    private void HasLoaded(object? sender, EventArgs e)
    {
        if (_webView != null)
        {
            // Waits 70 ms off the UI thread, then calls the page's ReloadBehindModal function on
            // the main thread and ignores its result.
            Task.Run(async () =>
            {
                await Task.Delay(70);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _webView.EvaluteJavascript.Invoke("ReloadBehindModal()", _ => { return; });
                    return;
                });
                return;
            });
        }
        
    }

    private void HasUnloaded(object? sender, EventArgs e)
    {
        
    }

    /// <summary>
    /// The flag is set only after the awaited source has been assigned.
    /// </summary>
    private async void Fetch()
    {
        if (_fetchedAlready)
        {
            return;
        }
        
        _statusIndicator.ShowLoadingWithStatus(new WeakReference<Components.IStatusReadyPage>(this), LangService["Loading"] + "...");

        // FetchCatalog can return null, in which case the web view is given a null source.
        _webView.Source = await FetchCatalog();

        _fetchedAlready = true;
        
    }

    private void PopupDismissed(object sender, Plugin.PopupWebViewWasDismissedEventArgs e)
    {
        
    }

    private void PopupShown(object sender, Plugin.PopupWebViewWasShownEventArgs e)
    {
        
    }

    private void TryingToOpenNewWindow(object sender, Plugin.HybridWebNavigationEventArgs e)
    {
        
    }

    private void RunCSharpFromJS(object? sender, Plugin.JSInvokeCSharpEventArgs e)
    {
        // DealWithJSData changes layout and calls Navigation, so the message is handled on the
        // main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            DealWithJSData(e.Data);
            return;
        });

    }

    /// <summary>
    /// Checks run in order and the first match returns; each uses Contains, then strips the prefix
    /// and parses the rest, so "course-12" becomes "12" and opens CoursePage(12), while "esign-7"
    /// opens ESignPage(7, ""). A prefix whose remainder does not parse falls through to the later
    /// checks.
    /// </summary>
    private void DealWithJSData(string data)
    {
        if (data.Contains("course-") && Int32.TryParse(data.Replace("course-", ""), out int courseId))
        {
            Navigation.PushAsync(PageFactory.CoursePage(courseId));
            return;
        }

        if (data.Contains("test-") && Int32.TryParse(data.Replace("test-", ""), out int testId))
        {
            Navigation.PushAsync(PageFactory.TestPage(testId));
            return;
        }

        if (data.Contains("survey-") && Int32.TryParse(data.Replace("survey-", ""), out int surveyId))
        {
            Navigation.PushAsync(PageFactory.SurveyPage(surveyId, 0, 0));
            return;
        }

        if (data.Contains("reference-") && Int32.TryParse(data.Replace("reference-", ""), out int referenceId))
        {
            Navigation.PushAsync(PageFactory.ReferencePage(referenceId));
            return;
        }

        if (data.Contains("esign-") && Int32.TryParse(data.Replace("esign-", ""), out int esignId))
        {
            Navigation.PushAsync(PageFactory.ESignPage(esignId, ""));
            return;
        }

        if (data.Contains("videoresponse||"))
        {
            // For "videoresponse||34||clip.mp4" the split gives three parts, so id is 34 and src
            // is "clip.mp4", which opens VideoPreview with currentProgress "Completed-clip.mp4".
            // For "videoresponse||34||" src is empty and TakeVideo(34) runs; any other part count
            // leaves id at -1 and src empty, so TakeVideo(-1) runs.
            var bits = data.Split("||");

            var id = -1;
            var src = "";

            if (bits.Length == 3)
            {
                if (Int32.TryParse(bits[1], out var tmpID))
                {
                    id = tmpID;
                }
                src = bits[2];
            }
            
            if (!string.IsNullOrEmpty(src))
            {
                Navigation.PushAsync(PageFactory.VideoPreview(new Models.LearningPlanStep() { pkStepID = id, currentProgress = "Completed-" + src }));
            }
            else
            {
                TakeVideo(id);
            }
            return;
        }

        // hidenav and shownav come from the script wrappers around the detail and learning plan
        // modals and their close buttons.
        if (data.Contains("hidenav"))
        {
            HideNavBar();
            return;
        }

        if (data.Contains("shownav"))
        {
            ShowNavBar();
            return;
        }
    }

    /// <summary>
    /// Removes the bar and stretches the web view holder over both rows so the web content fills
    /// the page.
    /// </summary>
    private void HideNavBar()
    {
        PageLayout.Children.Remove(_SimpleNav);
        _webViewHolder.Row(0);
        _webViewHolder.RowSpan(2);
    }

    private void ShowNavBar()
    {
        // ShowNavBar is also called from Navigating for catalog URLs, so the bar is added only
        // when it is not already a child.
        if (!PageLayout.Children.Contains(_SimpleNav))
        {
            PageLayout.Children.Add(_SimpleNav.Row(0));
        }
        
        _webViewHolder.Row(1);
        _webViewHolder.RowSpan(1);
    }

    private void TakeVideo(int id)
    {
        // The first callback only removes the alert; the second removes it and opens media capture
        // modally, for id 34 at the path "/mr/learningplanvideoresponse34".
        _lpTakeVideoAlert = UIUtils.TakeLPStepVideoAlert(this, id, LangService["Record Response"], IconSet.fas_Video, () =>
        {
            PageLayout.Children.Remove(_lpTakeVideoAlert);
        }, () =>
        {
            PageLayout.Children.Remove(_lpTakeVideoAlert);
            Navigation.PushModalAsync(PageFactory.MediaCapture($"/mr/learningplanvideoresponse{id}"));
        });

        // Display pixels divided by density give device-independent units: a 1080 x 2400 display
        // at density 3 gives 360 x 0.95 = 342 wide and 800 x 0.65 = 520 high.
        _lpTakeVideoAlert.WidthRequest = (DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density) * .95;
        _lpTakeVideoAlert.HeightRequest = (DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density) * .65;

        // Centred across every row with ZIndex 10, so the alert is drawn over both the bar and the
        // web view.
        PageLayout.Children.Add(_lpTakeVideoAlert.Center().ZIndex(10).Row(0).RowSpan(PageLayout.RowDefinitions.Count));
        
    }

    private void Navigated(object sender, Plugin.HybridWebNavigationEventArgs e)
    {
        // Loads of about:blank are ignored.
        if (e.Url != "about:blank")
        {
            Task.Run(async () =>
            {
                // When the script is already in place, the status is dismissed straight away,
                // before the delay.
                if (_injectedUserScript)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _statusIndicator.Dismiss();
                        return;
                    });
                }
                
                
                // The first injection waits two seconds after the load.
                await Task.Delay(2000);
                
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (!_injectedUserScript)
                    {
                        // When extra text is pending it is appended to the current URL, which
                        // starts a new navigation; that next Navigated finds the text cleared and
                        // then dismisses the status and injects the script.
                        if (!string.IsNullOrEmpty(_extraParams))
                        {
                            if (_webView.Source is UrlWebViewSource source)
                            {
                                _webView.Source = source.Url + _extraParams;
                                _extraParams = string.Empty;
                                return;
                                
                            }
                        }
                        
                        _statusIndicator.Dismiss();
                        InjectUserScript();
                    }
                    return;
                });
                return;
            });
        }
        
    }

    private void Navigating(object? sender, Plugin.HybridWebNavigationEventArgs e)
    {
        // Compares only the lower-cased last path segment, so a URL ending in "Dashboard" or
        // "MyTraining" cancels the load, blanks the source and pops this page.
        var url = e.Url.GetLastURLPathFrom().ToLower();

        if (url == "dashboard" || url == "mytraining")
        {
            _webView.CancelNavigation.Invoke();
            _webView.Source = "";
            Navigation.PopAsync();
            return;
        }

        if (e.Url.StartsWith("mailto:"))
        {
            // For "mailto:name?subject=Hi&body=Text" the split gives the address "name" and the
            // query "subject=Hi&body=Text", so Subject is "Hi" and Body is "Text"; without a "?"
            // the query is empty and both are null. ComposeAsync is not awaited.
            var addr = e.Url.Replace("mailto:", "").Split('?');
            var queries = HttpUtility.ParseQueryString(addr.Length > 1 ? addr[1] : "");
            var emailAddr = addr[0];

            Email.Default.ComposeAsync(new EmailMessage
            {
                Subject = queries["subject"],
                Body = queries["body"],
                To = { emailAddr },
                BodyFormat = EmailBodyFormat.Html
            });
            _webView.CancelNavigation.Invoke();
            return;
        }

        // Course URLs are cancelled here because courses are opened natively through the "course-"
        // message.
        if (e.Url.Contains("/Course"))
        {
            _webView.CancelNavigation.Invoke();
            return;
        }

        // Returning to a catalog URL brings the bar back in case a modal had hidden it.
        if (e.Url.Contains("/Catalog"))
        {
            ShowNavBar();
            return;
        }
    }

    private void InjectUserScript()
    {
        if (_injectedUserScript)
        {
            return;
        }

        // The script polls every 100 ms until the document is complete, then adds a style block
        // and a viewport meta tag. It replaces several page functions so each sends a prefixed id
        // through invokeCSharpAction, and wraps the two modal functions to call the original, send
        // hidenav, and after 250 ms make the modal's close button send shownav.
        var userscript = @"
        var cssCleanupInterval = setInterval(function () {
            if (document.readyState == 'complete') {
                clearInterval(cssCleanupInterval);
                
                var styleStr = '#amabTryItOutBannedDiv { display:none !important; } #MyBody form[action=""./Catalog?isMobile=1""] { overflow-x: hidden !important; overflow-y: scroll !important; } #wrapper { background-color: white !important; }';

                var head = document.getElementsByTagName('head')[0];
                var style = document.createElement('style');
                style.setAttribute('type', 'text/css');
                style.innerHTML = styleStr;
                head.appendChild(style);

                var meta = document.createElement('meta'); 
                meta.name = 'viewport'; 
                meta.content = 'width=device-width, maximum-scale=1.0, user-scalable=no'; 
                head.appendChild(meta);
            }
        }, 100);

        RedirectToCourse = function (id, arg2) {
            invokeCSharpAction('course-' + id);
        }

        LoadTestForModal = function (id) {
            invokeCSharpAction('test-' + id);
        }

        LoadSurveyForModal = function (id, arg2, arg3) {
            invokeCSharpAction('survey-' + id);
        }

        OpenReferenceStep = function (id, arg2) {
            invokeCSharpAction('reference-' + id);
        }

        OpenVideoResponseLPRosterStep = function (stepId, stepType, src) {
            invokeCSharpAction('videoresponse||' + stepId + '||' + src);
        }

        ySignatureViewer.initSignModal = function (thingy, id, via, arg4, arg5) {
            invokeCSharpAction('esign-' + id);
        }

        var detailModalOriginal = SetCatalogDetailModal;
        SetCatalogDetailModal = function (type, id, arg3, r, u, f, e) {
            detailModalOriginal(type,id,arg3,r,u,f,e);
            invokeCSharpAction('hidenav');

            var t = setInterval(function () {
                clearInterval(t);
                
                var detailModal = document.getElementById(""CatalogDetailModal"");
                detailModal.getElementsByClassName('close')[0].onclick = function () { invokeCSharpAction('shownav') };
            }, 250);
        }

        var lpModalOriginal = LearningPlanModal;
        LearningPlanModal = function(id) {
            lpModalOriginal(id);
            invokeCSharpAction('hidenav');

            var t = setInterval(function () {
                clearInterval(t);
                
                var detailModal = document.getElementById(""LearningPlanModal"");
                detailModal.getElementsByClassName('close')[0].onclick = function () { invokeCSharpAction('shownav') };
            }, 250);
        }";

        _webView.InjectUserScript.Invoke(userscript);

        // Set only after the script is handed to the web view, which together with the early
        // return keeps injection to once.
        _injectedUserScript = true;
    }

    /// <summary>
    /// Flips the first element with class studentCatalogFilters between display block and none,
    /// scrolling it into view when shown; does nothing when no such element exists.
    /// </summary>
    private void ToggleFilters()
    {
        _webView.EvaluteJavascript.Invoke(@"
        (function(){
            var filters = document.getElementsByClassName(""studentCatalogFilters"");
            if (filters != null && filters.length > 0) {
                if (filters[0].style.display == 'block') {
                    filters[0].style.display = 'none';
                } else {
                    filters[0].style.display = 'block';
                    filters[0].scrollIntoViewIfNeeded();
                }
            }
        })()", result => { return; });
    }

    private async Task<string?> FetchCatalog()
    {
        // Returns whatever redirect URL the domain service gives for "catalog" with "-1", or null.
        return await _domainService.GetWebViewRedirect("catalog", "-1");
    }

    private async Task<LPStepData> FetchLPStep(int stepID, int stepType)
    {
        // Passes the step id and type straight to the training service and returns its result.
        return await _trainingService.GetLPStepData(stepID, stepType);
    }
}
