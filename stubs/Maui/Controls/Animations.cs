// Stand-in for Microsoft.Maui.Controls.ViewExtensions' animations: nothing is drawn, so each ends at once at
// its final value.
namespace Microsoft.Maui.Controls;

public static class ViewExtensions
{
	public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
	{ view.Opacity = opacity; return Task.FromResult(true); }

	public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
	{ view.Scale = scale; return Task.FromResult(true); }

	public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
	{ view.TranslationX = x; view.TranslationY = y; return Task.FromResult(true); }
}
