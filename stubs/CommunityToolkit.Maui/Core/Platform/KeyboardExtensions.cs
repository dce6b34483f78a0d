// Stands in for CommunityToolkit.Maui.Core.Platform's keyboard extensions. There is no soft keyboard: the person types
// into whichever input has the focus, so showing it succeeds for a focused input and hiding it always succeeds.
namespace CommunityToolkit.Maui.Core.Platform;

public static class KeyboardExtensions
{
	public static Task<bool> ShowKeyboardAsync(this InputView view, CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();
		return Task.FromResult(view.IsFocused);
	}

	public static Task<bool> HideKeyboardAsync(this InputView view, CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();
		return Task.FromResult(true);
	}
}
