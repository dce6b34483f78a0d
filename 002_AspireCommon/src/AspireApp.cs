/*
 * Runs the app shell. The constructor records an optional fixed client domain, wires global
 * exception logging and theme changes, subscribes to app messages and shows the handshake page.
 * Window lifecycle events then run a version check when the window is created and a token check on
 * every resume. Most navigation happens in RouteToCorrectPage, which reacts to messages by
 * changing SessionService state, calling the profile, notification and dashboard services, and
 * replacing MainPage with a new NavigationPage. SessionService is the state that these paths
 * share, read and write.
 */
using Aspire.Resources.Styles;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading.Tasks;
using Aspire.Common.Models;
using Microsoft.Maui.Controls;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.Pages;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Collections.Generic;
using System.Text.Json;

namespace Aspire.Common;

public class AspireApp : Microsoft.Maui.Controls.Application
{
    readonly Debouncer _LogoutDebounce = new Debouncer(1);

    /// <summary>
    /// A null, empty or whitespace domain leaves IsHarcodedClient false and CurrentClientDomain
    /// untouched; any other value sets both the flag and the domain.
    /// </summary>
    public AspireApp(string hardCodedClientDomain = null)
    {
        SessionService.IsHarcodedClient = false;

        if (!string.IsNullOrWhiteSpace(hardCodedClientDomain))
        {
            SessionService.IsHarcodedClient = true;
            SessionService.CurrentClientDomain = hardCodedClientDomain;
        }

        // First-chance exceptions are logged only at information level because they fire for every
        // thrown exception, including ones that are later caught.
        AppDomain.CurrentDomain.FirstChanceException += (s, e) => {
            AppLogger.LogInformation("FirstChanceException", "handler", $"{e.Exception}");
        };

        AppDomain.CurrentDomain.UnhandledException += (s, e) => {
            AppLogger.LogError("UnhandledException", "handler", $"{e.ExceptionObject}");
        };

        TaskScheduler.UnobservedTaskException += (s, e) => {
            AppLogger.LogError("UnhandledException", "task-handler", $"{e.Exception}");
        };

        // Re-runs UIUtils.CheckAppTheme on every system theme change; the login path calls the
        // same check after loading user preferences.
        Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += (s, e) =>
        {
            UIUtils.CheckAppTheme();
        };

        // Listeners are registered before the first page is created, so messages sent from the
        // handshake page reach RouteToCorrectPage.
        RegisterListeners();

        Resources.MergedDictionaries.Add(new SkiaSharp.Extended.UI.Controls.Themes.SKLottieViewResources());
        Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Colors());
        Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Styles());

        MainThread.BeginInvokeOnMainThread(()=> {
            MainPage = new NavigationPage(PageFactory.Handshake());
        });
    }
    public static ContentPage CurrPage;
    /// <summary>
    /// Attaches the lifecycle handlers to the window the base creates; Stopped is wired to an empty
    /// handler.
    /// </summary>
    protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState activationState)
    {
        Window window = base.CreateWindow(activationState);

        window.Created += AppJustStarted;
        window.Resumed += AppResumed;
        window.Stopped += AppStopped;

        return window;
    }

    private void AppStopped(object sender, EventArgs e)
    {
    }

    private void AppJustStarted(object sender, EventArgs e)
    {
        VersionCheck();
    }

    /// <summary>
    /// A logged-in session with an expired token gets one refresh attempt, and only a failed
    /// refresh replaces MainPage with a fresh handshake page.
    /// </summary>
    private async void AppResumed(object sender, EventArgs e)
    {
        // lets handle auth token expired:
        bool isAuthTokenExpired = await SessionService.IsAuthTokenExpired();
        if (SessionService.IsLoggedIn && isAuthTokenExpired)
        {
            var attemptRefresh = await NavUtils.RefreshAccess(false);
            if (!attemptRefresh)
            {
                // so it failed to refresh => auth token was expired and refresh
                // token, lets logout:
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MainPage = new NavigationPage(PageFactory.Handshake());
                });
            }
        }

        // Logs are shared only when a navigation page is showing something other than the
        // handshake page; the flag is cleared before sharing, so a later resume does not share the
        // same request again.
        if (Microsoft.Maui.Controls.Application.Current?.MainPage is NavigationPage nv)
        {
            if (nv.CurrentPage.GetType() != typeof(HandshakePage))
            {
                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    if (SessionService.ShouldIOSShareLogs)
                    {
                        SessionService.ShouldIOSShareLogs = false;
                        await AppLogger.ShareLogs(false);
                    }
                }
            }
        }
        // These two calls run on every resume, whether or not the token or log steps did anything.
        SessionService.HasClientSwitched();
        AppMessagingService.Send(nameof(AspireApp), "check-status-bar-style", new TalrarelMessage());
    }

    /// <summary>
    /// Every message delivered here with a non-null Value is routed; messages whose Value is null
    /// are dropped.
    /// </summary>
    void RegisterListeners()
    {
        AppMessagingService.Register(this, (_, message) =>
        {
            var m = message.Value;
            if (m != null)
                RouteToCorrectPage(m);
        });
    }

    bool _iosNeedsToUpdateToken = false;
    /// <summary>
    /// Dispatches on ControlId and MessageType. Only the first matching branch runs, and messages
    /// that match no branch are ignored.
    /// </summary>
    async void RouteToCorrectPage(TalrarelMessage msg)
    {
        // && binds tighter than ||, so this matches an Access Denied from appuseraccess, or a
        // user-logout or sign-in-expired message from any sender.
        if (msg.ControlId == "appuseraccess" && msg.MessageType == "Access Denied" || (msg.MessageType == "user-logout") || msg.MessageType == "sign-in-expired")
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AppMessagingService.Send("App", "sli", "");
            });

            // The session is cleared at once, while the device token update and the switch to the
            // login page run through _LogoutDebounce.
            SessionService.LogOut(false);

            _LogoutDebounce.Debounce(async () =>
            {
                var notifService = new NotificationsService();
                await notifService.UpdateDeviceToken(true);
                _iosNeedsToUpdateToken = true;

                AppMessagingService.Send("App", "dli", "");

                //not on mainthread as there will be an infinite loop
                MainPage = new NavigationPage(PageFactory.Login(""));
            });
            
        }
        else if ((msg.ControlId == "LoginPage" && msg.MessageType == "login-success") || (msg.ControlId == "HandshakePage" && msg.MessageType == "sign-in-valid"))
        {
            // Marks the session logged in before any awaited call. It then loads preferences,
            // applies theme and language, registers the device token, and fetches the profile,
            // roles and styles in sequence, and only after all of that shows the landing page.
            SessionService.IsLoggedIn = true;
            IProfileService profileService = new ProfileService();
            INotificationService notifService = new NotificationsService();

            IDashboardService dashService = new DashboardService();

            AppMessagingService.Send("App", "sli", "");

            var prefs = await profileService.GetUserPreferences();
            SessionService.SaveUserPreferences(prefs);

            UIUtils.CheckAppTheme();
            UIUtils.CheckAppLanguage();

            await notifService.UpdateDeviceToken();
            var aspProf = await profileService.GetAngularProfile();
            List<AngularRole> roles = await profileService.GetAngularRoles();

            AppCustomization styles = await dashService.GetStyles();
            // Styles go through the main thread dispatcher, separately from the later page switch.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UIUtils.SyncStyles(styles);
            });

            AppMessagingService.Send("App", "dli", "");
            // Only the first role's first database is kept; with no roles or no databases,
            // AngularDatabase keeps its previous value.
            if (aspProf.Roles.Length > 0 && aspProf.Roles[0].Databases.Length > 0)
                SessionService.AngularDatabase = aspProf.Roles[0].Databases[0].Name;


            // Likewise only roles[0] is stored; an empty list leaves both role fields unchanged.
            if (roles.Count > 0)
            {
                SessionService.AngularRoles = roles[0];
                SessionService.AngularRole = roles[0].RoleName;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                MainPage = new NavigationPage(PageFactory.Landing());
            });
        }
        else if (msg.ControlId == "HandshakePage" && msg.MessageType == "need-handshake")
        {
            // A needed handshake logs out with true and a QR auto-handshake with false; both then
            // show a fresh handshake page.
            SessionService.LogOut(true);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MainPage = new NavigationPage(PageFactory.Handshake());
            });
        }
        else if (msg.ControlId == "SessionService" && msg.MessageType == "qr-auto-handshake")
        {
            SessionService.LogOut(false);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MainPage = new NavigationPage(PageFactory.Handshake());
            });
        }
        else if (msg.ControlId == "deep-link-received")
        {
            SessionService.CurrentDeepLinkURL = msg.MessageType;
            SessionService.CurrentDeepLinkQuery = msg.MessageType;
            AppMessagingService.Send("App", "deep-link-saved", new TalrarelMessage());
        }
        else if (msg.ControlId == "MobileRequest" && msg.MessageType == "request-failed")
        {
            //we are sending a full error out from the messaging on mobilerequest
            var error = msg.MessageData as string;
            // Only string payloads are logged; MessageData of any other type is ignored.
            if (error != null)
            {
                AppLogger.LogError("App", "MobileRequest", error);
            }
        }
        else if((msg.ControlId == "APP") && (msg.MessageType == "ios-notif-tap" || msg.MessageType == "android-notif-tap"))
        {
            // Both platform tap messages share one path, which reads the notification data already
            // saved in SessionService.
            NavUtils.CheckRemoteNotification(SessionService.CurrentNotificationData);
        }
        else if(msg.MessageType == "notif-token-perms-updated")
        {
            // When logged in, the token is sent now; otherwise only _iosNeedsToUpdateToken is set.
            if (SessionService.IsLoggedIn)
            {
                var notifService = new NotificationsService();
                await notifService.UpdateDeviceToken();
            }
            else
                _iosNeedsToUpdateToken = true;
        }
    }

    /// <summary>
    /// Starts by clearing NeedsToUpdateApp, so a missing client domain, a null response, or a
    /// version string without exactly three dot-separated parts all leave it false.
    /// </summary>
    private async Task VersionCheck()
    {
        SessionService.NeedsToUpdateApp = false;

        if (string.IsNullOrEmpty(SessionService.CurrentClientDomain))
        {
            return;
        }

        var mobileParams = new Dictionary<string, string>();
        var pString = "";
        // Only Android and iOS get a platform code in the request.
        var platform = DeviceInfo.Current.Platform;
        if (platform == DevicePlatform.Android)
        {
            pString = "a";
        }
        else if (platform == DevicePlatform.iOS)
        {
            pString = "i";
        }
        mobileParams.Add("platform", pString);
        MinVersion min = await MobileRequest.GetRequest<MinVersion>("api/mobile/versionCheck", mobileParams, true);

        await Task.Delay(1500);

        if (min != null)
        {
            var cStrings = AppInfo.Current.VersionString.Split('.');
            var minStrings = min.minversion.Split('.');
            if (cStrings.Length == 3 && minStrings.Length == 3)
            {
                int cMajor, cMinor, cRev, mMajor, mMinor, mRev;


                // A part that fails to parse becomes 0 through TryParse's out value.
                Int32.TryParse(cStrings[0], out cMajor);
                Int32.TryParse(minStrings[0], out mMajor);
                Int32.TryParse(cStrings[1], out cMinor);
                Int32.TryParse(minStrings[1], out mMinor);
                Int32.TryParse(cStrings[2], out cRev);
                Int32.TryParse(minStrings[2], out mRev);
                // Compares major, then minor, then revision, and flags an update only when the app
                // is strictly below the minimum. For example, 2.3.5 against 2.4.0 has equal majors
                // and minor 3 < 4, so no early return fires and the flag becomes true; 2.4.0
                // against 2.4.0 returns false at the revision check.
                if (cMajor > mMajor)
                {
                    SessionService.NeedsToUpdateApp = false;
                    return;
                }
                if (cMajor == mMajor && cMinor > mMinor)
                {
                    SessionService.NeedsToUpdateApp = false;
                    return;
                }
                if (cMajor == mMajor && cMinor == mMinor && cRev >= mRev)
                {
                    SessionService.NeedsToUpdateApp = false;
                    return;
                }

                SessionService.NeedsToUpdateApp = true;
            } else
            {
                SessionService.NeedsToUpdateApp = false;
                return;
            }
        }
    }
}
