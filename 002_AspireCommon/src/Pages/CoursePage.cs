/*
 * Hosts a course in a HybridWebView whose source is bound to the view model's RedirectUrl, and
 * links page JavaScript to C# through string messages raised as JSInvokedCSharp. After each
 * navigation it dismisses the status indicator, may show a rotate prompt or inject a width style,
 * and injects a one-time user script whose MutationObserver sends "document-changed". Each of
 * those messages re-binds the upload and record buttons after a debounce. _isRecordingVideo marks
 * that the page is being left for capture, an external browser or the browser popup, so
 * OnDisappearing keeps the web view loaded. Downloads arrive as base64 data URIs and are decoded
 * to files.
 */
using System.Net.Http.Json;
using System.Timers;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Storage;
using Aspire.Common.ViewModels;
using static Aspire.Common.Utilities.PageFactory;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using Aspire.Plugin;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Aspire.Common.Pages;

public class CoursePage : BasePage
{
    private readonly IStatusIndicatorManager StatusIndicatorManager;
    /// <summary>
    /// Set before leaving for media capture, the external browser or the browser popup;
    /// OnDisappearing skips teardown while it is true, and OnAppearing clears it.
    /// </summary>
    bool _isRecordingVideo = false;
    /// <summary>
    /// Set by GotCourse to the inverse of course.bitMobile; it drives both the one-time rotate
    /// prompt and which viewport meta InjectUserScript adds.
    /// </summary>
    bool _shouldShowRotate = false;
    /// <summary>
    /// Keeps the rotate prompt in CheckViewingExperience to at most one showing; it is also set
    /// when the browser popup is overlaid, which suppresses the prompt.
    /// </summary>
    bool _hasShownRotate = false;
    CourseBrowserPopup _CourseBrowserPopup;
    /// <summary>
    /// Blocks a second SCORM popup while one is open; CourseWebView_HasDismissedPopupWebView clears
    /// it.
    /// </summary>
    bool _launchWebViewPopup = false;
    /// <summary>
    /// After a SCORM popup closes, document-changed handling skips the SCORM check, so mutations
    /// fired while closing do not reopen it; for SCORM URLs it clears one second after
    /// ScormCourseClosed returns.
    /// </summary>
    bool _justClosedScorm = false;
    /// <summary>
    /// Navigated fires on every load, but the user script must be registered only once per page
    /// instance.
    /// </summary>
    bool _injectedUserScript = false;
    /// <summary>
    /// Both Navigating and TryingToOpenNewWindow can see a dashboard URL; this flag lets only the
    /// first one call PopAsync.
    /// </summary>
    bool _dismissedAlready = false;

    public CourseViewModel ViewModel => (CourseViewModel)BindingContext;

    /// <summary>
    /// Coalesces bursts of mutation messages into a single re-injection script.
    /// </summary>
    Debouncer _webViewMutationObserverDebouncer = new Debouncer(1);
    /// <summary>
    /// Cancelled in OnDisappearing; CheckViewingExperience reads it so no rotate prompt appears for
    /// a page that has gone.
    /// </summary>
    CancellationTokenSource _cancelToken = new CancellationTokenSource();
    HybridWebView _courseWebView = new HybridWebView();
    Debouncer _rotationFeedbackDebouncer = new Debouncer(0.2);

    public CoursePage(CourseViewModel viewModel, IStatusIndicatorManager statusIndicatorManager, IAnnouncementService annoucementService) : base(statusIndicatorManager, annoucementService, true)
    {
        BindingContext = viewModel;
        StatusIndicatorManager = statusIndicatorManager;

        // The popup is built once here but only added to PageLayout by the "load-course-in-web"
        // message; cancel removes it, and viewContent opens CacheRedirectUrl in the system
        // browser.
        _CourseBrowserPopup = CourseBrowserPopup.Present(
            cancel: () =>
            {
                _isRecordingVideo = false;
                PageLayout.Children.Remove(_CourseBrowserPopup);
            },
            viewContent: async () =>
            {
                try
                {
                    // new Uri throws on a null or malformed URL; the catch only logs, so the popup
                    // stays on screen and the flag stays set.
                    var uri = new Uri(ViewModel.CacheRedirectUrl);
                    await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

                    PageLayout.Children.Remove(_CourseBrowserPopup);
                    _isRecordingVideo = false;
                    return;
                }
                catch (Exception ex)
                {
                    AppLogger.LogInformation("LogToCloud", "viewContent", $"CAUGHT FAILURE VIEWING EXTERNAL CONTENT {ex}");
                }
            });

        // The view model calls GotCourse once the course is loaded, which shows the loading
        // indicator that Navigated later dismisses.
        viewModel.GotCourse = GotCourse;

        // set the web view up
        _courseWebView.SetBinding(HybridWebView.SourceProperty, "RedirectUrl");
        // Localises the button labels of JavaScript alert, confirm and prompt dialogs raised by
        // the course page.
        _courseWebView.JSAlertCancelText = LangService["Cancel"].ToString();
        _courseWebView.JSAlertConfirmText = LangService["Confirm"].ToString();
        _courseWebView.JSAlertSubmitText = LangService["Submit"].ToString();
        _courseWebView.JSAlertOkText = LangService["OK"].ToString();
        Page.Content = new Grid
        {
            Children = {
                _courseWebView
            }
        };
        _courseWebView.Navigating += CourseWebView_Navigating;
        _courseWebView.Navigated += CourseWebView_Navigated;
        _courseWebView.JSInvokedCSharp += CourseWebView_InvokedCSharp;
        _courseWebView.PopupWebViewWasShown += CourseWebView_HasShownPopupWebView;
        _courseWebView.PopupWebViewWasDismissed += CourseWebView_HasDismissedPopupWebView;
        _courseWebView.TryingToOpenNewWindow += CourseWebView_TryingToOpenNewWindow;
        // Receives a data URI; the MIME prefix picks the extension and is stripped to leave plain
        // base64. octet-stream and vnd.ms-excel are both saved as xlsx. For example
        // "data:image/png;base64,AAAA" leaves "AAAA" and suggests download.png.
        _courseWebView.DownloadedFile = async (base64) =>
        {
            try
            {
                var extension = "";

                if (base64.StartsWith("data:application/octet-stream"))
                {
                    base64 = base64.Replace("data:application/octet-stream;base64,", "");
                    extension = "xlsx";
                }
                else if (base64.StartsWith("data:application/pdf"))
                {
                    base64 = base64.Replace("data:application/pdf;base64,", "");
                    extension = "pdf";
                }
                else if (base64.StartsWith("data:image/png"))
                {
                    base64 = base64.Replace("data:image/png;base64,", "");
                    extension = "png";
                }
                else if (base64.StartsWith("data:application/vnd.ms-excel"))
                {
                    base64 = base64.Replace("data:application/vnd.ms-excel;base64,", "");
                    extension = "xlsx";
                }

                // Any other MIME type leaves extension empty and throws, so it is logged by the
                // catch below instead of being saved.
                if (!string.IsNullOrEmpty(extension))
                {
                    var filename = $"download.{extension}";
                    var bytes = Convert.FromBase64String(base64);
                    using var stream = new MemoryStream(bytes);
                    await FileSaver.Default.SaveAsync(filename, stream);
                }
                else
                {
                    throw new Exception("unknown file type tried to be downloaded");
                }
            }
            catch (Exception ex)
            {
                // Logs only the text before the first comma, cut to its first 39 characters when
                // longer than 40, so the base64 payload never reaches the log.
                string customHeader = "";
                if (!string.IsNullOrEmpty(base64))
                {
                    try
                    {
                        customHeader = base64.Split(",")[0];
                        customHeader = customHeader.Length > 40 ? customHeader.Substring(0, 39) : customHeader;
                    }
                    catch { }
                }

                AppLogger.LogInformation("LogToCloud", $"MentorHubPage|DownloadedFile|{customHeader}", $"{ex}");
            }
        };
        _courseWebView.FileDownloadFailed = () =>
        {
            // Shows a short toast when the web view reports that a download failed.
            Toast.Make(LanguageService.Instance["File Download Failed"], ToastDuration.Short, 14).Show();
        };
    }
    /// <summary>
    /// Detaches the display and web view handlers when the page is collected.
    /// </summary>
    ~CoursePage()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
        _courseWebView.Navigating -= CourseWebView_Navigating;
        _courseWebView.Navigated -= CourseWebView_Navigated;
        _courseWebView.JSInvokedCSharp -= CourseWebView_InvokedCSharp;
        _courseWebView.PopupWebViewWasShown -= CourseWebView_HasShownPopupWebView;
        _courseWebView.PopupWebViewWasDismissed -= CourseWebView_HasDismissedPopupWebView;
    }

    /// <summary>
    /// Compares the last URL path segment, as returned by StringUtils and lowercased, with the two
    /// exit pages.
    /// </summary>
    void CourseWebView_Navigating(object? sender, HybridWebNavigationEventArgs e)
    {
        // exit this page if url is dashboard
        var endpoint = StringUtils.GetLastURLPathFrom(e.Url).ToLower();
        if (endpoint == "dashboard" || endpoint == "mytraining")
        {
            // Cancels the load and blanks the source so the course view never shows those pages,
            // then pops once.
            _courseWebView.CancelNavigation();
            // stop the course webview from accessing dashboard
            _courseWebView.Source = "";

            if (!_dismissedAlready)
            {
                _dismissedAlready = true;
                Navigation.PopAsync();
            }
        }
    }

    void CourseWebView_Navigated(object? sender, HybridWebNavigationEventArgs e)
    {
        // Order matters: dismiss the loading indicator first, then possibly show the rotate
        // prompt, then register the one-time user script.
        StatusIndicatorManager.Dismiss();

        CheckViewingExperience();
        InjectUserScript();
    }

    /// <summary>
    /// Dispatches on the message text: exact matches for fixed commands, substring matches for
    /// prefixed messages that carry data; the first matching branch wins.
    /// </summary>
    void CourseWebView_InvokedCSharp(object? sender, JSInvokeCSharpEventArgs e)
    {
        if (e.Data == "coursevideoresponse")
        {
            TakeVideo();
            return;
        }
        else if (e.Data == "uploadfile")
        {
            // PickVideo runs without being awaited, so this handler returns at once while the
            // picker is open.
            PickVideo();
            return;
        }
        else if (e.Data == "document-changed")
        {
            // The SCORM check is left out while _justClosedScorm is set.
            string scormCheck = _justClosedScorm ? "" : CheckForScormPopup();

            // The debounced script re-binds both buttons, unbinding old handlers so one click does
            // not fire twice. It disables dragging of the notes container, and it hides a first
            // iframe whose src contains "sharepoint" and asks for the browser popup.
            _webViewMutationObserverDebouncer.Debounce(() =>
            {
                var javascript = $@"
                (function injectChanges() {{ 
                    {OnClick("uploadFromFile", "uploadfile", unbindPreviousOnClick: true)}
                    {OnClick("recordFromWebcam", "coursevideoresponse", unbindPreviousOnClick: true)}
                    {scormCheck}
                    try {{
                        $(document.getElementById('notescontainer')).draggable('disable');
                    }} catch {{ }}

                    try {{
                        var iframes = document.getElementsByTagName('iframe');
                        if (iframes[0].src.includes('sharepoint')) {{
                            iframes[0].style.display = 'none';
                            invokeCSharpAction('load-course-in-web');
                        }}
                    }} catch {{ }}
                }})();";

                _courseWebView.EvaluteJavascript(javascript, (_) => { });
            });
            return;
        }
        else if (e.Data.Contains("SCORMURL-"))
        {
            // The rest of the message is the iframe URL; it is ignored if a popup is already open
            // or the URL lacks "scorm".
            string url = e.Data.Replace("SCORMURL-", "");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_launchWebViewPopup)
                    return;

                if (!url.Contains("scorm"))
                    return;

                _launchWebViewPopup = true;
                _courseWebView.TriggerPopupForUrl(url);
            });
            return;
        }
        else if (e.Data.Contains("AlertNotice-"))
        {
            // Only items[1] is shown, so "AlertNotice-Saved-3000-ok" displays "Saved", and a title
            // that itself contains a hyphen is cut at that hyphen.
            var items = e.Data.Split("-");
            if (items.Length >= 2)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(LangService["Notice"].ToString(), StringUtils.StripHTML(items[1]), LangService["OK"].ToString());
                });
                return;
            }
        }
        else if (e.Data.Contains("AlertErrorNotice-"))
        {
            // Same splitting as AlertNotice, shown under an Error heading.
            var items = e.Data.Split("-");
            if (items.Length >= 2)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(LangService["Error"].ToString(), StringUtils.StripHTML(items[1]), LangService["OK"].ToString());
                });
                return;
            }
        }
        else if (e.Data == "load-course-in-web")
        {
            // Ignored while the page is already marked as leaving, which also prevents adding the
            // popup twice.
            if (_isRecordingVideo)
            {
                return;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _isRecordingVideo = true;
                _hasShownRotate = true;

                StatusIndicatorManager.Dismiss();
                // Overlays the popup across every row and at least one column, above other content
                // at ZIndex 100.
                PageLayout.Children.Add(_CourseBrowserPopup.ZIndex(100).Row(0).Column(0).RowSpan(PageLayout.RowDefinitions.Count).ColumnSpan(Math.Max(1, PageLayout.ColumnDefinitions.Count)));
            });
        }
    }

    /// <summary>
    /// Builds a script that reports the scormWindow iframe's src only when its class is exactly
    /// "popUpMode".
    /// </summary>
    string CheckForScormPopup()
    {
        return @"(function checkShouldPopupScorm() {
            var scormiFrame = document.getElementById('scormWindow');
            if (scormiFrame != null && scormiFrame.className == 'popUpMode') {
                invokeCSharpAction('SCORMURL-' + scormiFrame.src);
            }
        })();";
    }

    void TakeVideo()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Reads window.mediaRequestData.token and removes every double quote from the returned
            // text, so "\"abc\"" becomes abc and the route is /mr/abc.
            _courseWebView.EvaluteJavascript(@"(function getToken() { return window.mediaRequestData.token; })()", result => 
            {
                var token = result.Replace("\"", "");
                // Set before pushing the modal so the resulting OnDisappearing keeps the web view
                // loaded.
                _isRecordingVideo = true;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushModalAsync(PageFactory.MediaCapture($"/mr/{token}", isDeeplinkQuery: true));
                });
            });
        });
    }

    /// <summary>
    /// Returns without any UI if the picker is cancelled. Otherwise it shows Uploading, fetches the
    /// token the same way TakeVideo does, and uploads through the view model.
    /// </summary>
    async Task PickVideo()
    {
        var fileResult = await FilePicker.Default.PickAsync(new PickOptions { FileTypes = FilePickerFileType.Videos });

        if (fileResult is null)
            return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            StatusIndicatorManager.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), $"{LangService["Uploading"]}");

            _courseWebView.EvaluteJavascript(@"(function getToken() { return window.mediaRequestData.token; })()", async result => 
            {
                string token = result.Replace("\"", "");

                bool fileUploaded = await ViewModel.UploadFile(fileResult, token);
                // The success or error status stays visible for 1000 ms before being dismissed.
                if (fileUploaded)
                    StatusIndicatorManager.ShowCompletedWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["FileUploadedSuccessfully"]);
                else
                    StatusIndicatorManager.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Error"]);

                // wait a second before dismissing the Status
                await Task.Delay(1000);
                StatusIndicatorManager.Dismiss();
            });
        });
    }

    /// <summary>
    /// Stops rotation feedback while the popup web view covers the page.
    /// </summary>
    void CourseWebView_HasShownPopupWebView(object? sender, PopupWebViewWasShownEventArgs e)
    {
        StatusIndicatorManager.Dismiss();
        DeviceDisplay.MainDisplayInfoChanged -= DisplayInfoChanged;
    }

    void CourseWebView_HasDismissedPopupWebView(object? sender, PopupWebViewWasDismissedEventArgs e)
    {
        _launchWebViewPopup = false;
        _justClosedScorm = true;

        // For SCORM popups, this tells the course page that the popup closed and restores rotation
        // feedback.
        if (e.ForUrl.Contains("scorm"))
        {
            _courseWebView.EvaluteJavascript("ScormCourseClosed();", async (_) =>
            {
                await Task.Delay(1000);
                _justClosedScorm = false;
            });

            DeviceDisplay.MainDisplayInfoChanged += DisplayInfoChanged;
        }
    }

    /// <summary>
    /// Either orientation shows the debounced rotate message; portrait also clears the web view
    /// margin, and any other orientation only dismisses the indicator.
    /// </summary>
    void DisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        StatusIndicatorManager.Dismiss();

        if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            ShowScreenRotatedFeedback();
        }
        else if (e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            ShowScreenRotatedFeedback();

            _courseWebView.Margin = new Thickness(0);
        }
    }

    private void ShowScreenRotatedFeedback()
    {
        // Shows the rotate message and dismisses it on the main thread 500 ms later.
        _rotationFeedbackDebouncer.Debounce(() =>
        {
            int interval = 500;
            StatusIndicatorManager.ShowRotateWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["RotateForBestExp"]);
            Task.Run(async () =>
            {
                await Task.Delay(interval);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    StatusIndicatorManager.Dismiss();
                });
            });
        });
    }

    protected override void OnDisappearing()
    {
        // Always unsubscribes from display changes. Teardown, meaning the blank page, token cancel
        // and base call, happens only when the page is not being left for capture or a browser.
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
        if (!_isRecordingVideo)
        {
            StatusIndicatorManager.Dismiss();
            _courseWebView.Source = "about:blank";
            _cancelToken.Cancel();
            base.OnDisappearing();
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resubscribes on every appearance; coming back from capture or the browser clears the
        // flag so the next real exit tears the page down.
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChanged;

        HideNavBar(pageContentFills: true);
        _isRecordingVideo = false;
    }

    /// <summary>
    /// Mirrors the dashboard check in Navigating without cancelling. It ignores empty and SCORM
    /// URLs, which arrive through the SCORMURL message instead. Other URLs open in the system
    /// browser.
    /// </summary>
    async void CourseWebView_TryingToOpenNewWindow(object? sender, HybridWebNavigationEventArgs e)
    {
        AppLogger.LogInformation(nameof(CoursePage), "CourseWebView_TryingToOpenWindow", $">>> trying to open {e.Url} <<<");

        // exit this page if url is dashboard
        var endpoint = StringUtils.GetLastURLPathFrom(e.Url).ToLower();
        if (endpoint == "dashboard" || endpoint == "mytraining")
        {
            if (!_dismissedAlready)
            {
                _dismissedAlready = true;
                await Navigation.PopAsync();
            }
            return;
        }

        if (string.IsNullOrEmpty(e.Url))
        {
            return;
        }

        var containsScorm = e.Url.Contains("scorm");
        if (containsScorm)
        {
            return;
        }

        try
        {
            // The Uri constructor is used only to validate; a malformed URL goes to the catch and
            // shows an alert that includes the URL.
            var uri = new Uri(e.Url);
            // Set before launching so the page keeps its state while the external browser is in
            // front.
            _isRecordingVideo = true;

            await Browser.Default.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred);
            AppLogger.LogInformation(nameof(CoursePage), "CourseWebView_TryingToOpenWindow", $"IsRecordingVideo {_isRecordingVideo}, but also launched the external browser...");
        }
        catch (Exception ex)
        {
            AppLogger.LogError(this, nameof(CourseWebView_TryingToOpenNewWindow), ex);
            await DisplayAlert(LangService["Error"], LangService["Could not open link"] + " " + e.Url, LangService["OK"]);
        }
    }

    void GotCourse(Course course)
    {
        StatusIndicatorManager.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"].ToString());
        _shouldShowRotate = !course.bitMobile;
    }

    /// <summary>
    /// Returns early when the page is gone, no prompt is wanted, or it was already shown; in the
    /// no-prompt case it injects a style that widens the course content panel to 100%.
    /// </summary>
    void CheckViewingExperience()
    {
        if (_cancelToken.Token.IsCancellationRequested || !_shouldShowRotate || _hasShownRotate)
        {
            if (!_shouldShowRotate)
            {
                string javascript = @"
                    var head = document.getElementsByTagName('head')[0];
                    var contentPanelStyle = document.createElement('style');
                    contentPanelStyle.setAttribute('type', 'text/css');
                    contentPanelStyle.innerHTML = '#MyBody form[action=""./Course?isMobile=1""] #BlankThemeBody_AdminMenu_content_pnlCourseContent { width: 100% !important; }';
                    head.appendChild(contentPanelStyle);";

                _courseWebView.EvaluteJavascript(javascript, (result) => { });
            }

            return;
        }

        _hasShownRotate = true;
        StatusIndicatorManager.ShowRotateWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["RotateForBestExp"].ToString());
    }

    /// <summary>
    /// Builds a jQuery snippet so that a click on element id sends csharpFuncName, for example
    /// OnClick("uploadFromFile", "uploadfile", true) removes old click handlers and then sends
    /// "uploadfile". The id becomes part of a JavaScript function name.
    /// </summary>
    string OnClick(string id, string csharpFuncName, bool unbindPreviousOnClick = false)
    {
        string unbind = unbindPreviousOnClick ? $"$('#{id}').unbind('click');" : "";

        return $@"
        (function overwrite{id}() {{
            {unbind}
            $('#{id}').on('click', function () {{
                invokeCSharpAction('{csharpFuncName}');
            }});
        }})();";
    }

    void InjectUserScript()
    {
        // The script is registered with the web view, so registering it again would run it twice.
        if(_injectedUserScript)
        {
            return;
        }

        // Viewport meta width 1062, used only when _shouldShowRotate was already true when this
        // string is built.
        var injectedRotation = @"
var meta = document.createElement('meta'); 
meta.name = 'viewport'; 
meta.content = 'width=1062, maximum-scale=1.0, user-scalable=yes'; 
document.getElementsByTagName('head')[0].appendChild(meta);";

        // Polls every 100 ms until the document is complete, then adds cleanup CSS. It picks a
        // 1362-wide viewport when custom_course_css imports courseExpanded.css, otherwise the
        // optional 1062 meta. It starts the observer that feeds "document-changed" and wraps page
        // functions to scroll to the title or disable dragging.
        var injection = $@"
        var cssCleanupInterval = setInterval(function () {{
            if (document.readyState == 'complete') {{
                clearInterval(cssCleanupInterval);
                
                var head = document.getElementsByTagName('head')[0];
                var style = document.createElement('style');
                style.setAttribute('type', 'text/css');
                style.innerHTML = '#amabTryItOutBannedDiv {{ display:none !important; }} #MyBody {{ overflow-x: hidden !important; overflow-y: scroll !important; }}';
                style.innerHTML += ' #notescontainer {{ max-width: 100%; width: 100% !important; min-width: 100%; position: absolute; right: 0; left: 0 !important; top: 35% !important; }}';

                head.appendChild(style);

                var customCSS = document.getElementsByClassName('custom_course_css');
                if (customCSS != null && customCSS.length > 0) {{

                    var strCustomCSS = customCSS[0].innerHTML;
                    const regex = /(import)\\s[\\w\\W]*courseExpanded[.]css/g;

                    if (strCustomCSS != null && 
                        strCustomCSS.length > 0 && 
                        strCustomCSS.search(regex) >= 0) {{

                        var meta = document.createElement('meta'); 
                        meta.name = 'viewport'; 
                        meta.content = 'width=1362, maximum-scale=1.0, user-scalable=yes'; 
                        document.getElementsByTagName('head')[0].appendChild(meta);

                        var style = document.createElement('style');
                        style.setAttribute('type', 'text/css');
                        style.innerHTML = '#MyBody form[action=""./Course?isMobile=1""] #BlankThemeBody_MainstudentNav {{ height: 60px; }}';
                        document.getElementsByTagName('head')[0].appendChild(style);
                    }} else {{
                        {(_shouldShowRotate ? injectedRotation : "")}
                    }}
                }}

                MutationObserver = window.MutationObserver || window.WebKitMutationObserver;
                var observer = new MutationObserver(function (mutations, observer) {{
                    invokeCSharpAction('document-changed');
                }});
                observer.observe(document, {{ subtree: true, attributeFilter: ['style', 'id', 'class'] }});

                var originalNavAway = objAuthoringContentSetup.pageNavigateLink;
                objAuthoringContentSetup.pageNavigateLink = function(n) {{
                    try {{ document.getElementsByClassName('CourseTitle')[0].scrollIntoView(); }} catch {{ }}
                    originalNavAway(n);
                }}
            }}
        }}, 100);

        function AlertNotice(title, timeout, statusClass) {{
            invokeCSharpAction('AlertNotice-' + title + '-' + timeout + '-' + statusClass);
        }}

        function AlertErrorNotice(title, timeout, statusClass) {{ 
            invokeCSharpAction('AlertErrorNotice-' + title + '-' + timeout + '-' + statusClass);
        }}

        var originalShowNotePad = Show_Notepad;
        Show_Notepad = () => {{
            originalShowNotePad();
            setTimeout(() => {{
                try {{
                    $(document.getElementById('notescontainer')).draggable('disable');
                }} catch {{ }}
            }}, 1500);
        }}

        var openPagePreviewModal = PagePreviewModal;
        PagePreviewModal = function (pageID, sType, sender, templateHtml) {{
            openPagePreviewModal(pageID, sType, sender, templateHtml);
            setTimeout(() => {{
                try {{
                    $(document.getElementById('PagePreviewModal').getElementsByClassName('modal-dialog')[0]).draggable('disable');
                }} catch {{ }}
            }}, 500);
        }}";

        _courseWebView.InjectUserScript(injection);
        // Set only after registration, so the guard above blocks every later navigation.
        _injectedUserScript = true;
    }
}
