// Stand-in for Mono.Android's application model (Android, Android.App, Android.Content, Android.Content.PM,
// Android.OS, Android.Net): contexts, activities, services, intents, notifications and the clipboard.
// ActivityThread does what the system does for an app process: it starts the application and the activity
// an intent names or matches (from the components' [Activity]/[Service]/[IntentFilter] attributes, from
// which the build writes the manifest) and gives them their lifecycle calls; the Host drives it.
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object?> Values = new();
        public string? GetString(string? key) => key != null && Values.TryGetValue(key, out var value) ? value?.ToString() : null;
        public IList<string>? GetStringArrayList(string? key) => key != null && Values.TryGetValue(key, out var value) ? value as IList<string> : null;
        public void PutString(string? key, string? value) => Values[key!] = value;
        public void PutStringArrayList(string? key, IList<string>? value) => Values[key!] = value;
    }

    public interface IBinder { }

    /// <summary>The main thread's message loop. MainContext (stand-in plumbing) gives the UI thread's context; none: work runs where it is posted.</summary>
    public static class Looper
    {
        public static Func<SynchronizationContext?> MainContext = () => null;

        internal static void PostToMain(Action action)
        {
            var context = MainContext();
            if (context == null || SynchronizationContext.Current == context) action();
            else context.Post(_ => action(), null);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) => this.text = text;
        public static Uri Parse(string text) => new(text);
        public string? Scheme => text.IndexOf(':') is var colon and > 0 ? text[..colon] : null;
        public string? Host => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Host : null;
        public string? Path => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.AbsolutePath : null;
        public override string ToString() => text;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

    public class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public Context() { }
        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Java.Lang.Object? GetSystemService(string name) => name switch
        {
            ClipboardService => new ClipboardManager(),
            NotificationService => new Android.App.NotificationManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => Android.App.ActivityThread.StartActivity(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionApplicationPreferences = "android.intent.action.APPLICATION_PREFERENCES";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }
        public Intent(string? action) => Action = action;
        public Intent(string? action, Android.Net.Uri? uri) { Action = action; Data = uri; }
        public Intent(Context? packageContext, Type type) => ComponentType = type;

        public string? Action { get; set; }
        public Android.Net.Uri? Data { get; set; }
        public string? DataString => Data?.ToString();
        public ActivityFlags Flags { get; private set; }
        public Bundle? Extras { get; private set; }
        /// <summary>The component class an explicit intent names.</summary>
        public Type? ComponentType { get; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string? value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object? value) => Put(name, value);

        Intent Put(string name, object? value)
        {
            (Extras ??= new Bundle()).Values[name] = value;
            return this;
        }
    }

    /// <summary>The one system clipboard: text stays while the process runs.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        static string? clip;
        public bool HasText => !string.IsNullOrEmpty(clip);
        public string? Text { get => clip; set => clip = value; }
    }

    public class ContentValues : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureMicrophone = "android.hardware.microphone";
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
        public string[]? Categories { get; set; }
        public string? DataScheme { get; set; }
        public string[]? DataSchemes { get; set; }
        public string[]? DataHosts { get; set; }
        public string[]? DataPathPatterns { get; set; }
        public string[]? DataPathPrefixes { get; set; }
        public bool AutoVerify { get; set; }

        /// <summary>
        /// DataPathPatterns are matched here as .NET regular expressions, whereas Android's
        /// pathPattern supports only '.', '*' and backslash escapes.
        /// </summary>
        internal bool Matches(Intent intent)
        {
            if (!Actions.Contains(intent.Action)) return false;
            // As Android: an activity started by an implicit intent is asked for with the DEFAULT category, which its filter must hold.
            if (!(Categories ?? []).Contains(Intent.CategoryDefault)) return false;
            var schemes = (DataSchemes ?? []).Concat(DataScheme is null ? [] : [DataScheme]).ToArray();
            if (intent.Data == null) return schemes.Length == 0;
            if (!schemes.Contains(intent.Data.Scheme, StringComparer.OrdinalIgnoreCase)) return false;
            // As Android: with no host the path is not looked at.
            if (DataHosts == null) return true;
            var host = intent.Data.Host ?? "";
            if (!DataHosts.Any(pattern => pattern.StartsWith("*.") ? host.EndsWith(pattern[1..], StringComparison.OrdinalIgnoreCase) : host.Equals(pattern, StringComparison.OrdinalIgnoreCase)))
                return false;
            if (DataPathPatterns == null && DataPathPrefixes == null) return true;
            var path = intent.Data.Path ?? "";
            return (DataPathPrefixes ?? []).Any(prefix => path.StartsWith(prefix))
                || (DataPathPatterns ?? []).Any(pattern => System.Text.RegularExpressions.Regex.IsMatch(path, "^" + pattern + "$"));
        }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; } = new();
        public Application() => Context = this;
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) => Context = this;
        public virtual void OnCreate() { }
    }

    public class Service : Context { }

    public class Activity : Context
    {
        public Intent? Intent { get; set; }
        public string? Title { get; set; }
        public Android.Views.Window Window { get; } = new();
        /// <summary>
        /// Always null in this stub; on Android it returns the view that has focus.
        /// </summary>
        public Android.Views.View? CurrentFocus => null;
        public bool IsDestroyed { get; private set; }
        /// <summary>The views the activity shows (AddContentView).</summary>
        public List<Android.Views.View> ContentViews { get; } = new();

        protected internal virtual void OnCreate(Bundle? savedInstanceState) { }
        protected internal virtual void OnNewIntent(Intent? intent) { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPostResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() => IsDestroyed = true;
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnBackPressed() => Finish();
        public void AddContentView(Android.Views.View view, Android.Views.ViewGroup.LayoutParams? layoutParams) => ContentViews.Add(view);
        public void Finish() => ActivityThread.Destroy(this);
    }

    /// <summary>Stand-in plumbing: the system side of the app's process (Android's ActivityThread).</summary>
    public static class ActivityThread
    {
        static readonly List<Activity> activities = new();
        static readonly HashSet<Activity> stopped = new();

        /// <summary>The running activities, the newest last.</summary>
        public static IReadOnlyList<Activity> Activities => activities;

        /// <summary>The activity on the screen: the newest unless the app is in the background (null then).</summary>
        public static Activity? Front => activities.LastOrDefault() is { } top && !stopped.Contains(top) ? top : null;

        /// <summary>Creates the app's [Application] class and calls OnCreate, as Android does when the process starts.</summary>
        public static Application StartApplication(Assembly app)
        {
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
            application.OnCreate();
            return application;
        }

        /// <summary>Starts the activity the intent names or whose filters match it (the launcher for MAIN); a single-top or
        /// single-instance activity already running gets the intent through OnNewIntent instead (and, stopped, comes back through restart).</summary>
        public static Activity StartActivity(Intent intent)
        {
            var type = intent.ComponentType ?? Components().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && (intent.Action == Intent.ActionMain ? t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true
                    : t.GetCustomAttributes<IntentFilterAttribute>().Any(filter => filter.Matches(intent))))
                ?? throw new InvalidOperationException($"No activity found to handle {intent.Action} {intent.DataString}");
            var launchMode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var running = activities.LastOrDefault(a => a.GetType() == type);
            if (running != null && (launchMode != LaunchMode.Multiple || intent.Flags.HasFlag(ActivityFlags.SingleTop)))
            {
                if (stopped.Contains(running))
                {
                    running.OnNewIntent(intent);
                    Restart(running);
                    return running;
                }
                running.OnPause();
                running.OnNewIntent(intent);
                running.OnResume();
                running.OnPostResume();
                return running;
            }
            var activity = (Activity)Activator.CreateInstance(type)!;
            activity.Intent = intent;
            activities.Add(activity);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            activity.OnPostResume();
            activity.OnWindowFocusChanged(true);
            return activity;
        }

        /// <summary>The phone's back button, for the activity on the screen.</summary>
        public static void Back() => Front?.OnBackPressed();

        /// <summary>The home button: the activities on the screen go to the background (pause, stop).</summary>
        public static void Background()
        {
            foreach (var activity in activities.Where(a => !stopped.Contains(a)).Reverse().ToList())
            {
                activity.OnWindowFocusChanged(false);
                activity.OnPause();
                activity.OnStop();
                stopped.Add(activity);
            }
        }

        /// <summary>The app comes back from the background: its newest activity restarts, starts and resumes.</summary>
        public static void Foreground()
        {
            if (activities.LastOrDefault() is { } activity && stopped.Contains(activity)) Restart(activity);
        }

        static void Restart(Activity activity)
        {
            stopped.Remove(activity);
            activities.Remove(activity);
            activities.Add(activity);
            activity.OnRestart();
            activity.OnStart();
            activity.OnResume();
            activity.OnPostResume();
            activity.OnWindowFocusChanged(true);
        }

        /// <summary>Ends an activity (back out of it, or Finish).</summary>
        public static void Destroy(Activity activity)
        {
            if (!activities.Remove(activity)) return;
            if (!stopped.Remove(activity))
            {
                activity.OnWindowFocusChanged(false);
                activity.OnPause();
                activity.OnStop();
            }
            activity.OnDestroy();
        }

        /// <summary>Creates the service whose filter takes the action (as the manifest declares it).</summary>
        public static Service StartService(string action)
        {
            var type = Components().First(t => typeof(Service).IsAssignableFrom(t) && t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(filter => filter.Actions.Contains(action)));
            return (Service)Activator.CreateInstance(type)!;
        }

        // The app's classes: those of the loaded assemblies built against Android.
        static IEnumerable<Type> Components() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(name => name.Name == typeof(Activity).Assembly.GetName().Name))
            .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); } })
            .Where(t => !t.IsAbstract);
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;
        PendingIntent(Intent intent) => this.intent = intent;
        /// <summary>
        /// This stub ignores the context, request code and flags. On Android, the request code and
        /// flags such as UpdateCurrent decide whether an existing PendingIntent is reused or
        /// updated.
        /// </summary>
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);
        public void Send() => Looper.PostToMain(() => ActivityThread.StartActivity(intent));
    }

    [Flags]
    public enum NotificationFlags { AutoCancel = 0x10 }

    public enum NotificationImportance { Default = 3 }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public NotificationFlags Flags { get; set; }
        public PendingIntent? ContentIntent { get; set; }
        public Bundle Extras { get; } = new();
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance) : Java.Lang.Object
    {
        public string Id { get; } = id;
    }

    public sealed class StatusBarNotification(int id, Notification notification)
    {
        public int Id { get; } = id;
        public Notification Notification { get; } = notification;
    }

    /// <summary>The notification shade: Notify shows (Posted, the Host's hook), Tap sends the content intent.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        static readonly List<StatusBarNotification> shown = new();
        static readonly HashSet<string> channels = new();
        public static event Action<StatusBarNotification>? Posted;

        /// <summary>
        /// Always true in this stub; on Android it reflects whether the user has allowed the app's
        /// notifications.
        /// </summary>
        public bool AreNotificationsEnabled() => true;
        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels.Add(channel.Id); }
        public StatusBarNotification[] GetActiveNotifications() { lock (shown) return shown.ToArray(); }

        public void Notify(int id, Notification notification)
        {
            var posted = new StatusBarNotification(id, notification);
            lock (shown)
            {
                shown.RemoveAll(n => n.Id == id);
                shown.Add(posted);
            }
            Posted?.Invoke(posted);
        }

        /// <summary>Stand-in plumbing: the person taps the notification.</summary>
        public static void Tap(StatusBarNotification posted)
        {
            if (posted.Notification.Flags.HasFlag(NotificationFlags.AutoCancel))
                lock (shown) shown.Remove(posted);
            posted.Notification.ContentIntent?.Send();
        }
    }
}
