// Stands in for CommunityToolkit.Maui.Views.Popup and its Page extensions: a popup is shown as a modal layer over
// the current page (the Host draws the modal stack on top) and its result comes back when it is closed.
namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
	TaskCompletionSource<object?>? _result;
	PopupLayer? _layer;

	/// <summary>The popup's own colour: its background.</summary>
	public Color Color
	{
		get => BackgroundColor;
		set => BackgroundColor = value;
	}

	/// <summary>The view the popup points at; nothing is measured here, so it does not move the popup.</summary>
	public View? Anchor { get; set; }

	public void Close(object? result = null) => _ = CloseAsync(result);

	public async Task CloseAsync(object? result = null)
	{
		if (_layer is not { } layer)
			return;
		_layer = null;
		if (layer.Navigation.ModalStack.LastOrDefault() == layer)
			await layer.Navigation.PopModalAsync(false);
		_result!.TrySetResult(result);
	}

	internal async Task<object?> Show(Page page)
	{
		if (_layer is not null)
			throw new InvalidOperationException("The popup is already shown.");
		_result = new TaskCompletionSource<object?>();
		_layer = new PopupLayer(this);
		await page.Navigation.PushModalAsync(_layer, false);
		return await _result.Task;
	}

	/// <summary>The modal layer that holds a shown popup; going back dismisses the popup with no result.</summary>
	sealed class PopupLayer : ContentPage, IOverlayPage
	{
		readonly Popup _popup;

		public PopupLayer(Popup popup)
		{
			_popup = popup;
			BackgroundColor = Colors.Transparent;
			Content = popup;
		}

		protected override bool OnBackButtonPressed()
		{
			_popup.Close();
			return true;
		}
	}
}

public record PopupResult<T>(T? Result);

public static class PopupExtensions
{
	public static void ShowPopup(this Page page, Popup popup) => _ = popup.Show(page);

	public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);

	/// <summary>Shows the popup over the application's page and waits for its result as a T.</summary>
	public static async Task<PopupResult<T>> ShowPopupAsync<T>(this Popup popup) =>
		new(await popup.Show(Application.Current!.MainPage!) is T result ? result : default);
}
