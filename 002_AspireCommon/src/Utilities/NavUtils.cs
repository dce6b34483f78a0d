/*
 * Moves the user between pages in response to sign-in, stored deep links, push notifications and
 * taps on training items, building every target page through PageFactory. Sign-in either refreshes
 * the stored tokens or runs a browser login whose callback tokens are saved to SessionService.
 * Deep links are handled in two steps: a ThereIs… check classifies the query held in
 * SessionService, then the matching Serve… method classifies it again, clears the stored link and
 * pushes a page. Notification payloads are cleared from the session before parsing, so the same
 * push is not navigated twice. Pages are pushed either onto a caller-supplied page's stack or onto
 * Application.Current.MainPage.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Plugin.Utilities;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Aspire.Common.Utilities
{
    // util methods used for navigation between pages
    public class NavUtils
    {
        #region Helper Methods

        // shared method called when first landing on home
        public static async Task<bool> RefreshAccess(bool shouldDispatchLogin = true)
        {
            // Asks the server for a fresh access token first; the two checks below then read
            // whatever tokens the session holds afterwards.
            await MobileRequest.GetNewAccessToken();

            var hasValidAccessToken = !String.IsNullOrEmpty(await SessionService.GetCurrentAccessToken());
            // Short-circuits, so the refresh token is only read when an access token exists; both
            // must be non-empty for success.
            var hasValidRefreshToken = hasValidAccessToken && !String.IsNullOrEmpty(await SessionService.GetCurrentRefreshToken());

            if (hasValidAccessToken && hasValidRefreshToken)
            {
                // The login message is queued to the UI thread, so the method returns true before
                // any "login-success" subscriber has run; passing false refreshes silently.
                MainThread.BeginInvokeOnMainThread(new Action(() =>
                {
                    if (shouldDispatchLogin)
                    {
                        AppMessagingService.Send("LoginPage", "login-success", new object());
                    }
                }));

                return true;
            }

            return false;
        }

        #endregion

        #region Native Browser Login

        /// <summary>
        /// Clears the session except the client, fetches the sign-in URL for the current client
        /// domain, opens it in the platform browser, and saves the two tokens from the callback.
        /// Returns true only when both tokens were received and saved.
        /// </summary>
        public static async Task<bool> TriggerCaldanexOneLogin()
        {
            SessionService.LogOut(clearClient: false);

            bool tokensEqualsNotNil = false;

            try
            {
                GetY1Return returnValue =
                    await MobileRequest.GetRequest<GetY1Return>("api/mobile/GetCaldanexOneURL",
                        new Dictionary<string, string>()
                    {
                    { "Domain", SessionService.CurrentClientDomain }
                    }, false);

                // Substituting an empty result means the code below never dereferences a null
                // response.
                if (returnValue == null)
                {
                    returnValue = new GetY1Return();
                }

                // There is a hidden character with a + sign in the parameters passed on the url.
                Uri requestUri =
                    new Uri(returnValue.yardioneurl.Replace(" ", "+"));

                // Set Callback Uri to be aspiresso
                Uri callbackUri = new Uri("aspiresso://");

                // The callback scheme has to match the one the app registers for WebAuthenticator;
                // the call only returns once the browser redirects there, and throws if the user
                // cancels.
                WebAuthenticatorResult authResult = await WebAuthenticator.Default.AuthenticateAsync(requestUri, callbackUri);

                // TryGetValue leaves the token null when the callback lacks that key, which the
                // next check treats as failure.
                authResult.Properties.TryGetValue("access_token", out string? accessToken);
                authResult.Properties.TryGetValue("refreshtoken", out string? refreshToken);

                tokensEqualsNotNil = !String.IsNullOrEmpty(accessToken) && !String.IsNullOrEmpty(refreshToken);

                if (tokensEqualsNotNil)
                {
                    await SessionService.SaveAuth(accessToken ?? "", refreshToken ?? "");
                }
            }
            catch (Exception ex)
            {
                // Any failure along the way, including a cancelled browser session, is logged and
                // the method returns false.
                AppLogger.LogError("NavUtils", "TriggerCaldanexOneLogin", ex);
            }

            return tokensEqualsNotNil; // should initiate navigation when true
        }
        #endregion

        #region Simple Page Navigation

        /// <summary>
        /// Silently does nothing unless the app's main page is exactly a NavigationPage; the check
        /// compares exact types, so a subclass of NavigationPage is skipped as well.
        /// </summary>
        public static void NavigateToAudioRecording(string query)
        {
            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.MainPage == null)
            {
                return;
            }

            // The recording page is shown modally and the push is not awaited, so the method
            // returns before it appears.
            if (Application.Current.MainPage.GetType() == typeof(NavigationPage))
            {
                ((NavigationPage)Application.Current.MainPage).Navigation.PushModalAsync(PageFactory.AudioRecording(query));
            }
        }

        /// <summary>
        /// Same guards as the audio path; the raw deep-link query is handed to the capture page
        /// flagged as coming from a deep link.
        /// </summary>
        public static void NavigateToPhotoVideo(string query)
        {
            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.MainPage == null)
            {
                return;
            }

            var dict =  new Dictionary<string, object>
                {
                    { "kDeepLinkQuery", query }
                };

            if (Application.Current.MainPage.GetType() == typeof(NavigationPage))
            {
                ((NavigationPage)Application.Current.MainPage).Navigation.PushModalAsync(PageFactory.MediaCapture(query, isDeeplinkQuery: true));
            }
        }

        /// <summary>
        /// Opens the full shared URL in a web page pushed onto the main navigation stack, not
        /// modally; an empty URL does nothing.
        /// </summary>
        public static void OpenAnonymousSurvey(string? url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return;
            }

            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.MainPage == null)
            {
                return;
            }

            if (Application.Current.MainPage.GetType() == typeof(NavigationPage))
            {
                ((NavigationPage)Application.Current.MainPage).Navigation.PushAsync(PageFactory.LookAtURL(url));
            }
        }
        #endregion

        #region Deep Link Navigation

        /// <summary>
        /// Reports whether the stored query is one of the link kinds that ServeAuthDeepLink
        /// handles; the checks here mirror that method's, so a new kind must be added to both.
        /// </summary>
        public static bool ThereIsLogInRequiredDeepLink()
        {
            var deepLinkQueryParams = SessionService.CurrentDeepLinkQuery;

            if (String.IsNullOrEmpty(deepLinkQueryParams))
            {
                return false;
            }

            bool isCourse = DeepLinkUtil.isCourseDeepLink(deepLinkQueryParams);
            bool isLearningPlan = DeepLinkUtil.isLearningPlanDeepLink(deepLinkQueryParams);
            bool isEvent = DeepLinkUtil.isEventDeepLink(deepLinkQueryParams);
            bool isResource = DeepLinkUtil.isResourceDeepLink(deepLinkQueryParams);
            bool isSurvey = DeepLinkUtil.isSurvey(deepLinkQueryParams);
            bool isESign = DeepLinkUtil.isESign(deepLinkQueryParams);
            bool isAspireCatalogLink = DeepLinkUtil.isAspireCatalogLink(deepLinkQueryParams);

            return isCourse || isLearningPlan || isEvent || isResource || isSurvey || isESign || isAspireCatalogLink;
        }

        /// <summary>
        /// Counterpart for links that can open without signing in; ServeNonAuthDeepLink handles
        /// exactly these three kinds.
        /// </summary>
        public static bool ThereIsNonAuthDeepLink()
        {
            var deepLinkQueryParams = SessionService.CurrentDeepLinkQuery;

            if (String.IsNullOrEmpty(deepLinkQueryParams))
            {
                return false;
            }

            bool isAudioRecording = DeepLinkUtil.isAudioRecording(deepLinkQueryParams);
            bool isPhotoVideoCapture = DeepLinkUtil.isVideoPhotoResponse(deepLinkQueryParams);
            bool isAnonymousSurvey = DeepLinkUtil.isAnonymousSurvey(deepLinkQueryParams);

            return isAudioRecording || isPhotoVideoCapture || isAnonymousSurvey;
        }

        /// <summary>
        /// Classifies the stored query, clears the stored URL and query so the link is served once,
        /// then routes by the first matching kind in the order below. The query is split on "/"
        /// with empty entries dropped, so "/12/34/x" gives ["12","34","x"]. Fewer than two segments
        /// ends the method with the link already cleared.
        /// </summary>
        public static async void ServeAuthDeepLink(Page page)
        {
            var deepLinkQueryParams = SessionService.CurrentDeepLinkQuery;

            bool isCourse = DeepLinkUtil.isCourseDeepLink(deepLinkQueryParams);
            bool isLearningPlan = DeepLinkUtil.isLearningPlanDeepLink(deepLinkQueryParams);
            bool isEvent = DeepLinkUtil.isEventDeepLink(deepLinkQueryParams);
            bool isResource = DeepLinkUtil.isResourceDeepLink(deepLinkQueryParams);
            bool isSurvey = DeepLinkUtil.isSurvey(deepLinkQueryParams);
            bool isESign = DeepLinkUtil.isESign(deepLinkQueryParams);
            bool isAspireCatalogLink = DeepLinkUtil.isAspireCatalogLink(deepLinkQueryParams);

            // Clearing happens before any navigation, so a failure further down still consumes the
            // link.
            SessionService.CurrentDeepLinkURL = "";
            SessionService.CurrentDeepLinkQuery = "";

            var paths = deepLinkQueryParams.Split("/", StringSplitOptions.RemoveEmptyEntries);

            if (paths.Length < 2)
            {
                return;
            }

            if (isCourse)
            {
                // The first segment is preferred; the second is used only when the first is not an
                // integer, and if neither parses nothing is pushed.
                var canParseKey = int.TryParse(paths[0], out var idKey);
                var canParseUID = int.TryParse(paths[1], out var idUID);

                if (canParseKey)
                {
                    NavigateToCourseWithID(idKey, page);
                }
                else if (canParseUID)
                {
                    NavigateToCourseWithID(idUID, page);
                }
            }
            else if (isLearningPlan)
            {
                // Drops the two-letter prefix, so a first segment of "pn42" yields 42.
                var processedParts = paths[0].Remove(0, 2); // remove 'pn'
                if (int.TryParse(processedParts, out var learningPlanId))
                {
                    NavigateToLearningPlanWithID(learningPlanId, page);
                }
            }
            else if (isEvent)
            {
                // Same prefix handling as learning plans: "en7" yields event 7.
                var processedParts = paths[0].Remove(0, 2); // remove 'en'
                if (int.TryParse(processedParts, out var eventId))
                {
                    NavigateToEventWithID(eventId, page);
                }
            }
            else if (isResource)
            {
                // The long form carries a location ID and a target, e.g. "/15/3/resource" gives
                // location 15 and target 3; the resource is fetched by that location and its own
                // ResourceID is opened.
                var resourceRegex = new Regex("/[0-9]+/[0-9]+/resource");
                var resourceMatch = resourceRegex.Match(deepLinkQueryParams);

                if (resourceMatch.Success)
                {
                    var processedParts = deepLinkQueryParams.Split("/", StringSplitOptions.RemoveEmptyEntries);
                    if (processedParts.Length >= 3)
                    {
                        if (int.TryParse(processedParts[0], out int resourceLocId) && int.TryParse(processedParts[1], out int targetId))
                        {
                            var resource = await new TrainingService().GetResourceByLocID(resourceLocId);
                            page.Navigation.PushAsync(PageFactory.ResourceViewer(resource.ResourceID, targetId));
                        }
                    }
                }
                else
                {
                    // Short form: "/resource/88" becomes "88" and opens resource 88 with target 0.
                    if (int.TryParse(deepLinkQueryParams.Replace("/resource/", ""), out var resourceId)) // remove /resource/
                    {
                        page.Navigation.PushAsync(PageFactory.ResourceViewer(resourceId, 0));
                    }
                }
            }
            else if (isSurvey)
            {
                int surveyId = 0; // if ID not found push with default 0 value
                // Two layouts are accepted: "/5/survey" takes the ID from the first segment, and
                // "/survey/9" from the second.
                var surveyRegex = new Regex("/[0-9]+/survey");
                var surveyMatch = surveyRegex.Match(deepLinkQueryParams);

                var processedParts = deepLinkQueryParams.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (surveyMatch.Success && processedParts.Length > 0)
                {
                    int.TryParse(processedParts[0], out surveyId);
                }
                else
                {
                    surveyRegex = new Regex("survey/[0-9]+");
                    surveyMatch = surveyRegex.Match(deepLinkQueryParams);

                    if (surveyMatch.Success && processedParts.Length >= 2)
                    {
                        int.TryParse(processedParts[1], out surveyId);
                    }
                }

                // The survey page is pushed even when no ID was parsed, in which case it receives
                // 0.
                page.Navigation.PushAsync(PageFactory.SurveyPage(surveyId, 0, 0));
            }
            else if (isESign)
            {
                int eSignId = 0;
                var processedParts = deepLinkQueryParams.Split('/', StringSplitOptions.RemoveEmptyEntries);
                // A non-numeric first segment leaves the ID at 0, and the e-sign page still opens.
                int.TryParse(processedParts[0], out eSignId); // [0] because esignedit/ID

                page.Navigation.PushAsync(PageFactory.ESignPage(eSignId, ""));
            }
            else if (isAspireCatalogLink)
            {
                // The remainder after removing "/content2" is opened as a URL in an admin page
                // titled with the localized "Aspire Catalog" text.
                string url = deepLinkQueryParams.Replace("/content2", "").Trim();
                page.Navigation.PushAsync(PageFactory.AdminPage(LanguageService.Instance["Aspire Catalog"], url, false));
            }
        }

        /// <summary>
        /// Reads both the stored URL and query before clearing them, then opens the first matching
        /// kind; unlike ServeAuthDeepLink there is no segment-count guard.
        /// </summary>
        public static void ServeNonAuthDeepLink()
        {
            var urlOpened = SessionService.CurrentDeepLinkURL;
            var deepLinkQueryParams = SessionService.CurrentDeepLinkQuery;

            bool isAudioRecording = DeepLinkUtil.isAudioRecording(deepLinkQueryParams);
            bool isPhotoVideoCapture = DeepLinkUtil.isVideoPhotoResponse(deepLinkQueryParams);
            bool isAnonymousSurvey = DeepLinkUtil.isAnonymousSurvey(deepLinkQueryParams);

            SessionService.CurrentDeepLinkURL = "";
            SessionService.CurrentDeepLinkQuery = "";

            if (isAudioRecording)
            {
                NavigateToAudioRecording(deepLinkQueryParams);
            }
            else if (isPhotoVideoCapture)
            {
                NavigateToPhotoVideo(deepLinkQueryParams);
            }
            else if (isAnonymousSurvey)
            {
                // Capture pages take the query, but the survey needs the whole opened URL.
                OpenAnonymousSurvey(urlOpened); // have to use full url for survey sharing
            }
        }

        #endregion

        #region Training Deep Link Navigations

        /// <summary>
        /// Each of these helpers pushes the target page onto the given page's own navigation stack.
        /// </summary>
        public static async void NavigateToCourseWithID(int id, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.CoursePage(id));
        }

        public static async void NavigateToLearningPlanWithID(int id, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.LearningPlanPage(id));
        }

        public static async void NavigateToEventWithID(int id, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.EventPage(id));
        }

        #endregion

        #region Needs Training Utils 

        /// <summary>
        /// Maps a training item to its detail page by type; any other type is ignored.
        /// </summary>
        public static async void TrainingItemTapped(TrainingItem item, Page page)
        {
            switch (item.TrainingType)
            {
                case TrainingType.Event:
                    {
                        await page.Navigation.PushAsync(PageFactory.EventPage(item.ItemId));
                        break;
                    }
                case TrainingType.LearningPlan:
                    {
                        await page.Navigation.PushAsync(PageFactory.LearningPlanPage(item.ItemId));
                        break;
                    }
                case TrainingType.Course:
                    {
                        await page.Navigation.PushAsync(PageFactory.CoursePage(item.ItemId));
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion

        #region Required Tasks Utils

        public static async void NavigateToTestWithId(int id, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.TestPage(id));
        }

        public static async void NavigateToESignWithId(int id, string primarySignerId, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.ESignPage(id, primarySignerId));
        }

        public static async void NavigateToSurveyWithId(int id, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.SurveyPage(id));
        }

        public static async void NavigateToReferenceWithId(int id, Page page)
        {
            await page.Navigation.PushAsync(PageFactory.ReferencePage(id));
        }

        #endregion

        #region Remote Notifications 

        /// <summary>
        /// Acts only when a session is logged in with an unexpired token; otherwise the call
        /// returns and leaves the stored notification data as it was.
        /// </summary>
        public static async void CheckRemoteNotification(string remoteNotif)
        {
            var isLoggedIn = SessionService.IsLoggedIn;
            var isAuthExpired = await SessionService.IsAuthTokenExpired();
            if ( isLoggedIn && !isAuthExpired)
            {
                try
                {
                    if (!String.IsNullOrEmpty(remoteNotif))
                    {
                        // Cleared before parsing, so even a payload that fails below is not
                        // processed again.
                        SessionService.CurrentNotificationData = ""; // prevents double navigation
                        // A JSON "null" payload deserializes to null and is replaced by an empty
                        // notification.
                        var notification = JsonSerializer.Deserialize<RemoteNotification>(remoteNotif) ?? new RemoteNotification();
                        ProcessNotification(notification);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by ProcessNotification are also caught here, since that
                    // method runs synchronously, and the raw payload is logged with them.
                    AppLogger.LogError("NavUtils", "CheckRemoteNotification", ex, new Dictionary<string, string>()
                    {
                        { "notification", remoteNotif}
                    });
                }
            }
        }

        /// <summary>
        /// Pushes the page for a parsed notification onto the main page's stack, and stops first
        /// when there is no main page or terms still need accepting.
        /// </summary>
        private static void ProcessNotification(RemoteNotification notification)
        {
            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.MainPage == null)
            {
                return;
            }
            // user hasn't accepted terms and conditions yet
            // block push till detail gets displayed
            if (SessionService.NeedsToAcceptTermsAndConditions)
            {
                return; // user will have to retry in order to navigate
            }

            // Type must be an integer string matching the enum; a non-numeric value throws, which
            // surfaces in the caller's catch. An unparsable TypeID falls back to 0.
            var type = (RemoteNotificationType)int.Parse(notification.Type);
            int.TryParse(notification.TypeID, out var typeId);

            switch (type)
            {
                case RemoteNotificationType.Course:
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.CoursePage(typeId));
                    break;
                case RemoteNotificationType.Event:
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.EventPage(typeId));
                    break;
                case RemoteNotificationType.LearningPlan:
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.LearningPlanPage(typeId));
                    break;
                case RemoteNotificationType.ESign:
                    // The primary signer key is read as an integer from the extra JSON data and
                    // passed on as a string.
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.ESignPage(typeId, StringUtils.GetIntFrom(notification.JSONStringExtraData, "PrimarySignerKey").ToString())); break;
                case RemoteNotificationType.Survey:
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.SurveyPage(typeId)); break;
                case RemoteNotificationType.Reference:
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.ReferencePage(typeId)); break;
                case RemoteNotificationType.Test:
                    Application.Current.MainPage.Navigation.PushAsync(PageFactory.TestPage(typeId)); break;
                case RemoteNotificationType.Announcement:
                    try
                    {
                        // The extra data holds a JSON list of announcements; exactly one with a
                        // numeric TypeID opens that announcement directly.
                        List<RemoteNotification> listOfAnnouncements = JsonSerializer.Deserialize<List<RemoteNotification>>(notification.JSONStringExtraData) ?? new List<RemoteNotification>();
                        if (listOfAnnouncements.Count == 1 && int.TryParse(listOfAnnouncements[0].TypeID, out var announcementId))
                        {
                            Application.Current.MainPage.Navigation.PushAsync(PageFactory.Announcement(announcementId, false));
                        }
                        else
                        {
                            // Any other count, including zero, or a non-numeric single ID, shows
                            // the list modally.
                            Application.Current.MainPage.Navigation.PushModalAsync(PageFactory.Announcements(listOfAnnouncements));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Announcement failures are logged here and not rethrown, so the caller's
                        // catch does not run for them.
                        AppLogger.LogInformation("LogToCloud", "ProcessNotifications", $"Failed to process announcements notification >>> {ex} <<<");
                    }
                    break;
                // Unset, marketing and unknown types navigate nowhere.
                case RemoteNotificationType.Unset:
                case RemoteNotificationType.Marketing:
                default:
                    break;
            }
        }

        #endregion
    }
}
