// Stand-in for Microsoft.Maui.Dispatching: a dispatcher that posts to the one UI thread (MainThread.UiContext).
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
	bool IsDispatchRequired { get; }
	bool Dispatch(Action action);
	bool DispatchDelayed(TimeSpan delay, Action action);
}

public sealed class Dispatcher : IDispatcher
{
	static readonly Dispatcher Instance = new();

	/// <summary>
	/// Gives the same dispatcher on every thread, where MAUI gives null on a thread without one.
	/// </summary>
	public static IDispatcher GetForCurrentThread() => Instance;

	public bool IsDispatchRequired => !MainThread.IsMainThread;

	public bool Dispatch(Action action)
	{
		if (MainThread.UiContext is { } context) context.Post(_ => action(), null);
		else action();
		return true;
	}

	public bool DispatchDelayed(TimeSpan delay, Action action)
	{
		_ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
		return true;
	}
}
