// Stands in for CommunityToolkit.Maui.Markup.LayoutExtensions: the padding of layouts, borders and labels.
namespace CommunityToolkit.Maui.Markup;

public static class LayoutExtensions
{
	public static TElement Padding<TElement>(this TElement element, Thickness padding) where TElement : View
	{
		// Only Layout, Border and Label work; the toolkit takes any padding element.
		element.SetValue(element switch
		{
			Layout => Layout.PaddingProperty,
			Border => Border.PaddingProperty,
			Label => Label.PaddingProperty,
			_ => throw new ArgumentException($"{element.GetType().Name} has no padding", nameof(element))
		}, padding);
		return element;
	}

	public static TElement Padding<TElement>(this TElement element, double left, double top, double right, double bottom) where TElement : View =>
		element.Padding(new Thickness(left, top, right, bottom));
}
