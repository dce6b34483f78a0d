// Stand-in for the XAML type converters of Microsoft.Maui.Controls.Xaml: text as written in XAML (or handed to a
// binding) turned into colors, thicknesses, grid lengths, layout options, enums and numbers.
using System.Globalization;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Only the types tested in FromString are converted; any other type that is not IConvertible
/// throws FormatException, whereas MAUI finds a converter through a type's TypeConverter attribute.
/// </summary>
public static class XamlValues
{
	static double Number(string text) => double.Parse(text.Trim(), CultureInfo.InvariantCulture);

	static double[] Numbers(string text) => text.Split(',', StringSplitOptions.TrimEntries).Select(Number).ToArray();

	public static object FromString(string text, Type type)
	{
		type = Nullable.GetUnderlyingType(type) ?? type;
		text = text.Trim();
		if (type == typeof(string) || type == typeof(object)) return text;
		if (type == typeof(Color)) return ColorFrom(text);
		if (type == typeof(Brush)) return new SolidColorBrush(ColorFrom(text));
		if (type == typeof(Thickness))
		{
			var n = Numbers(text);
			return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), _ => new Thickness(n[0], n[1], n[2], n[3]) };
		}
		if (type == typeof(CornerRadius))
		{
			var n = Numbers(text);
			return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
		}
		if (type == typeof(GridLength)) return GridLengthFrom(text);
		if (type == typeof(LayoutOptions))
			return typeof(LayoutOptions).GetField(text)?.GetValue(null) ?? throw new FormatException($"Unknown LayoutOptions {text}");
		if (type == typeof(RowDefinitionCollection)) return new RowDefinitionCollection(text.Split(',').Select(t => new RowDefinition(GridLengthFrom(t))).ToArray());
		if (type == typeof(ColumnDefinitionCollection)) return new ColumnDefinitionCollection(text.Split(',').Select(t => new ColumnDefinition(GridLengthFrom(t))).ToArray());
		if (type == typeof(ImageSource)) return (ImageSource)text;
		if (type == typeof(Keyboard)) return typeof(Keyboard).GetProperty(text)?.GetValue(null);
		// Plain Type.GetType, so the text must be a CLR type name rather than a prefixed XAML
		// name, and an unknown name gives null.
		if (type == typeof(Type)) return Type.GetType(text);
		if (type == typeof(Point)) { var n = Numbers(text); return new Point(n[0], n[1]); }
		if (type.IsEnum)
			return Enum.Parse(type, string.Join(",", text.Split(',', StringSplitOptions.TrimEntries)), ignoreCase: true);
		if (type == typeof(bool)) return bool.Parse(text);
		if (typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		throw new FormatException($"Cannot turn '{text}' into {type.Name}");
	}

	static Color ColorFrom(string text)
	{
		if (text.StartsWith('#')) return Color.FromArgb(text);
		var field = typeof(Colors).GetField(text, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
		return field != null ? (Color)field.GetValue(null) : Color.Parse(text);
	}

	static GridLength GridLengthFrom(string text)
	{
		text = text.Trim();
		if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
		if (text.EndsWith('*')) return new GridLength(text.Length == 1 ? 1 : Number(text[..^1]), GridUnitType.Star);
		return new GridLength(Number(text));
	}
}
