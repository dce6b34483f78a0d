// Stand-in for Microsoft.Maui.Controls.Binding and BindingBase: a path over the source (BindingContext or
// Source), watched through INotifyPropertyChanged at every step, converted and formatted into the target,
// and written back for TwoWay and OneWayToSource.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls;

public abstract class BindingBase
{
	public BindingMode Mode { get; set; }
	public string StringFormat { get; set; }
	public object FallbackValue { get; set; }
	public object TargetNullValue { get; set; }

	internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property);
}

public sealed class Binding : BindingBase
{
	public const string SelfPath = ".";

	public Binding() { }

	public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
		string stringFormat = null, object source = null)
	{
		// A null or blank path is kept here and later read as the source itself, unlike MAUI,
		// whose constructor throws for a null or blank path.
		Path = path;
		Mode = mode;
		Converter = converter;
		ConverterParameter = converterParameter;
		StringFormat = stringFormat;
		Source = source;
	}

	public string Path { get; set; } = SelfPath;
	public IValueConverter Converter { get; set; }
	public object ConverterParameter { get; set; }
	public object Source { get; set; }

	internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property) => new(this, target, property);
}

/// <summary>One binding at work on one target property.</summary>
internal sealed class BindingExpression
{
	readonly Binding _binding;
	readonly BindableObject _target;
	readonly BindableProperty _property;
	readonly string[] _parts;
	readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> _watched = new();
	bool _writingBack;

	internal BindingExpression(Binding binding, BindableObject target, BindableProperty property)
	{
		_binding = binding;
		_target = target;
		_property = property;
		_parts = SplitPath(binding.Path);
	}

	BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

	object Root => _binding.Source ?? _target.BindingSourceFor(_property);

	static string[] SplitPath(string path)
	{
		if (string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath) return [];
		var parts = new List<string>();
		foreach (var piece in path.Trim().Split('.'))
		{
			var rest = piece.Trim();
			while (rest.Length > 0)
			{
				int open = rest.IndexOf('[');
				if (open < 0) { parts.Add(rest); break; }
				if (open > 0) parts.Add(rest[..open]);
				int close = rest.IndexOf(']', open);
				parts.Add(rest[open..(close + 1)]);
				rest = rest[(close + 1)..];
			}
		}
		return parts.ToArray();
	}

	internal void Apply()
	{
		Unwatch();
		var root = Root;
		if (Mode == BindingMode.OneWayToSource) { Watch(root, _parts.Length - 1); TargetChanged(_target.GetValue(_property)); return; }
		bool found = Resolve(root, _parts.Length, watch: Mode != BindingMode.OneTime, out var value);
		object result;
		if (!found || root == null) result = _binding.FallbackValue ?? _property.DefaultValue;
		else
		{
			if (_binding.Converter != null)
				value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
			if (value == null && _binding.TargetNullValue != null) value = _binding.TargetNullValue;
			if (_binding.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, _binding.StringFormat, value);
			result = value;
			if (result == BindableProperty.UnsetValue) result = _binding.FallbackValue ?? _property.DefaultValue;
		}
		_target.SetValueCore(_property, result, fromBinding: true);
	}

	/// <summary>Walks the first <paramref name="count"/> parts of the path from root, watching each object on the way.</summary>
	bool Resolve(object root, int count, bool watch, out object value)
	{
		value = root;
		for (int i = 0; i < count; i++)
		{
			if (value == null) return false;
			if (watch) WatchOne(value, _parts[i]);
			if (!TryRead(value, _parts[i], out value)) return false;
		}
		return true;
	}

	void Watch(object root, int count) => Resolve(root, count, watch: true, out _);

	void WatchOne(object source, string part)
	{
		if (source is not INotifyPropertyChanged notifying) return;
		string name = part.StartsWith('[') ? "Item" : part;
		PropertyChangedEventHandler handler = (_, e) =>
		{
			if (_writingBack) return;
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || e.PropertyName == name + "[]"
				|| (name == "Item" && e.PropertyName.StartsWith("Item[")))
				Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(Apply);
		};
		notifying.PropertyChanged += handler;
		_watched.Add((notifying, handler));
	}

	void Unwatch()
	{
		foreach (var (source, handler) in _watched) source.PropertyChanged -= handler;
		_watched.Clear();
	}

	internal void Detach() => Unwatch();

	static bool TryRead(object source, string part, out object value)
	{
		value = null;
		var type = source.GetType();
		if (part.StartsWith('['))
		{
			string index = part[1..^1];
			if (source is System.Collections.IList list && int.TryParse(index, out int i)) { value = i < list.Count ? list[i] : null; return i < list.Count; }
			var indexer = FindIndexer(type);
			if (indexer == null) return false;
			value = indexer.GetValue(source, [ValueConversion.To(index, indexer.GetIndexParameters()[0].ParameterType)]);
			return true;
		}
		var property = type.GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
		if (property == null)
		{
			// Public fields are read here when no property of that name exists, unlike MAUI, whose
			// bindings resolve only properties.
			var field = type.GetField(part, BindingFlags.Public | BindingFlags.Instance);
			if (field == null) return false;
			value = field.GetValue(source);
			return true;
		}
		value = property.GetValue(source);
		return true;
	}

	static PropertyInfo FindIndexer(Type type)
		=> type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetIndexParameters().Length == 1);

	/// <summary>The target's value changed (by code or by the person): write it back for TwoWay and OneWayToSource.</summary>
	internal void TargetChanged(object value)
	{
		if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource) return;
		if (_parts.Length == 0) return;
		if (!Resolve(Root, _parts.Length - 1, watch: false, out var owner) || owner == null) return;
		string last = _parts[^1];
		Type targetType;
		PropertyInfo property = null;
		if (last.StartsWith('['))
		{
			property = FindIndexer(owner.GetType());
			if (property == null || !property.CanWrite) return;
			targetType = property.PropertyType;
		}
		else
		{
			property = owner.GetType().GetProperty(last, BindingFlags.Public | BindingFlags.Instance);
			if (property == null || !property.CanWrite) return;
			targetType = property.PropertyType;
		}
		if (_binding.Converter != null)
			value = _binding.Converter.ConvertBack(value, targetType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
		_writingBack = true;
		try
		{
			if (last.StartsWith('['))
				property.SetValue(owner, ValueConversion.To(value, targetType), [ValueConversion.To(last[1..^1], property.GetIndexParameters()[0].ParameterType)]);
			else
				property.SetValue(owner, ValueConversion.To(value, targetType));
		}
		finally { _writingBack = false; }
	}
}

/// <summary>Turns values into the type a property holds, as XAML and bindings need.</summary>
internal static class ValueConversion
{
	internal static object To(object value, Type type)
	{
		if (value == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
		var underlying = Nullable.GetUnderlyingType(type) ?? type;
		if (underlying.IsInstanceOfType(value)) return value;
		if (underlying == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
		if (value is string text)
		{
			try
			{
				var converted = Microsoft.Maui.Controls.Xaml.XamlValues.FromString(text, underlying);
				if (underlying.IsInstanceOfType(converted)) return converted;
			}
			catch (Exception) { }
		}
		try
		{
			if (underlying.IsEnum) return Enum.ToObject(underlying, value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
				return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
			var implicitOperator = underlying.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == underlying && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
			if (implicitOperator != null) return implicitOperator.Invoke(null, [value]);
			if (value is IConvertible && underlying == typeof(Thickness)) return new Thickness(System.Convert.ToDouble(value));
		}
		catch (Exception) { }
		return value;
	}
}

public static class BindableObjectExtensions
{
	public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
		IValueConverter converter = null, string stringFormat = null)
		=> self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
}
