// Stand-in for Microsoft.Maui.ApplicationModel.MainThread: the one UI thread is the SynchronizationContext
// that the Host (or a test) installs as UiContext; with none, work runs where it is called.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static SynchronizationContext? UiContext { get; set; }

    /// <summary>
    /// With no UiContext every thread counts; MAUI checks the real UI thread.
    /// </summary>
    public static bool IsMainThread => UiContext == null || SynchronizationContext.Current == UiContext;

    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread) action();
        else UiContext!.Post(_ => action(), null);
    }

    public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return Task.CompletedTask; });

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => InvokeOnMainThreadAsync(() => Task.FromResult(func()));

    public static Task InvokeOnMainThreadAsync(Func<Task> func) => InvokeOnMainThreadAsync(async () => { await func(); return true; });

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func)
    {
        if (IsMainThread) return func();
        var done = new TaskCompletionSource<T>();
        UiContext!.Post(async _ =>
        {
            try { done.SetResult(await func()); }
            catch (Exception e) { done.SetException(e); }
        }, null);
        return done.Task;
    }
}
