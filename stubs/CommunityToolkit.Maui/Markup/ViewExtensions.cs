// Stands in for CommunityToolkit.Maui.Markup.ViewExtensions (and the visual element ones): alignment, margin, layering.
namespace CommunityToolkit.Maui.Markup;

public static class ViewExtensions
{
	public static TView Center<TView>(this TView view) where TView : View => view.CenterHorizontal().CenterVertical();

	public static TView CenterHorizontal<TView>(this TView view) where TView : View
	{
		view.HorizontalOptions = LayoutOptions.Center;
		return view;
	}

	public static TView CenterVertical<TView>(this TView view) where TView : View
	{
		view.VerticalOptions = LayoutOptions.Center;
		return view;
	}

	public static TView Start<TView>(this TView view) where TView : View
	{
		view.HorizontalOptions = LayoutOptions.Start;
		return view;
	}

	public static TView End<TView>(this TView view) where TView : View
	{
		view.HorizontalOptions = LayoutOptions.End;
		return view;
	}

	public static TView Top<TView>(this TView view) where TView : View
	{
		view.VerticalOptions = LayoutOptions.Start;
		return view;
	}

	public static TView Bottom<TView>(this TView view) where TView : View
	{
		view.VerticalOptions = LayoutOptions.End;
		return view;
	}

	public static TView Fill<TView>(this TView view) where TView : View => view.FillHorizontal().FillVertical();

	public static TView FillHorizontal<TView>(this TView view) where TView : View
	{
		view.HorizontalOptions = LayoutOptions.Fill;
		return view;
	}

	public static TView FillVertical<TView>(this TView view) where TView : View
	{
		view.VerticalOptions = LayoutOptions.Fill;
		return view;
	}

	public static TView Margin<TView>(this TView view, Thickness margin) where TView : View
	{
		view.Margin = margin;
		return view;
	}

	public static TView Margin<TView>(this TView view, double left, double top, double right, double bottom) where TView : View =>
		view.Margin(new Thickness(left, top, right, bottom));

	public static TView ZIndex<TView>(this TView view, int index) where TView : VisualElement
	{
		view.ZIndex = index;
		return view;
	}

	public static TView Opacity<TView>(this TView view, double opacity) where TView : VisualElement
	{
		view.Opacity = opacity;
		return view;
	}
}
