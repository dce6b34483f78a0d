// Stand-in for Microsoft.Maui.Controls layouts and single-content views (Layout, Grid with attached rows,
// columns and spans, the stack layouts, FlexLayout, ContentView, ScrollView, Border, Frame,
// BoxView): they hold their children in the element tree; nothing is measured or arranged.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
	public abstract class Layout : View, IList<IView>
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));

		ElementCollection<IView> _children;

		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public bool IgnoreSafeArea { get; set; }

		public IList<IView> Children => _children ??= new ElementCollection<IView>(this);

		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_children?.OfType<Element>() ?? []);

		public IView this[int index] { get => Children[index]; set => Children[index] = value; }
		public int Count => Children.Count;
		public bool IsReadOnly => false;
		public void Add(IView child) => Children.Add(child);
		public void Clear() => Children.Clear();
		public bool Contains(IView item) => Children.Contains(item);
		public void CopyTo(IView[] array, int arrayIndex) => Children.CopyTo(array, arrayIndex);
		public int IndexOf(IView item) => Children.IndexOf(item);
		public void Insert(int index, IView item) => Children.Insert(index, item);
		public bool Remove(IView item) => Children.Remove(item);
		public void RemoveAt(int index) => Children.RemoveAt(index);
		public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class StackBase : Layout
	{
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackBase));
		public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
	}

	public class VerticalStackLayout : StackBase { }

	public class HorizontalStackLayout : StackBase { }

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
		public RowDefinition() { }
		public RowDefinition(GridLength height) => Height = height;
		public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
		public ColumnDefinition() { }
		public ColumnDefinition(GridLength width) => Width = width;
		public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
	}

	public sealed class RowDefinitionCollection : List<RowDefinition>
	{
		public RowDefinitionCollection() { }
		public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
	}

	public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
	{
		public ColumnDefinitionCollection() { }
		public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
	}

	public class Grid : Layout
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1,
			validateValue: (_, value) => (int)value >= 1);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1,
			validateValue: (_, value) => (int)value >= 1);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid));
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid));
		public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid),
			defaultValueCreator: _ => new RowDefinitionCollection());
		public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid),
			defaultValueCreator: _ => new ColumnDefinitionCollection());

		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
		public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
		public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

		/// <summary>
		/// Only the row getters exist here: MAUI's Grid also has static GetColumn and
		/// GetColumnSpan, which this stub lacks, so a column or column span can be set but not read
		/// back through Grid.
		/// </summary>
		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
		public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

	}

	/// <summary>Adding a child at a column and row (an extension, so a plain Add keeps the child's own row and column).</summary>
	public static class GridExtensions
	{
		public static void Add(this Grid grid, IView view, int column = 0, int row = 0)
		{
			if (view is BindableObject bindable) { Grid.SetColumn(bindable, column); Grid.SetRow(bindable, row); }
			grid.Children.Add(view);
		}
	}

	public class FlexLayout : Layout
	{
		public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(Microsoft.Maui.Layouts.FlexDirection), typeof(FlexLayout));
		public static readonly BindableProperty WrapProperty = BindableProperty.Create(nameof(Wrap), typeof(Microsoft.Maui.Layouts.FlexWrap), typeof(FlexLayout));
		public static readonly BindableProperty JustifyContentProperty = BindableProperty.Create(nameof(JustifyContent), typeof(Microsoft.Maui.Layouts.FlexJustify), typeof(FlexLayout));
		public static readonly BindableProperty AlignItemsProperty = BindableProperty.Create(nameof(AlignItems), typeof(Microsoft.Maui.Layouts.FlexAlignItems), typeof(FlexLayout));
		public static readonly BindableProperty GrowProperty = BindableProperty.CreateAttached("Grow", typeof(float), typeof(FlexLayout), 0f);

		public Microsoft.Maui.Layouts.FlexDirection Direction { get => (Microsoft.Maui.Layouts.FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
		public Microsoft.Maui.Layouts.FlexWrap Wrap { get => (Microsoft.Maui.Layouts.FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
		public Microsoft.Maui.Layouts.FlexJustify JustifyContent { get => (Microsoft.Maui.Layouts.FlexJustify)GetValue(JustifyContentProperty); set => SetValue(JustifyContentProperty, value); }
		public Microsoft.Maui.Layouts.FlexAlignItems AlignItems { get => (Microsoft.Maui.Layouts.FlexAlignItems)GetValue(AlignItemsProperty); set => SetValue(AlignItemsProperty, value); }

		public static void SetGrow(BindableObject bindable, float value) => bindable.SetValue(GrowProperty, value);
	}

	/// <summary>A view that shows one other view.</summary>
	public class ContentView : TemplatedView
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Swap(oldValue as Element, newValue as Element));
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ContentView));

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

		internal override IEnumerable<Element> LogicalChildren => Content is { } content ? base.LogicalChildren.Append(content) : base.LogicalChildren;
	}

	public class TemplatedView : View { }

	public class ScrollView : View
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView),
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Swap(oldValue as Element, newValue as Element));
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView));
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ScrollView));
		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView));
		public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView));

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
		public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
		public double ScrollX { get; private set; }
		public double ScrollY { get; private set; }

		internal override IEnumerable<Element> LogicalChildren => Content is { } content ? base.LogicalChildren.Append(content) : base.LogicalChildren;

		/// <summary>
		/// The offsets are stored exactly as passed, and the returned task is already complete. In
		/// MAUI the platform view scrolls (animated if asked), ScrollX and ScrollY follow the
		/// position it actually reaches, and Scrolled is raised; this stub has no such event.
		/// </summary>
		public Task ScrollToAsync(double x, double y, bool animated)
		{
			ScrollX = x;
			ScrollY = y;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Element and position are ignored, so this leaves ScrollX and ScrollY as they are. MAUI
		/// instead scrolls until that element sits at the requested position.
		/// </summary>
		public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => ScrollToAsync(ScrollX, ScrollY, animated);
	}

	public class Border : View
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Border),
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Swap(oldValue as Element, newValue as Element));
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Border));
		public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border));
		public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Border), 1d);
		public static readonly BindableProperty StrokeShapeProperty = BindableProperty.Create(nameof(StrokeShape), typeof(Microsoft.Maui.Controls.Shapes.Shape), typeof(Border));

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
		public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
		public Microsoft.Maui.Controls.Shapes.Shape StrokeShape { get => (Microsoft.Maui.Controls.Shapes.Shape)GetValue(StrokeShapeProperty); set => SetValue(StrokeShapeProperty, value); }

		internal override IEnumerable<Element> LogicalChildren => Content is { } content ? base.LogicalChildren.Append(content) : base.LogicalChildren;
	}

	public class Frame : ContentView
	{
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame));
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
	}

	public class BoxView : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView));
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(BoxView));

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
		public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	}

	public static class ElementSwap
	{
		/// <summary>Replaces one child by another in the tree (Content properties).</summary>
		internal static void Swap(this Element owner, Element oldChild, Element newChild)
		{
			owner.Release(oldChild);
			owner.Adopt(newChild);
		}
	}
}

namespace Microsoft.Maui.Layouts
{
	/// <summary>
	/// Only Row and Column exist here, with Row as zero. MAUI's FlexDirection is Column,
	/// ColumnReverse, Row, RowReverse, so the reversed directions are missing and the numeric
	/// values differ from MAUI's.
	/// </summary>
	public enum FlexDirection { Row, Column }
	public enum FlexWrap { NoWrap, Wrap, Reverse }
	public enum FlexJustify { Start = 1, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }
	public enum FlexAlignItems { Stretch, Center, Start, End }
}
