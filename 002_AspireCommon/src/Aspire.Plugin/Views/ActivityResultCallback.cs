using AndroidX.Activity.Result;

namespace Aspire.Plugin.Views
{
    /// <summary>Hands the boolean result of an activity result contract (a permission request) to a lambda.</summary>
    public class ActivityResultCallback : Java.Lang.Object, IActivityResultCallback
    {
        private readonly Action<bool?> _OnResult;

        public ActivityResultCallback(Action<bool?> onResult)
        {
            _OnResult = onResult;
        }

        public void OnActivityResult(Java.Lang.Object? result)
        {
            _OnResult?.Invoke(result is Java.Lang.Boolean granted ? (bool)granted : null);
        }
    }
}
