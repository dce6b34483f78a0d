// Stand-in for Microsoft.Maui.Controls.BindableObject and BindableProperty: values kept per object,
// defaults, coercion, validation, change callbacks, PropertyChanged, bindings and dynamic resources.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public sealed class BindableProperty
{
	public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
	public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
	public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
	public delegate object CoerceValueDelegate(BindableObject bindable, object value);
	public delegate object CreateDefaultValueDelegate(BindableObject bindable);

	public static readonly object UnsetValue = new();

	public string PropertyName { get; }
	public Type ReturnType { get; }
	public Type DeclaringType { get; }
	public object DefaultValue { get; }
	public BindingMode DefaultBindingMode { get; }
	internal ValidateValueDelegate ValidateValue;
	internal BindingPropertyChangedDelegate PropertyChanged;
	internal BindingPropertyChangingDelegate PropertyChanging;
	internal CoerceValueDelegate CoerceValue;
	internal CreateDefaultValueDelegate DefaultValueCreator;

	BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
		ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
		CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator)
	{
		PropertyName = propertyName;
		ReturnType = returnType;
		DeclaringType = declaringType;
		DefaultValue = defaultValue ?? (returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null ? Activator.CreateInstance(returnType) : null);
		DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
		ValidateValue = validateValue;
		PropertyChanged = propertyChanged;
		PropertyChanging = propertyChanging;
		CoerceValue = coerceValue;
		DefaultValueCreator = defaultValueCreator;
	}

	public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
		BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
		BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
		CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		=> new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

	public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
		BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
		BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
		CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		=> new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

	/// <summary>Turns a value into this property's type where it is not one already (numbers, strings, enums).</summary>
	internal object Convert(object value) => ValueConversion.To(value, ReturnType);

	public override string ToString() => PropertyName;
}

public interface IValueConverter
{
	object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
	object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
}

public class BindableObject : INotifyPropertyChanged
{
	public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject),
		propertyChanged: (bindable, oldValue, newValue) => bindable.BindingContextWasSet());

	readonly Dictionary<BindableProperty, object> _values = new();
	readonly Dictionary<BindableProperty, BindingExpression> _bindings = new();
	internal readonly Dictionary<BindableProperty, string> DynamicResources = new();
	bool _bindingContextInherited;

	public event PropertyChangedEventHandler PropertyChanged;
	public event PropertyChangingEventHandler PropertyChanging;

	public object BindingContext
	{
		get => GetValue(BindingContextProperty);
		set { _bindingContextInherited = false; SetValue(BindingContextProperty, value); }
	}

	public IDispatcher Dispatcher => Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();

	public object GetValue(BindableProperty property)
	{
		if (_values.TryGetValue(property, out var value)) return value;
		if (property.DefaultValueCreator != null)
		{
			value = property.DefaultValueCreator(this);
			_values[property] = value;
			return value;
		}
		return property.DefaultValue;
	}


	public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, fromBinding: false);

	internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
	{
		value = property.Convert(value);
		if (property.CoerceValue != null) value = property.CoerceValue(this, value);
		if (property.ValidateValue != null && !property.ValidateValue(this, value))
			throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
		var old = GetValue(property);
		// Setting a value equal to the default still raises PropertyChanging and PropertyChanged
		// the first time, since it is not stored yet; MAUI raises nothing when the value is
		// unchanged. MAUI also compares BindingContext by reference, where this compares every
		// value with Equals.
		bool same = Equals(old, value) && _values.ContainsKey(property);
		if (same) return;
		property.PropertyChanging?.Invoke(this, old, value);
		OnPropertyChanging(property.PropertyName);
		_values[property] = value;
		if (!fromBinding && _bindings.TryGetValue(property, out var binding)) binding.TargetChanged(value);
		Changed(property, old, value);
	}

	void Changed(BindableProperty property, object old, object value)
	{
		property.PropertyChanged?.Invoke(this, old, value);
		OnPropertyChanged(property.PropertyName);
	}

	public void SetBinding(BindableProperty targetProperty, BindingBase binding)
	{
		RemoveBinding(targetProperty);
		var expression = binding.CreateExpression(this, targetProperty);
		_bindings[targetProperty] = expression;
		expression.Apply();
	}

	public void RemoveBinding(BindableProperty property)
	{
		if (_bindings.Remove(property, out var old)) old.Detach();
	}

	public void SetDynamicResource(BindableProperty property, string key)
	{
		DynamicResources[property] = key;
		ApplyDynamicResource(property, key);
	}

	internal void ApplyDynamicResources()
	{
		foreach (var pair in DynamicResources.ToList()) ApplyDynamicResource(pair.Key, pair.Value);
	}

	void ApplyDynamicResource(BindableProperty property, string key)
	{
		if (ResourceLookup.TryFind(this, key, out var value)) SetValue(property, value);
	}

	/// <summary>The BindingContext that this object's bindings read when they name no Source.</summary>
	internal object BindingSourceFor(BindableProperty property)
		=> property == BindingContextProperty ? (this as Element)?.Parent?.BindingContext : BindingContext;

	internal void SetInheritedBindingContext(object value)
	{
		if (_values.ContainsKey(BindingContextProperty) && !_bindingContextInherited) return;
		if (_bindings.ContainsKey(BindingContextProperty)) { _bindings[BindingContextProperty].Apply(); return; }
		_bindingContextInherited = true;
		SetValueCore(BindingContextProperty, value, fromBinding: true);
		_bindingContextInherited = true;
	}

	public static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable.SetInheritedBindingContext(value);

	void BindingContextWasSet()
	{
		foreach (var pair in _bindings.ToList())
			if (pair.Key != BindingContextProperty) pair.Value.Apply();
		OnBindingContextChanged();
	}

	protected virtual void OnBindingContextChanged() { }

	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
		=> PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

	protected void ApplyBindings()
	{
		foreach (var binding in _bindings.Values.ToList()) binding.Apply();
	}
}
