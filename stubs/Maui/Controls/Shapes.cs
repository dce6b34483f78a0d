// Stand-in for Microsoft.Maui.Controls.Shapes: the shapes and geometries views carry as outlines and clips.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Shapes;

public abstract class Shape : View
{
	public static readonly BindableProperty FillProperty = BindableProperty.Create(nameof(Fill), typeof(Brush), typeof(Shape));
	public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Shape));
	public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Shape), 1d);
	public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
	public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
	public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
}

public class RoundRectangle : Shape
{
	public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(RoundRectangle));
	public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
}

public class Rectangle : Shape { }

public class Ellipse : Shape { }

public abstract class Geometry : BindableObject { }

public class EllipseGeometry : Geometry
{
	/// <summary>
	/// Center, RadiusX and RadiusY are plain properties here, unlike MAUI's bindable ones, so they
	/// cannot be bound or styled.
	/// </summary>
	public Point Center { get; set; }
	public double RadiusX { get; set; }
	public double RadiusY { get; set; }
}
