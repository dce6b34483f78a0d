// Stands in for CommunityToolkit.Maui.Alerts.Toast: a short message handed to the person at the screen.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Toast
{
	readonly string _text;

	Toast(string text) => _text = text;

	public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new(message);

	public Task Show(CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();
		Screen.Tell(_text);
		return Task.CompletedTask;
	}
}
