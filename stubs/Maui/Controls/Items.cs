// Stand-in for Microsoft.Maui.Controls' item views (ItemsView, CollectionView, CarouselView, ListView,
// IndicatorView) and BindableLayout: one item view per item of ItemsSource, made from ItemTemplate or a
// DataTemplateSelector with the item as its BindingContext, remade as an INotifyCollectionChanged source changes
// and made anew when the template changes; selection runs SelectionChangedCommand.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

/// <summary>Keeps a list of item views in step with an items source.</summary>
internal sealed class ItemViews
{
	readonly Element _owner;
	readonly Func<DataTemplate> _template;
	readonly Func<object> _emptyView;
	INotifyCollectionChanged _watched;
	internal readonly List<(object item, View view)> Made = new();

	internal ItemViews(Element owner, Func<DataTemplate> template, Func<object> emptyView = null)
	{
		_owner = owner;
		_template = template;
		_emptyView = emptyView;
	}

	internal Action<View> Added = _ => { };
	internal Action<View> Removed = _ => { };

	internal void Source(IEnumerable source)
	{
		if (_watched != null) _watched.CollectionChanged -= SourceChanged;
		_watched = source as INotifyCollectionChanged;
		if (_watched != null) _watched.CollectionChanged += SourceChanged;
		Remake(source);
	}

	IEnumerable _source;

	void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
		=> Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Remake(_source));

	/// <summary>The template changed: every item's view is made anew from it.</summary>
	internal void Retemplate()
	{
		foreach (var (_, view) in Made) if (view != null) Removed(view);
		Made.Clear();
		Remake(_source);
	}

	void Remake(IEnumerable source)
	{
		_source = source;
		var items = source?.Cast<object>().ToList() ?? [];
		var old = Made.ToList();
		Made.Clear();
		foreach (var item in items)
		{
			int reuse = old.FindIndex(pair => ReferenceEquals(pair.item, item) || (item is ValueType && Equals(pair.item, item)));
			if (reuse >= 0) { Made.Add(old[reuse]); old.RemoveAt(reuse); continue; }
			Made.Add((item, MakeView(item)));
		}
		foreach (var (_, view) in old) if (view != null) Removed(view);
		foreach (var (_, view) in Made) if (view != null && view.Parent != _owner) Added(view);
	}

	View MakeView(object item)
	{
		var template = _template();
		object content = template == null ? new Label { Text = item?.ToString() } : template.CreateContent(item, _owner);
		if (content is ViewCell cell) content = cell.View;
		if (content is not View view) return null;
		view.BindingContext = item;
		return view;
	}
}

public class ViewCell : Element
{
	public View View { get; set; }
}

public abstract class ItemsLayout : BindableObject
{
	protected ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;
	public ItemsLayoutOrientation Orientation { get; }
}

public class LinearItemsLayout : ItemsLayout, IItemsLayout
{
	public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
	public static readonly LinearItemsLayout Vertical = new(ItemsLayoutOrientation.Vertical);
	public static readonly LinearItemsLayout Horizontal = new(ItemsLayoutOrientation.Horizontal);
	public double ItemSpacing { get; set; }
}

public class GridItemsLayout : ItemsLayout, IItemsLayout
{
	public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
	public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) => Span = span;
	public int Span { get; set; } = 1;
	public double VerticalItemSpacing { get; set; }
	public double HorizontalItemSpacing { get; set; }
}


public abstract class ItemsView : View
{
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView),
		propertyChanged: (bindable, oldValue, newValue) => ((ItemsView)bindable).Items.Source((IEnumerable)newValue));
	public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView),
		propertyChanged: (bindable, oldValue, newValue) => ((ItemsView)bindable).Items.Retemplate());
	public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView));
	public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView));

	internal readonly ItemViews Items;

	protected ItemsView()
	{
		Items = new ItemViews(this, () => ItemTemplate);
		Items.Added = view => Adopt(view);
		Items.Removed = view => Release(view);
	}

	public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
	public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
	public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
	public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }

	/// <summary>The item views made for the items, in order.</summary>
	public IReadOnlyList<View> ItemViews => Items.Made.Select(m => m.view).ToList();

	internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Items.Made.Select(m => m.view).Where(v => v != null));
}

public class StructuredItemsView : ItemsView
{
	public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView),
		defaultValueCreator: _ => LinearItemsLayout.Vertical);
	/// <summary>
	/// Only a header that is an Element becomes a logical child here. MAUI also shows a string or
	/// other object through HeaderTemplate and has Footer and FooterTemplate, none of which exist
	/// in this stub.
	/// </summary>
	public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView),
		propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Swap(oldValue as Element, newValue as Element));
	public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(StructuredItemsView));

	public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
	public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
	public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }

	internal override IEnumerable<Element> LogicalChildren
		=> new[] { Header as Element }.Concat(base.LogicalChildren).Where(e => e != null);
}

public interface IItemsLayout { }


public class SelectableItemsView : StructuredItemsView
{
	public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView));
	public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((SelectableItemsView)bindable).SelectionWasChanged());
	public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView));
	public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView));

	public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
	public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
	public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
	public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

	void SelectionWasChanged()
	{
		// A selection change here only runs SelectionChangedCommand. MAUI's SelectableItemsView
		// also raises a SelectionChanged event and keeps a SelectedItems list for multiple
		// selection, and this stub has neither.
		var parameter = SelectionChangedCommandParameter;
		if (SelectionChangedCommand?.CanExecute(parameter) == true) SelectionChangedCommand.Execute(parameter);
	}
}

/// <summary>
/// Empty in this stub: MAUI's GroupableItemsView adds IsGrouped, GroupHeaderTemplate and
/// GroupFooterTemplate, so grouped sources are treated here as flat lists of items.
/// </summary>
public class GroupableItemsView : SelectableItemsView
{
}

public class CollectionView : GroupableItemsView { }

public class CarouselView : ItemsView
{
	public IndicatorView IndicatorView { get; set; }
	public LinearItemsLayout ItemsLayout { get; set; } = LinearItemsLayout.Horizontal;
}

public class IndicatorView : View
{
	public Microsoft.Maui.Graphics.Color IndicatorColor { get; set; }
	public Microsoft.Maui.Graphics.Color SelectedIndicatorColor { get; set; }
}

public class ListView : ItemsView
{
	public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource);
	public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
	public bool IsRefreshing { get; set; }

	public void SendItemTapped(object item)
	{
		// A tap here only sets SelectedItem. MAUI's ListView also raises ItemTapped on every tap
		// and ItemSelected when the selection changes, and this stub has neither event.
		SelectedItem = item;
	}
}

/// <summary>Attached ItemsSource/ItemTemplate for any layout: its children become one view per item.</summary>
public static class BindableLayout
{
	/// <summary>
	/// Unlike MAUI's BindableLayout, this stub has no EmptyView or EmptyViewTemplate attached
	/// properties, so an empty or null source just leaves the layout with no item children.
	/// </summary>
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout),
		propertyChanged: (bindable, oldValue, newValue) => For(bindable).Source((IEnumerable)newValue));
	public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout),
		propertyChanged: (bindable, oldValue, newValue) => For(bindable).Retemplate());
	public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(BindableLayout),
		propertyChanged: (bindable, oldValue, newValue) => For(bindable).Retemplate());
	static readonly BindableProperty ItemViewsProperty = BindableProperty.CreateAttached("ItemViews", typeof(ItemViews), typeof(BindableLayout));

	static ItemViews For(BindableObject bindable)
	{
		if (bindable.GetValue(ItemViewsProperty) is ItemViews existing) return existing;
		var layout = (Layout)bindable;
		var views = new ItemViews(layout, () => GetItemTemplateSelector(layout) ?? GetItemTemplate(layout))
		{
			Added = view => layout.Children.Add(view),
			Removed = view => layout.Children.Remove(view),
		};
		bindable.SetValue(ItemViewsProperty, views);
		return views;
	}

	public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
	public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
	public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
	public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
}
