// Stands in for CommunityToolkit.Maui.Markup.GesturesExtensions: a tap gesture that runs an action.
namespace CommunityToolkit.Maui.Markup;

public static class GesturesExtensions
{
	public static TView TapGesture<TView>(this TView view, Action onTapped, int numberOfTapsRequired = 1) where TView : View
	{
		var tap = new TapGestureRecognizer { NumberOfTapsRequired = numberOfTapsRequired };
		tap.Tapped += (sender, e) => onTapped();
		view.GestureRecognizers.Add(tap);
		return view;
	}
}
