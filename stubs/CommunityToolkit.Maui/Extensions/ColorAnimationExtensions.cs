// Stands in for CommunityToolkit.Maui.Extensions' colour animations: nothing is drawn, so they end at once at their final colour.
namespace CommunityToolkit.Maui.Extensions;

public static class ColorAnimationExtensions
{
	public static Task<bool> BackgroundColorTo(this VisualElement element, Color color, uint rate = 16, uint length = 250)
	{
		element.BackgroundColor = color;
		return Task.FromResult(true);
	}
}
