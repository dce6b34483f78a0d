/*
 * Hosts a hybrid web view that signs the user into a web dashboard, runs a caller-supplied script
 * on it and relays the page's messages to native navigation. Construction loads a nocourse.html
 * landing page on the client domain, and Navigated then runs the session-keys script and redirects
 * to RedirectPath or the dashboard. On other pages an injected poller reports readiness through
 * the JS bridge, and DealWithMessage hands it to FinishNavigatedActions, which chooses login, the
 * modal script or OnNavigatedRunScript. Navigating and TryingToOpenNewWindow limit which URLs load
 * in place, and the handlers share _OpeningWindow, the attempt counters and
 * _HasNavigatedToMobileDash.
 */
using System.Web;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Plugin;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Layouts;
using Toast = CommunityToolkit.Maui.Alerts.Toast;

namespace Aspire.Common.Components;

public class AngularWebviewView : ContentView, IStatusReadyPage
{
    public readonly IStatusIndicatorManager StatusIndicator;
    public readonly ITrainingService TrainingService;
    public readonly HybridWebView WebView = new HybridWebView();

    /// <summary>
    /// When true, a successful "close-modal" or "modal-failed" message pops the parent page modally
    /// instead of with a normal pop.
    /// </summary>
    private readonly bool _IsFromModal;
    /// <summary>
    /// When true, "close-modal" and "modal-failed" leave the view where it is instead of calling
    /// Dismiss.
    /// </summary>
    private bool _IsOnDashboardInPlace;
    /// <summary>
    /// Counts TriggerLogin runs; the fifth call reports failure instead of attempting login again.
    /// </summary>
    private int _LoginAttempts;
    /// <summary>
    /// Once ShowModal has run AngularScript, this is 1 and later ShowModal calls only dismiss the
    /// loading indicator.
    /// </summary>
    private int _ModalAttempts;
    private Border _lpTakeVideoAlert;
    /// <summary>
    /// Set whenever a native page, browser window or capture modal is opened, and it blocks further
    /// opens until CleanUpOnAppearing clears it. This keeps repeated JS messages or link taps from
    /// pushing duplicate pages.
    /// </summary>
    private bool _OpeningWindow;
    private readonly IStatusReadyPage _Parent;
    /// <summary>
    /// Set by Navigated once a URL containing "dashboard/mobile" has loaded; Navigating then
    /// cancels further navigation away from that page, and ShowModal clears it before reloading.
    /// </summary>
    private bool _HasNavigatedToMobileDash = false;
    public string AngularScript { get; set; } = string.Empty;
    public Grid PageLayout { get; set; } = new Grid();
    public string RedirectPath { get; set; } = "/dashboard/mobile";
    /// <summary>
    /// Reload counter shared by ShowModal and RefreshUntilAvailable; above 15 either method reports
    /// "modal-failed", so at most 16 reloads happen before giving up.
    /// </summary>
    private int _FailureAttempts = 0;
    /// <summary>
    /// Text of the toast shown when the page reports "modal-failed" or "angular-auth-failed".
    /// </summary>
    public string LoadFailMessage { get; set; } = string.Empty;
    /// <summary>
    /// Script evaluated when a page matching only the redirect path (without its query) finishes
    /// loading; its result goes to OnNavigatedRunScriptResultCompletion on the main thread.
    /// </summary>
    public string OnNavigatedRunScript { get; set; } = string.Empty;
    public Action<string> OnNavigatedRunScriptResultCompletion { get; set; }
    /// <summary>
    /// Redirect path with any query string removed, for example "/dashboard/mobile?tab=2" becomes
    /// "/dashboard/mobile". URL checks use it so a redirect page still matches after its query
    /// changes.
    /// </summary>
    private string _RedirectPathNoQueryParams
    {
        get
        {
            try
            {
                return RedirectPath.Split("?")[0];
            }
            catch
            {
                // Falls back to the unmodified RedirectPath if splitting throws.
                return RedirectPath;
            }
        }
    }
    
    private LanguageService LangService => LanguageService.Instance;

    public AngularWebviewView(IStatusIndicatorManager statusIndicator, ITrainingService trainingService,
        IStatusReadyPage parent, bool canAutoPlayVideo = true, bool isFromModal = false,
        bool isOnDashboardInPlace = false, string redirectPath = "")
    {
        #region Properties

        // An empty argument keeps the default "/dashboard/mobile".
        if (!string.IsNullOrEmpty(redirectPath))
        {
            RedirectPath = redirectPath;
        }
        StatusIndicator = statusIndicator;
        TrainingService = trainingService;
        _Parent = parent;
        _IsFromModal = isFromModal;
        _IsOnDashboardInPlace = isOnDashboardInPlace;
        TrainingService = trainingService;

        WebView.CanAutoPlayVideo = canAutoPlayVideo;
        // The web view stays invisible until the page reports "modal-ready", which fades it in.
        WebView.Opacity = 0;
        WebView.JSAlertCancelText = LangService["Cancel"].ToString();
        WebView.JSAlertConfirmText = LangService["Confirm"].ToString();
        WebView.JSAlertSubmitText = LangService["Submit"].ToString();
        WebView.JSAlertOkText = LangService["OK"].ToString();
        WebView.LogInfo = info => { AppLogger.LogInformation("AngularWebviewPage", "LogInfo", info); };
        WebView.Navigating += Navigating;
        WebView.Navigated += Navigated;
        WebView.JSInvokedCSharp += RunCSharpFromJS;
        WebView.TryingToOpenNewWindow += TryingToOpenNewWindow;
        WebView.PopupWebViewWasShown += PopupShown;
        WebView.PopupWebViewWasDismissed += PopupDismissed;

        #endregion

        // Runs after the constructor returns, so the loading indicator and first Source are set on
        // the UI thread. OnPageStartJS is assigned before Source so the first page already
        // receives the session-keys script.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"] + "...");
            WebView.OnPageStartJS = await SessionService.GetAngularKeysSetFunction();
            await Task.Delay(70);
            
            // Before a fixed cutoff the landing page is loaded from the site root, and afterwards
            // from the content2 assets path.
            DateTime expirationDate = new DateTime(2024, 10, 18);
            if (DateTime.Today <= expirationDate) 
            {
                WebView.Source = "https://" + SessionService.CurrentClientDomain + "/nocourse.html";
            } 
            else 
            {
                WebView.Source = "https://" + SessionService.CurrentClientDomain + "/content2/assets/html/nocourse.html";
            }
            AppLogger.LogInformation("AngularWebviewPage", "Constructor", "nocourse");
        });
        PageLayout.Add(WebView);
        Content = PageLayout;
    }

    /// <summary>
    /// Detaches the handlers subscribed in the constructor when the object is finalized.
    /// </summary>
    ~AngularWebviewView()
    {
        WebView.Navigating -= Navigating;
        WebView.Navigated -= Navigated;
        WebView.JSInvokedCSharp -= RunCSharpFromJS;
        WebView.TryingToOpenNewWindow -= TryingToOpenNewWindow;
        WebView.PopupWebViewWasShown -= PopupShown;
        WebView.PopupWebViewWasDismissed -= PopupDismissed;
        AppLogger.LogInformation("AngularWebviewPage", "Deconstructor", "removed event handlers");
    }

    public void CleanUpOnAppearing()
    {
        _OpeningWindow = false;
    }

    private void PopupDismissed(object sender, PopupWebViewWasDismissedEventArgs e)
    {
    }

    private void PopupShown(object sender, PopupWebViewWasShownEventArgs e)
    {

    }

    /// <summary>
    /// Handles links the page tries to open in a new window. Known dashboard, login, selection and
    /// redirect URLs load in this web view instead. Any other URL opens once, either as a native
    /// catalog page or in the system browser.
    /// </summary>
    private async void TryingToOpenNewWindow(object sender, HybridWebNavigationEventArgs e)
    {
        var url = e.Url;
        if (string.IsNullOrEmpty(url))
        {
            Application.Current.MainPage.DisplayAlert(LanguageService.Instance["Error"].ToString(),
                string.Format(LanguageService.Instance["InvalidURL"].ToString(), url),
                LanguageService.Instance["OK"].ToString());
            return;
        }
        
        // These comparisons ignore case, unlike the exact comparisons in Navigating.
        var isDashboard = string.Equals(url, SessionService.AngularDashboardUrl, StringComparison.OrdinalIgnoreCase);
        var isActivityDashboard = string.Equals(url, SessionService.AngularActivityDashboardUrl, StringComparison.OrdinalIgnoreCase);
        var isLogin = string.Equals(url, SessionService.AngularLoginUrl, StringComparison.OrdinalIgnoreCase);
        var isVoyagerSelection = string.Equals(url, SessionService.AngularVoyagerSelectionUrl, StringComparison.OrdinalIgnoreCase);
        var isRedirect = e.Url.Contains(_RedirectPathNoQueryParams);
        try
        {
            if (!isDashboard && !isLogin && !isVoyagerSelection && !isActivityDashboard && !isRedirect)
            {
                // A page or browser window is already open from this view, so the request is
                // dropped.
                if (_OpeningWindow)
                {
                    return;
                }
    
                // Throws for a URL that is not absolute, and the catch below shows the invalid-URL
                // alert.
                var uri = new Uri(url);
                if (uri.PathAndQuery.Contains("Catalog", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the URL fragment is passed to the catalog page, for example "#/item/5"
                    // from ".../Catalog#/item/5".
                    await Application.Current.MainPage.Navigation.PushAsync(PageFactory.Catalog(uri.Fragment));
                }
                else
                {
                    await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(uri);
                }
                _OpeningWindow = true;
            }
            else
            {
                // Allowed URLs load in place, which raises Navigating and Navigated like any other
                // navigation.
                WebView.Source = e.Url;
            }
        }
        catch (Exception ex)
        {
            Application.Current.MainPage.DisplayAlert(LanguageService.Instance["Error"].ToString(),
                string.Format(LanguageService.Instance["InvalidURL"].ToString(), url),
                LanguageService.Instance["OK"].ToString());
            AppLogger.LogError(this, "TryOpen", ex);
        }
    }

    /// <summary>
    /// Filters every navigation in the web view. It hands mailto links to the email composer and
    /// cancels any URL that is not the dashboard, login, selection, redirect or nocourse page. It
    /// also stops a second visit from the mobile dashboard and blocks course URLs.
    /// </summary>
    private void Navigating(object sender, HybridWebNavigationEventArgs e)
    {
        AppLogger.LogInformation("AngularWebviewPage", "Navigating", e.Url);
      
        if (e.Url.StartsWith("mailto:"))
        {
            var parts = e.Url.Replace("mailto:", "").Split('?');
            var queryParams = HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty);
            var toEmail = parts.Length > 0 ? parts[0] : string.Empty;
            var subject = queryParams["subject"];
            var body = queryParams["body"];

            var message = new EmailMessage
            {
                Subject = subject,
                Body = body,
                BodyFormat = EmailBodyFormat.Html,
                To = new List<string> { toEmail }
            };

            // The composer task is not awaited, and the web view navigation is cancelled so the
            // page does not try to load the mailto URL.
            Email.Default.ComposeAsync(message);
            WebView.CancelNavigation.Invoke();
            return;
        }
        
        // These checks are exact and case-sensitive; nocourse.html is also allowed here so the
        // landing page can load.
        var isDashboard = e.Url == SessionService.AngularDashboardUrl;
        var isLogin = e.Url == SessionService.AngularLoginUrl;
        var isVoyagerSelection = e.Url == SessionService.AngularVoyagerSelectionUrl;
        var isActivityDashboard = e.Url == SessionService.AngularActivityDashboardUrl;
        var isRedirect = e.Url.Contains(_RedirectPathNoQueryParams);
        var isNoCourse = e.Url.EndsWith("nocourse.html");
        if (!isDashboard && !isLogin && !isVoyagerSelection && !isActivityDashboard && !isRedirect && !isNoCourse)
        {
            WebView.CancelNavigation.Invoke();
        }
        else
        {
            var urlSource = WebView.Source as UrlWebViewSource;
            // After the mobile dashboard has loaded once, any navigation while it is still the
            // source is cancelled and logged.
            if (urlSource is not null && urlSource.Url.Contains("dashboard/mobile") && _HasNavigatedToMobileDash)
            {
                WebView.CancelNavigation.Invoke();
                AppLogger.LogInformation("LogToCloud", "Navigating", $"INFORMATION, tried navigating to when it is a modal page on /dashboard/mobile >>> {e.Url}");
            }
            else
            {
                // The indicator shown here is dismissed later by ShowModal, RefreshUntilAvailable,
                // FinishNavigatedActions or a failure message.
                StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"] + "...");
            }
        }

        // This check runs after the allow-list above, so a URL containing "/Course" is cancelled
        // even if it matched, and the loading indicator may already be showing.
        if (e.Url.Contains("/Course"))
        {
            WebView.CancelNavigation.Invoke();
        }
    }

    /// <summary>
    /// Entry point for messages from the page's invokeCSharpAction, and also for messages this
    /// class raises for itself. It moves handling onto the main thread because the bridge callbacks
    /// may arrive on another thread.
    /// </summary>
    private void RunCSharpFromJS(object sender, JSInvokeCSharpEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() => { DealWithMessage(e.Data); });
    }

    /// <summary>
    /// Dispatches one bridge message. It handles ready and failure signals, closing,
    /// "&lt;kind&gt;-&lt;id&gt;" requests that push a native page, video-response requests, and the
    /// "readyForOtherActions-&lt;url&gt;" notice from the injected poller.
    /// </summary>
    private async void DealWithMessage(string data)
    {
        if (data == "modal-ready")
        {
            AppLogger.LogInformation("AngularWebviewPage", "ShowModal", "true");
            StatusIndicator.Dismiss();
            await WebView.FadeTo(1);
        }
        else if (data == "modal-failed" || data == "angular-auth-failed")
        {
            StatusIndicator.Dismiss();
            // The failure toast is skipped when nothing or only about:blank is loaded.
            if (WebView.Source as UrlWebViewSource != null && (WebView.Source as UrlWebViewSource).Url != "about:blank")
            {
                await Toast.Make(LoadFailMessage, ToastDuration.Long).Show();
            }
            AppLogger.LogError("AngularWebviewPage", data, "Failed, current location: " + (WebView.Source as UrlWebViewSource)?.Url);
            if (_IsOnDashboardInPlace)
            {
                return;
            }

            Dismiss();
        }
        else if (data == "close-modal")
        {
            if (_IsOnDashboardInPlace)
            {
                return;
            }

            Dismiss();
        }
        else if (data.Contains("course-") && int.TryParse(data.Replace("course-", ""), out var courseId) && !_OpeningWindow)
        {
            _OpeningWindow = true;
            await Navigation.PushAsync(PageFactory.CoursePage(courseId));
        }
        else if (data.Contains("test-") && int.TryParse(data.Replace("test-", ""), out var testId) && !_OpeningWindow)
        {
            _OpeningWindow = true;
            await Navigation.PushAsync(PageFactory.TestPage(testId));
        }
        else if (data.Contains("survey-") && int.TryParse(data.Replace("survey-", ""), out var surveyId) && !_OpeningWindow)
        {
            _OpeningWindow = true;
            await Navigation.PushAsync(PageFactory.SurveyPage(surveyId, 0, 0));
        }
        else if (data.Contains("reference-") && int.TryParse(data.Replace("reference-", ""), out var referenceId) && !_OpeningWindow)
        {
            _OpeningWindow = true;
            await Navigation.PushAsync(PageFactory.ReferencePage(referenceId));
        }
        else if (data.Contains("esign-") && int.TryParse(data.Replace("esign-", ""), out var eSignId) && !_OpeningWindow)
        {
            _OpeningWindow = true;
            await Navigation.PushAsync(PageFactory.ESignPage(eSignId));
        }
        else if (data.Contains("videoresponse||"))
        {
            var breakInto = data.Split("||");
            var stepId = -1;
            var completeStepId = "";
            if (breakInto.Length == 3)
            {
                if (int.TryParse(breakInto[1], out var takenStepId))
                {
                    stepId = takenStepId;
                }
                completeStepId = breakInto[2];
            }

            if (!string.IsNullOrEmpty(completeStepId))
            {
                _OpeningWindow = true;
                await Navigation.PushAsync(PageFactory.VideoPreview(new LearningPlanStep
                {
                    currentProgress = $"Completed-{completeStepId}", pkStepID = stepId
                }));
            }
            else
            {
                TakeVideo(stepId);
            }
        }
        else if (data.Contains("readyForOtherActions-"))
        {
            // The remainder is the page URL reported by the injected poller in Navigated.
            FinishNavigatedActions(data.Replace("readyForOtherActions-", ""));
        }
    }

    /// <summary>
    /// Closes the parent page modally or normally, depending on how this view was opened. If the
    /// parent is not a ContentPage, the navigation is null and the resulting exception is caught
    /// and logged like any other pop failure.
    /// </summary>
    public async void Dismiss()
    {
        try
        {
            if (_IsFromModal)
            {
                await ((_Parent as ContentPage)?.Navigation).PopModalAsync();
            }
            else
            {
                await ((_Parent as ContentPage)?.Navigation).PopAsync();
            }
        }
        catch (Exception ex)
        {
            AppLogger.LogInformation("LogToCloud", "Dismiss", $"{"AngularWebviewPage"}|INFORMATIONAL CAUGHT EXCEPTION {ex}");
        }
    }

    /// <summary>
    /// Shows a record-response prompt over the parent's layout. Cancel just removes the prompt,
    /// while confirm removes it, marks a window as opening and pushes the media-capture page for
    /// this step.
    /// </summary>
    private void TakeVideo(int id)
    {
        _lpTakeVideoAlert = UIUtils.TakeLPStepVideoAlert(this, id, LangService["Record Response"], IconSet.fas_Video,
            () => { _Parent.PageLayout.Children.Remove(_lpTakeVideoAlert); },
            () =>
            {
                _Parent.PageLayout.Children.Remove(_lpTakeVideoAlert);
                _OpeningWindow = true;
                Navigation.PushModalAsync(
                    PageFactory.MediaCapture($"/mr/learningplanvideoresponse{id}", isDeeplinkQuery: false));
            });
        // The size is in device-independent units: for example a 1080-pixel width at density 3 is
        // 360, so the width is 342.
        _lpTakeVideoAlert.WidthRequest = (DeviceDisplay.Current.MainDisplayInfo.Width /
                                          DeviceDisplay.Current.MainDisplayInfo.Density) * .95;
        _lpTakeVideoAlert.HeightRequest = (DeviceDisplay.Current.MainDisplayInfo.Height /
                                           DeviceDisplay.Current.MainDisplayInfo.Density) * .65;
        
        // The prompt is centered above other content and spans every row of the parent grid, or
        // one row if the grid defines none.
        _Parent.PageLayout.Children.Add(_lpTakeVideoAlert.Center().ZIndex(10).Row(0)
            .RowSpan(Math.Max(1, _Parent.PageLayout.RowDefinitions.Count)));
    }

    /// <summary>
    /// Runs after each page load. The nocourse landing page triggers the session-keys script and
    /// then the real target. Every other page gets a poller that reports back once the document is
    /// fully loaded.
    /// </summary>
    private async void Navigated(object sender, HybridWebNavigationEventArgs e)
    {
        if (e.Url.Contains("dashboard/mobile"))
        {
            _HasNavigatedToMobileDash = true;
        }

        if (e.Url.EndsWith("nocourse.html"))
        {
            var keysSetFunction = await SessionService.GetAngularKeysSetFunction();
            // The target is loaded only in the script's completion callback, so the keys are set
            // before the next page is requested.
            WebView.EvaluteJavascript.Invoke(keysSetFunction, _ =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (!string.IsNullOrEmpty(RedirectPath))
                    {
                        WebView.Source = $"https://" + SessionService.CurrentClientDomain + "/content2" + RedirectPath;
                    }
                    else
                    {
                        WebView.Source = SessionService.AngularDashboardUrl;
                    }
                });
            });
        }
        else
        {
            // Because the global var persists in the page, a second injection first clears an
            // interval left by an earlier one. The poller checks every 250 ms and sends
            // "readyForOtherActions-" plus the current URL once readyState is "complete".
            WebView.InjectUserScript.Invoke(@"
                if (checkReadyInterval) {
                    clearInterval(checkReadyInterval);
                }
                var checkReadyInterval = setInterval(() => {
                    if (document.readyState === 'complete') {
                        clearInterval(checkReadyInterval);
                        invokeCSharpAction('readyForOtherActions-' + window.location.href);
                    }
                }, 250);");
        }
    }

    /// <summary>
    /// Decides what to do with a fully loaded page. Login triggers the login script. Dashboard or
    /// full-redirect pages get the modal script, and the selection page gets it after a delay.
    /// Pages matching only the redirect path run OnNavigatedRunScript, and anything else reports
    /// failure.
    /// </summary>
    private void FinishNavigatedActions(string url)
    {
        AppLogger.LogInformation("AngularWebviewPage", "Navigated", url);
        
        var isLogin = string.Equals(url, SessionService.AngularLoginUrl, StringComparison.OrdinalIgnoreCase);
        var isDashboard = string.Equals(url, SessionService.AngularDashboardUrl, StringComparison.OrdinalIgnoreCase);
        var isActivityDashboard = string.Equals(url, SessionService.AngularActivityDashboardUrl, StringComparison.OrdinalIgnoreCase);
        var isVoyagerSelection = string.Equals(url, SessionService.AngularVoyagerSelectionUrl, StringComparison.OrdinalIgnoreCase);
        // For RedirectPath "/dashboard/mobile?tab=2", a URL ending in "dashboard/mobile?tab=2"
        // sets both flags. One ending in "dashboard/mobile" sets only isRedirect and takes the
        // later isRedirect branch, unless it equals a dashboard URL.
        var isParameterizedRedirect = url.Contains(RedirectPath, StringComparison.OrdinalIgnoreCase);
        var isRedirect = url.Contains(_RedirectPathNoQueryParams, StringComparison.OrdinalIgnoreCase);
        if (isLogin)
        {
            TriggerLogin();
        }
        else if (isDashboard || isActivityDashboard || isParameterizedRedirect)
        {
            if (isParameterizedRedirect || isRedirect)
            {
                RefreshUntilAvailable();
            }
            ShowModal();
        }
        else if (isVoyagerSelection)
        {
            // The delay runs off the UI thread, and ShowModal is then marshalled back to the main
            // thread.
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                MainThread.BeginInvokeOnMainThread(ShowModal);
            });
        }
        else if (isRedirect)
        {
            StatusIndicator.Dismiss();
            WebView.EvaluteJavascript.Invoke(OnNavigatedRunScript, result =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OnNavigatedRunScriptResultCompletion?.Invoke(result);
                });
            });
        }
        else
        {
            // Unrecognised pages are treated as a load failure, which dismisses the view unless it
            // is shown in place.
            RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
            {
                Data = "modal-failed"
            });
        }
    }

    /// <summary>
    /// Runs the session's login script for RedirectPath. Attempts are counted before the script
    /// runs: calls with the counter at 0 to 3 proceed, and the fifth call reports "modal-failed". A
    /// successful login navigates again, which brings control back here through Navigated.
    /// </summary>
    private async void TriggerLogin()
    {
        if (_LoginAttempts > 3)
        {
            RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
            {
                Data = "modal-failed"
            });
            return;
        }
        _LoginAttempts++;
        
        var loginFunction = await SessionService.GetAngularLoginFunction(RedirectPath);
        WebView.EvaluteJavascript.Invoke(loginFunction, result =>
        {
            AppLogger.LogInformation("AngularWebviewPage", "TriggerLogin", "with result >>> " + result + " <<<");
            // Strips double quotes so a quoted result such as "\"success\"" compares equal to
            // success.
            result = result.Replace("\"", "");
            
            if (result != "success")
            {
                RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
                {
                    Data = "modal-failed"
                });
            }
        });
    }

    /// <summary>
    /// Runs AngularScript once the page's AspireAppFuncs object exists. If the object is missing,
    /// it reloads the page, and the reload leads back here through Navigated and
    /// FinishNavigatedActions. That loop stops after 16 reloads.
    /// </summary>
    private void ShowModal()
    {
        if (_ModalAttempts >= 1)
        {
            StatusIndicator.Dismiss();
            return;
        }
        
        if (_FailureAttempts > 15)
        {
            RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
            {
                Data = "modal-failed"
            });
            return;
        }
        
        var confirmFunctionsExist = @"
(function() { 
    try { 
        AspireAppFuncs.namespace; 
        return 'success'; 
    } catch { 
        return 'failure'; 
    } 
})()";
        
        WebView.EvaluteJavascript.Invoke(confirmFunctionsExist, functionsExist =>
        {
            functionsExist = functionsExist.Replace("\"", "");
            if (functionsExist == "success")
            {
                // Incremented before the script runs, so a second ShowModal call while the first
                // is still evaluating returns early.
                _ModalAttempts++;
                WebView.EvaluteJavascript.Invoke(AngularScript, result =>
                {
                    _FailureAttempts = 0;
                    AppLogger.LogInformation("AngularWebviewPage", "ShowModal", "with result >>> " + result + " <<<");
                    result = result.Replace("\"", "");
                    if (result == "success")
                    {
                        StatusIndicator.Dismiss();
                        RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
                        {
                            Data = "modal-ready"
                        });
                    }
                    else
                    {
                        RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
                        {
                            Data = "modal-failed"
                        });
                    }
                });
            
            
            }
            else if (functionsExist == "failure")
            {
                // Clearing the flag keeps the Navigating guard from treating the reload as a
                // repeat visit to the mobile dashboard.
                _HasNavigatedToMobileDash = false;
                _FailureAttempts++;
                WebView.EvaluteJavascript.Invoke("location.reload();", _ => { });
            }
        });
    }

    /// <summary>
    /// Checks the same AspireAppFuncs probe as ShowModal. On success it resets the shared failure
    /// counter and dismisses the indicator, and otherwise it reloads the page. A result other than
    /// success or failure does nothing.
    /// </summary>
    private void RefreshUntilAvailable()
    {
        if (_FailureAttempts > 15)
        {
            RunCSharpFromJS(null, new JSInvokeCSharpEventArgs
            {
                Data = "modal-failed"
            });
            return;
        }
        var confirmFunctionsExist = @"
(function() { 
    try { 
        AspireAppFuncs.namespace; 
        return 'success'; 
    } catch { 
        return 'failure'; 
    } 
})()";
        
        WebView.EvaluteJavascript.Invoke(confirmFunctionsExist, functionsExist =>
        {
            functionsExist = functionsExist.Replace("\"", "");
     
            if (functionsExist == "success")
            {
                _FailureAttempts = 0;
                StatusIndicator.Dismiss();
            }
            else if (functionsExist == "failure")
            {
                _FailureAttempts++;
                WebView.EvaluteJavascript.Invoke("location.reload();", _ => { });
            }
        });
    }
}
