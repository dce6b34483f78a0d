// Stands in for CommunityToolkit.Maui.Markup.GesturesExtensions: a tap gesture that runs an action.
namespace CommunityToolkit.Maui.Markup;

public static class GesturesExtensions
{
	public static TGestureElement TapGesture<TGestureElement>(this TGestureElement element, Action onTapped)
		where TGestureElement : BindableObject, IGestureRecognizers
	{
		var tap = new TapGestureRecognizer();
		tap.Tapped += (sender, e) => onTapped();
		element.GestureRecognizers.Add(tap);
		return element;
	}
}
