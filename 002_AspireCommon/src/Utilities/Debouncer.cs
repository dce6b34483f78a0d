namespace Aspire.Common.Utilities;

/// <summary>Runs only the last action given, once the set seconds pass with no newer one, on the UI thread.</summary>
public class Debouncer
{
    readonly TimeSpan _delay;
    readonly object _lock = new();
    CancellationTokenSource _pending;

    public Debouncer(double seconds)
    {
        _delay = TimeSpan.FromSeconds(seconds);
    }

    public void Debounce(Action action)
    {
        CancellationTokenSource mine;
        lock (_lock)
        {
            _pending?.Cancel();
            _pending = mine = new CancellationTokenSource();
        }
        Task.Delay(_delay, mine.Token).ContinueWith(waited =>
        {
            if (!waited.IsCanceled)
                MainThread.BeginInvokeOnMainThread(action);
        }, TaskScheduler.Default);
    }
}
