// Stand-in for the Xamarin.AndroidX bindings the Android files call (AndroidX.Activity, .Activity.Result,
// .AppCompat, .Core, .Lifecycle): the activity base classes, activity results, notification building and
// the main-thread executor.
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner { }
}

namespace AndroidX.Core.Util
{
    public interface IConsumer { void Accept(Java.Lang.Object? t); }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback { void OnActivityResult(Java.Lang.Object? result); }

    public class ActivityResultLauncher(Func<Java.Lang.Object?, Java.Lang.Object?> contract, IActivityResultCallback callback) : Java.Lang.Object
    {
        public void Launch(Java.Lang.Object? input) => Looper.PostToMain(() => callback.OnActivityResult(contract(input)));
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object
    {
        internal abstract Java.Lang.Object? Result(Java.Lang.Object? input);
    }

    public static class ActivityResultContracts
    {
        /// <summary>A runtime permission: the app declares what it asks for in its manifest, and it is granted.</summary>
        public class RequestPermission : ActivityResultContract
        {
            /// <summary>
            /// Always true here, without asking; the real RequestPermission contract shows the
            /// system dialog and returns whether the user allowed it.
            /// </summary>
            internal override Java.Lang.Object? Result(Java.Lang.Object? input) => new Java.Lang.Boolean(true);
        }
    }
}

namespace AndroidX.Activity
{
    using AndroidX.Activity.Result;
    using AndroidX.Activity.Result.Contract;

    public class ComponentActivity : Android.App.Activity, AndroidX.Lifecycle.ILifecycleOwner
    {
        /// <summary>
        /// No lifecycle check here; ComponentActivity throws once the activity has started.
        /// </summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) =>
            new(contract.Result, callback);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Activity.ComponentActivity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatEditText(Context? context) : Android.Widget.EditText(context) { }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => MainExecutor.Instance;

        sealed class MainExecutor : Java.Lang.Object, Java.Util.Concurrent.IExecutor
        {
            public static readonly MainExecutor Instance = new();
            public void Execute(Java.Lang.IRunnable command) => Looper.PostToMain(command.Run);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;

        /// <summary>
        /// Small icon, time, priority and channel stay on the builder, and Build returns the same
        /// Notification each call; NotificationCompat.Builder writes them into a new one.
        /// </summary>
        public class Builder(Context context, string channelId) : Java.Lang.Object
        {
            readonly Notification notification = new();
            string channel = channelId;
            public int SmallIcon { get; private set; }
            public long When { get; private set; }
            public int Priority { get; private set; }
            public Builder SetSmallIcon(int icon) { SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent? intent) { notification.ContentIntent = intent; return this; }
            public Builder SetWhen(long when) { When = when; return this; }
            public Builder SetContentTitle(string? title) { notification.Extras.PutString(Notification.ExtraTitle, title); return this; }
            public Builder SetContentText(string? text) { notification.Extras.PutString(Notification.ExtraText, text); return this; }
            public Builder SetChannelId(string channelId) { channel = channelId; return this; }
            public Builder SetPriority(int priority) { Priority = priority; return this; }
            public Notification Build() => notification;
        }
    }
}
