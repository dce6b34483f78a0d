/*
 * Android main activity that connects the app to push notifications and incoming links. It stores
 * the notification channel, id and extra key in static properties, checks or requests notification
 * permission, and once permission is granted fetches a Firebase messaging token and broadcasts it.
 * Launch intents and later intents are checked for notification payloads and links. Those are
 * stored in SessionService or sent through AppMessagingService for shared code to act on.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Tasks;
using Android.OS;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using Aspire.Common.Platforms.Android;
using Aspire.Common.Services;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;
using Aspire.Plugin.Views;
using Firebase;
using Firebase.Messaging;
using Java.Lang;
using Plugin.Fingerprint;
using Activity = Android.App.Activity;
using Exception = System.Exception;
using String = System.String;

namespace Aspire.Common.Platforms.Android
{
    public class AspireMainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Static copies of the constructor's notification settings, readable by other code without
        /// a reference to the activity.
        /// </summary>
        public static int NotificationId {get; private set;}
        public static string NotificationChannelId {get; private set;} = string.Empty;
        public static string NotificationExtraKey {get; private set;} = string.Empty;
        ActivityResultLauncher? _reqRemoteNotifPerms;
        private readonly int NOTIFICATION_ID;
        private readonly string NOTIFICATION_CHANNEL;
        private readonly string NOTIFICATION_EXTRAKEY;
        
        public AspireMainActivity(int notificationId, string notificationChannel, string notificationExtraKey) 
        {
            NOTIFICATION_ID = notificationId;
            NOTIFICATION_CHANNEL = notificationChannel;
            NOTIFICATION_EXTRAKEY = notificationExtraKey;
            
            NotificationId = notificationId;
            NotificationChannelId = notificationChannel;
            NotificationExtraKey = notificationExtraKey;
            
            // The permission launcher is registered in the constructor, before the activity is
            // created, as AndroidX requires. A null result counts as denied, and a grant fetches
            // the device token.
            _reqRemoteNotifPerms = RegisterForActivityResult(new ActivityResultContracts.RequestPermission(), new ActivityResultCallback(isGranted => {
                SessionService.UserHasGivenNotificationPermission = isGranted ?? false;
                if(SessionService.UserHasGivenNotificationPermission) GetDeviceToken();
            }));
        }
        
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            // Any exception from the base OnCreate is swallowed so that the setup below still
            // runs.
            try {
                base.OnCreate(savedInstanceState);
            } catch {}
            
            NotificationHistoryService.LoadHistory();

            // Firebase is initialized before the permission check, because that check may request
            // a messaging token right away.
            FirebaseApp.InitializeApp(this);
            // Reset before CheckNotificationData, which sets it back to true when the launch
            // intent carries extras.
            SessionService.HasCheckedAnnouncementThisSession = false;
            
            CheckNotificationPermission();
            
            CheckDeepLink(Intent);
            CheckNotificationData(Intent);
            
            CreateNotificationChannel();
            
            CrossFingerprint.SetCurrentActivityResolver(() => Microsoft.Maui.ApplicationModel.Platform.CurrentActivity!);
        }

        protected override void OnNewIntent(Intent? intent) {
            base.OnNewIntent(intent);
            CheckDeepLink(intent);
            // Unlike a cold launch, an intent delivered to the running activity also sends
            // android-notif-tap so shared code can navigate at once.
            CheckNotificationData(intent, true);
        }

        protected override void OnPostResume() {
            base.OnPostResume();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            SessionService.OnPostResumedFired = false;
        }

        /// <summary>
        /// Sets OnPostResumedFired on any focus change, whether focus is gained or lost; OnDestroy
        /// clears it.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus) {
            base.OnWindowFocusChanged(hasFocus);
            SessionService.OnPostResumedFired = true;
        }

        private void CheckNotificationPermission() {
            var notificationManager = (NotificationManager?)GetSystemService(NotificationService);
            
            // Below API 24 nothing is checked and the permission flag keeps its value. When
            // notifications are off, only API 33 and later prompt for POST_NOTIFICATIONS; on API
            // 24 to 32 the flag is left untouched.
            if(notificationManager != null && OperatingSystem.IsAndroidVersionAtLeast(24))
            {
                if(notificationManager.AreNotificationsEnabled())
                {
                    SessionService.UserHasGivenNotificationPermission = true;
                    GetDeviceToken();
                }
                else
                {
                    if(OperatingSystem.IsAndroidVersionAtLeast(33))
                    {
                        SessionService.UserHasGivenNotificationPermission = false;
                        _reqRemoteNotifPerms?.Launch(Manifest.Permission.PostNotifications);
                    }
                }
            }
        }
        
        private void CheckNotificationData(Intent? intent, bool triggerNav = false) 
        {
            if(intent == null || intent.Extras == null) return;
            
            try {
                SessionService.HasCheckedAnnouncementThisSession = true;
                // A missing value under the extra key is stored as an empty string, and any intent
                // with extras marks the announcement as checked.
                SessionService.CurrentNotificationData = intent.Extras.GetString(NOTIFICATION_EXTRAKEY) ?? "";
                
                if(triggerNav)
                {
                    AppMessagingService.Send("APP", "android-notif-tap");
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError("MainActivity", "CheckNotificationData", ex);
            }
        }
        
        void GetDeviceToken()
        {
            // The token arrives asynchronously through the success listener; it is then stored in
            // the session and broadcast to subscribers.
            FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(new OnTokenListener((token) => {
                SessionService.CurrentNotificationToken = token;
                AppMessagingService.Send("AspireMainActivity", "notif-token-perms-updated", token);
            }));
        }
        
        void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26, so older versions skip creating one.
            if(OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                var notifChannel = new NotificationChannel(NOTIFICATION_CHANNEL, "General", NotificationImportance.Default);
                (GetSystemService(NotificationService) as NotificationManager)?.CreateNotificationChannel(notifChannel);
            }
        }

        void CheckDeepLink(Intent? intent)
        {
            if (intent == null) return;
            
            AppLogger.LogInformation("AspireMainActivity", "CheckDeepLink", "DataString " + intent.DataString);
            
            if (string.IsNullOrEmpty(intent.DataString))
                return;

            var deeplink = intent.DataString;

            if (deeplink.StartsWith("aspire://"))
                deeplink = deeplink.Replace("aspire://", "https://");

            AppMessagingService.Send("deep-link-received", deeplink);
        }
    }
    
    public class OnTokenListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly Action<String>? _callback;
        
        public OnTokenListener(Action<String>? callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// A null result reaches the callback as an empty string rather than being skipped.
        /// </summary>
        public void OnSuccess(Java.Lang.Object? result) 
        {
            if(result != null)
                _callback?.Invoke(result.ToString() ?? "");
            else 
                _callback?.Invoke("");
        }
    }
}
