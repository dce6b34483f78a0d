// Stands in for CommunityToolkit.Maui.Markup's element, binding, text and items extensions.
namespace CommunityToolkit.Maui.Markup;

public static class ElementExtensions
{
	public static TBindable Invoke<TBindable>(this TBindable bindable, Action<TBindable> action) where TBindable : BindableObject
	{
		action(bindable);
		return bindable;
	}

	public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".") where TBindable : BindableObject
	{
		bindable.SetBinding(targetProperty, new Binding(path));
		return bindable;
	}

	public static TElement DynamicResource<TElement>(this TElement element, BindableProperty property, string key) where TElement : Element
	{
		element.SetDynamicResource(property, key);
		return element;
	}

	/// <summary>
	/// The toolkit's FontSize and TextColor work on any font or text-style element, such as Button
	/// or Entry; this stub's take only labels.
	/// </summary>
	public static TLabel FontSize<TLabel>(this TLabel label, double size) where TLabel : Label
	{
		label.FontSize = size;
		return label;
	}

	public static TLabel Bold<TLabel>(this TLabel label) where TLabel : Label
	{
		label.FontAttributes |= FontAttributes.Bold;
		return label;
	}

	public static TLabel TextColor<TLabel>(this TLabel label, Color color) where TLabel : Label
	{
		label.TextColor = color;
		return label;
	}

	public static TItemsView ItemTemplate<TItemsView>(this TItemsView itemsView, DataTemplate template) where TItemsView : ItemsView
	{
		itemsView.ItemTemplate = template;
		return itemsView;
	}
}
