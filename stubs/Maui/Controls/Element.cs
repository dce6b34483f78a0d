// Stand-in for Microsoft.Maui.Controls.Element, VisualElement and View: the element tree (Parent and the
// children each kind holds), BindingContext handed down it, resources looked up through it, implicit and
// keyed styles, the handler made when the element comes onto a window, and the visual properties
// (kept, never measured or drawn).
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public interface IElement { }
public interface IView : IElement { }

public abstract partial class Element : BindableObject, IElement
{
	public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element));

	Element _parent;
	IElementHandler _handler;

	public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
	public Guid Id { get; } = Guid.NewGuid();

	public Element Parent
	{
		get => _parent;
		set
		{
			if (_parent == value) return;
			OnPropertyChanging(nameof(Parent));
			_parent = value;
			OnParentSet();
			OnPropertyChanged(nameof(Parent));
		}
	}


	public IElementHandler Handler
	{
		get => _handler;
		set
		{
			if (_handler == value) return;
			var old = _handler;
			_handler = value;
			old?.DisconnectHandler();
			if (value != null && value.VirtualView != this) value.SetVirtualView(this);
			OnHandlerChanged();
		}
	}

	protected virtual void OnHandlerChanged() { }

	/// <summary>The elements this one holds (Content, Children, items, ...).</summary>
	internal virtual IEnumerable<Element> LogicalChildren => [];

	protected virtual void OnParentSet()
	{
		SetInheritedBindingContext(_parent?.BindingContext);
		ResourcesChanged();
		if (_parent != null && Window is { IsCreated: true }) Attach();
		else if (IsAttached) Detach();
	}


	/// <summary>Makes child one of this element's children (or lets it go when old is given).</summary>
	internal void Adopt(Element child)
	{
		if (child == null) return;
		child.Parent = this;
	}

	internal void Release(Element child)
	{
		if (child == null || child.Parent != this) return;
		child.Parent = null;
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		foreach (var child in LogicalChildren.ToList()) child?.SetInheritedBindingContext(BindingContext);
	}

	/// <summary>The window this element is shown on, if it is on one.</summary>
	public Window Window
	{
		get
		{
			for (Element e = this; e != null; e = e.Parent)
				if (e is Window w) return w;
			return null;
		}
	}

	/// <summary>True while the element is on a shown window.</summary>
	internal bool IsAttached { get; private set; }

	/// <summary>Gives this element and its children their handlers and Loaded (the element came onto a window).</summary>
	internal void Attach()
	{
		if (!IsAttached)
		{
			IsAttached = true;
			if (Handler == null && this is IView && Application.Current?.Services is { } services)
			{
				var handler = HandlerRegistry.CreateHandler(this, services);
				if (handler != null) Handler = handler;
			}
			OnAttached();
		}
		foreach (var child in LogicalChildren.ToList()) child?.Attach();
	}

	/// <summary>The element and its children left the window: Unloaded.</summary>
	internal void Detach()
	{
		foreach (var child in LogicalChildren.ToList()) child?.Detach();
		if (!IsAttached) return;
		IsAttached = false;
		OnDetached();
	}

	private protected virtual void OnAttached() { }
	private protected virtual void OnDetached() { }

	internal virtual void ResourcesChanged()
	{
		ApplyDynamicResources();
		foreach (var child in LogicalChildren.ToList()) child?.ResourcesChanged();
	}

	internal virtual ResourceDictionary OwnResources => null;
}

/// <summary>Resource lookup from an element up to the application.</summary>
internal static class ResourceLookup
{
	internal static bool TryFind(BindableObject start, string key, out object value)
	{
		for (var e = start as Element; e != null; e = e.Parent)
			if (e.OwnResources is { } resources && resources.TryGetValue(key, out value)) return true;
		if (Application.Current?.Resources is { } app && app.TryGetValue(key, out value)) return true;
		value = null;
		return false;
	}
}

/// <summary>A list of children that makes its owner their parent.</summary>
public class ElementCollection<T> : ObservableCollection<T>
{
	readonly Element _owner;

	public ElementCollection(Element owner) => _owner = owner;

	protected override void InsertItem(int index, T item)
	{
		base.InsertItem(index, item);
		_owner.Adopt(item as Element);
	}

	protected override void RemoveItem(int index)
	{
		var item = this[index];
		base.RemoveItem(index);
		_owner.Release(item as Element);
	}

	protected override void SetItem(int index, T item)
	{
		var old = this[index];
		base.SetItem(index, item);
		_owner.Release(old as Element);
		_owner.Adopt(item as Element);
	}

	protected override void ClearItems()
	{
		var old = this.ToList();
		base.ClearItems();
		foreach (var item in old) _owner.Release(item as Element);
	}
}

public class VisualElement : NavigableElement, IView
{
	public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
	public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement));
	public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
	public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
	public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
	public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
	public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
	public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
	public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
	public static readonly BindableProperty MaximumWidthRequestProperty = BindableProperty.Create(nameof(MaximumWidthRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
	public static readonly BindableProperty MaximumHeightRequestProperty = BindableProperty.Create(nameof(MaximumHeightRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
	public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
	public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement));
	public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement));
	public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
		propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).ApplyStyle((Style)oldValue, (Style)newValue));
	public static readonly BindableProperty ZIndexProperty = BindableProperty.Create(nameof(ZIndex), typeof(int), typeof(VisualElement));
	public static readonly BindableProperty ShadowProperty = BindableProperty.Create(nameof(Shadow), typeof(Shadow), typeof(VisualElement));
	public static readonly BindableProperty ClipProperty = BindableProperty.Create(nameof(Clip), typeof(Microsoft.Maui.Controls.Shapes.Geometry), typeof(VisualElement));
	public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement));

	ResourceDictionary _resources;
	Style _implicitStyle;

	public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
	public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
	public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
	public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
	public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
	public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
	public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
	public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
	public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
	public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
	public double MaximumHeightRequest { get => (double)GetValue(MaximumHeightRequestProperty); set => SetValue(MaximumHeightRequestProperty, value); }
	public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
	public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
	public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
	public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
	public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
	public Shadow Shadow { get => (Shadow)GetValue(ShadowProperty); set => SetValue(ShadowProperty, value); }
	public Microsoft.Maui.Controls.Shapes.Geometry Clip { get => (Microsoft.Maui.Controls.Shapes.Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
	public bool IsFocused => (bool)GetValue(IsFocusedProperty);
	public IList<Behavior> Behaviors => _behaviors ??= new BehaviorCollection(this);
	IList<Behavior> _behaviors;

	/// <summary>Nothing is measured: the size is what was asked for, else 0.</summary>
	public double Width => Math.Max(WidthRequest, 0);
	public double Height => Math.Max(HeightRequest, 0);
	/// <summary>
	/// X and Y have no setter and stay 0 in this stub, unlike MAUI, where layout sets them when the
	/// element is arranged.
	/// </summary>
	public double X { get; }
	public double Y { get; }

	public ResourceDictionary Resources
	{
		get => _resources ??= new ResourceDictionary();
		set { _resources = value; ResourcesChanged(); }
	}

	internal override ResourceDictionary OwnResources => _resources;

	public event EventHandler<FocusEventArgs> Focused;
	public event EventHandler<FocusEventArgs> Unfocused;
	public event EventHandler Loaded;
	public event EventHandler Unloaded;

	/// <summary>
	/// Focus only records the focus and raises Focused, so it always returns true in this stub; in
	/// MAUI, Focus asks the platform view through the handler and returns false when focus could
	/// not be taken.
	/// </summary>
	public bool Focus()
	{
		if (IsFocused) return true;
		SetValue(IsFocusedProperty, true);
		Focused?.Invoke(this, new FocusEventArgs(this, true));
		return true;
	}

	/// <summary>
	/// Unfocus only clears the flag and raises Unfocused here, without reaching any platform view
	/// as MAUI does through the handler.
	/// </summary>
	public void Unfocus()
	{
		if (!IsFocused) return;
		SetValue(IsFocusedProperty, false);
		Unfocused?.Invoke(this, new FocusEventArgs(this, false));
	}

	/// <summary>
	/// Loaded is raised as soon as the element is attached to a created window in this stub; in
	/// MAUI it waits until the platform view has been loaded.
	/// </summary>
	private protected override void OnAttached() => Loaded?.Invoke(this, EventArgs.Empty);
	private protected override void OnDetached() => Unloaded?.Invoke(this, EventArgs.Empty);

	internal override void ResourcesChanged()
	{
		ApplyImplicitStyle();
		base.ResourcesChanged();
	}

	/// <summary>Applies the style keyed by this element's type (or a base type) found up the tree, when no Style is set.</summary>
	void ApplyImplicitStyle()
	{
		Style found = null;
		for (var type = GetType(); type != null && type != typeof(Element) && found == null; type = type.BaseType)
			if (ResourceLookup.TryFind(this, type.FullName, out var value) && value is Style style
				&& (type == GetType() || style.ApplyToDerivedTypes)) found = style;
		if (found == _implicitStyle) return;
		_implicitStyle?.UnApply(this);
		_implicitStyle = found;
		found?.Apply(this);
		if (Style != null) Style.Apply(this);
	}

	void ApplyStyle(Style oldStyle, Style newStyle)
	{
		oldStyle?.UnApply(this);
		newStyle?.Apply(this);
	}

}

/// <summary>An element that can reach Navigation.</summary>
public class NavigableElement : Element
{
	public INavigation Navigation => this is Page page ? page.PageNavigation : this is Window window ? window.Page?.Navigation : FindPage()?.Navigation;

	Page FindPage()
	{
		for (var e = Parent; e != null; e = e.Parent)
			if (e is Page page) return page;
		return null;
	}
}

public class FocusEventArgs : EventArgs
{
	public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
	public VisualElement VisualElement { get; }
	public bool IsFocused { get; }
}

public class View : VisualElement, IView, IGestureRecognizers
{
	public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
	public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
	public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

	ElementCollection<IGestureRecognizer> _gestureRecognizers;

	public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
	public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
	public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
	public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ??= new ElementCollection<IGestureRecognizer>(this);

	internal override IEnumerable<Element> LogicalChildren => _gestureRecognizers?.OfType<Element>() ?? [];
}
