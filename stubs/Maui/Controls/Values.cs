// Stand-in for the value types and enums of Microsoft.Maui and Microsoft.Maui.Controls that views carry
// (Thickness, CornerRadius, GridLength, LayoutOptions, Keyboard, Brush, Shadow, Easing...): kept as set.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
	/// <summary>
	/// Thickness here lacks MAUI's HorizontalThickness, VerticalThickness, IsEmpty and IsNaN
	/// members.
	/// </summary>
	public struct Thickness : IEquatable<Thickness>
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
		public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public static Thickness Zero => new(0);
		public static implicit operator Thickness(double uniformSize) => new(uniformSize);
		public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
		public override bool Equals(object obj) => obj is Thickness other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
		public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
		public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
		public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
	}

	public struct CornerRadius : IEquatable<CornerRadius>
	{
		public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
		public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
		public double TopLeft { get; }
		public double TopRight { get; }
		public double BottomLeft { get; }
		public double BottomRight { get; }
		public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
		public bool Equals(CornerRadius other) => TopLeft == other.TopLeft && TopRight == other.TopRight && BottomLeft == other.BottomLeft && BottomRight == other.BottomRight;
		public override bool Equals(object obj) => obj is CornerRadius other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
	}

	public enum GridUnitType { Absolute, Star, Auto }

	public readonly struct GridLength : IEquatable<GridLength>
	{
		/// <summary>
		/// Negative or NaN values are accepted here, unlike MAUI's GridLength, whose constructor
		/// throws ArgumentException for them.
		/// </summary>
		public GridLength(double value) : this(value, GridUnitType.Absolute) { }
		public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		public static readonly GridLength Auto = new(1, GridUnitType.Auto);
		public static readonly GridLength Star = new(1, GridUnitType.Star);
		public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
		public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;
		public override bool Equals(object obj) => obj is GridLength other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
	}

	public enum TextAlignment { Start, Center, End }
	/// <summary>
	/// Only three of MAUI's six modes are here, so TailTruncation's underlying value is 2 here and
	/// 4 in MAUI.
	/// </summary>
	public enum LineBreakMode { NoWrap, WordWrap, TailTruncation }
	public enum TextType { Text, Html }
	/// <summary>
	/// MAUI also has Lowercase and Uppercase; this stub has only None and Default.
	/// </summary>
	public enum TextTransform { None, Default }
	public enum ReturnType { Default, Done, Go, Next, Search, Send }
	public enum ClearButtonVisibility { Never }
	public enum ScrollBarVisibility { Default, Never }
	public enum Aspect { AspectFit, AspectFill, Fill, Center }

	/// <summary>The kind of keyboard an entry asks for.</summary>
	public class Keyboard
	{
		/// <summary>
		/// This Keyboard lacks MAUI's Chat and Telephone keyboards and Keyboard.Create.
		/// </summary>
		readonly string _name;
		Keyboard(string name) => _name = name;
		public static Keyboard Default { get; } = new("Default");
		public static Keyboard Plain { get; } = new("Plain");
		public static Keyboard Email { get; } = new("Email");
		public static Keyboard Numeric { get; } = new("Numeric");
		public static Keyboard Text { get; } = new("Text");
		public static Keyboard Url { get; } = new("Url");
		public override string ToString() => _name;
	}

	/// <summary>An easing curve: animations here end at once, so only its identity matters.</summary>
	public class Easing
	{
		readonly Func<double, double> _function;
		public Easing(Func<double, double> easingFunc) => _function = easingFunc;
		public double Ease(double v) => _function(v);
		/// <summary>
		/// Only three curves exist here, where MAUI also offers the sine, bounce and spring curves.
		/// </summary>
		public static readonly Easing Linear = new(x => x);
		public static readonly Easing CubicIn = new(x => x * x * x);
		public static readonly Easing CubicOut = new(x => Math.Pow(x - 1, 3) + 1);
		public static implicit operator Easing(Func<double, double> func) => new(func);
	}

	/// <summary>
	/// This stub's IActivationState is empty, where MAUI's carries the MauiContext and a saved
	/// state dictionary.
	/// </summary>
	public interface IActivationState { }

}

namespace Microsoft.Maui.Controls
{
	public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
	public enum ScrollOrientation { Vertical, Horizontal }
	public enum SelectionMode { None, Single, Multiple }
	public enum ItemsLayoutOrientation { Vertical, Horizontal }
	public enum ItemSizingStrategy { MeasureAllItems }
	public enum EditorAutoSizeOption { Disabled, TextChanges }
	public enum ScrollToPosition { MakeVisible, Start, Center, End }
	public enum GestureStatus { Started, Running, Completed, Canceled }
	public enum LayoutAlignment { Start, Center, End, Fill }

	public struct LayoutOptions : IEquatable<LayoutOptions>
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
		public LayoutAlignment Alignment { get; set; }
		public bool Expands { get; set; }
		public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
		public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;
		public override bool Equals(object obj) => obj is LayoutOptions other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
	}

	public abstract class Brush : Element
	{
		/// <summary>
		/// Each get makes a new mutable brush here, where MAUI hands out one shared immutable brush
		/// per colour.
		/// </summary>
		public static Brush Transparent => new SolidColorBrush(Colors.Transparent);
		public static Brush Black => new SolidColorBrush(Colors.Black);
		public static Brush White => new SolidColorBrush(Colors.White);
		public static implicit operator Brush(Color color) => new SolidColorBrush(color);
	}

	public class SolidColorBrush : Brush
	{
		public SolidColorBrush() { }
		public SolidColorBrush(Color color) => Color = color;
		public Color Color { get; set; }
	}

	public class GradientStop : Element
	{
		public GradientStop() { }
		public GradientStop(Color color, float offset) { Color = color; Offset = offset; }
		public Color Color { get; set; }
		public float Offset { get; set; }
	}

	public abstract class GradientBrush : Brush
	{
		public IList<GradientStop> GradientStops { get; set; } = new List<GradientStop>();
	}

	public class LinearGradientBrush : GradientBrush
	{
		public LinearGradientBrush() { }
		public LinearGradientBrush(IList<GradientStop> gradientStops, Point startPoint, Point endPoint) { GradientStops = gradientStops; StartPoint = startPoint; EndPoint = endPoint; }
		public Point StartPoint { get; set; }
		public Point EndPoint { get; set; } = new(1, 1);
	}

	/// <summary>
	/// The properties here are plain auto-properties that raise no change notification, unlike
	/// MAUI's Shadow, whose properties are bindable properties.
	/// </summary>
	public class Shadow : Element
	{
		public Brush Brush { get; set; }
		public Point Offset { get; set; }
		public float Radius { get; set; }
		public float Opacity { get; set; } = 1;
	}
}
