// Stand-in for Microsoft.Maui.Controls.ResourceDictionary, Style, Setter, Behavior and triggers: keyed and
// merged resources, styles keyed by type (implicit) or by name, their setters applied to the element.
using System.Collections;

namespace Microsoft.Maui.Controls;

public class ResourceDictionary : IDictionary<string, object>
{
	readonly Dictionary<string, object> _own = new();
	readonly List<ResourceDictionary> _merged = new();

	public ICollection<ResourceDictionary> MergedDictionaries => _merged;

	public Uri Source { get; set; }

	/// <summary>Raised when a value is set, so that dynamic resources are applied again.</summary>
	internal event Action ValuesChanged;

	public object this[string key]
	{
		get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
		set { _own[key] = value; ValuesChanged?.Invoke(); }
	}

	/// <summary>
	/// A key that is already present is overwritten here, unlike MAUI, where adding an existing key
	/// throws ArgumentException.
	/// </summary>
	public void Add(string key, object value) => _own[key] = value;

	/// <summary>Adds a style under its TargetType's name: an implicit style.</summary>
	public void Add(Style style) => _own[style.TargetType.FullName] = style;

	public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);

	public bool TryGetValue(string key, out object value)
	{
		if (_own.TryGetValue(key, out value)) return true;
		for (int i = _merged.Count - 1; i >= 0; i--)
			if (_merged[i].TryGetValue(key, out value)) return true;
		value = null;
		return false;
	}

	public bool ContainsKey(string key) => TryGetValue(key, out _);
	public bool Remove(string key) => _own.Remove(key);
	public ICollection<string> Keys => _own.Keys;
	public ICollection<object> Values => _own.Values;
	public int Count => _own.Count;
	public bool IsReadOnly => false;
	public void Add(KeyValuePair<string, object> item) => _own[item.Key] = item.Value;
	public void Clear() => _own.Clear();
	public bool Contains(KeyValuePair<string, object> item) => _own.Contains(item);
	public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((IDictionary<string, object>)_own).CopyTo(array, arrayIndex);
	public bool Remove(KeyValuePair<string, object> item) => _own.Remove(item.Key);
	public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _own.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class Setter
{
	public BindableProperty Property { get; set; }
	public object Value { get; set; }
}

public class Style
{
	public Style(Type targetType) => TargetType = targetType;

	public Type TargetType { get; }
	public IList<Setter> Setters { get; } = new List<Setter>();
	public Style BasedOn { get; set; }
	public bool ApplyToDerivedTypes { get; set; }
	/// <summary>
	/// Class is kept, but in this stub Add(Style) files every style under its TargetType name,
	/// unlike MAUI, which files a style that has a Class under that class.
	/// </summary>
	public string Class { get; set; }
	public IList<Behavior> Behaviors { get; } = new List<Behavior>();

	internal void Apply(BindableObject target)
	{
		BasedOn?.Apply(target);
		foreach (var setter in Setters)
		{
			if (setter.Property == null) continue;
			if (setter.Value is DynamicResourceValue dynamic) target.SetDynamicResource(setter.Property, dynamic.Key);
			else if (setter.Value is BindingBase binding) target.SetBinding(setter.Property, binding);
			else target.SetValue(setter.Property, setter.Value);
		}
		if (target is VisualElement visual) foreach (var behavior in Behaviors) visual.Behaviors.Add(behavior);
	}

	/// <summary>
	/// Only the behaviors are removed here, and the values the setters set stay on the target,
	/// unlike MAUI, where unapplying a style also clears those values.
	/// </summary>
	internal void UnApply(BindableObject target)
	{
		if (target is VisualElement visual) foreach (var behavior in Behaviors) visual.Behaviors.Remove(behavior);
	}
}

/// <summary>A setter value that names a resource to follow ({DynamicResource key} in XAML).</summary>
internal sealed record DynamicResourceValue(string Key);

public abstract class Behavior : BindableObject
{
	protected internal virtual void OnAttachedTo(BindableObject bindable) { }
	protected internal virtual void OnDetachingFrom(BindableObject bindable) { }
}

public abstract class Behavior<T> : Behavior where T : BindableObject
{
	protected internal override void OnAttachedTo(BindableObject bindable) => OnAttachedTo((T)bindable);
	protected internal override void OnDetachingFrom(BindableObject bindable) => OnDetachingFrom((T)bindable);
	protected virtual void OnAttachedTo(T bindable) { }
	protected virtual void OnDetachingFrom(T bindable) { }
}

internal sealed class BehaviorCollection : System.Collections.ObjectModel.Collection<Behavior>
{
	readonly BindableObject _owner;
	public BehaviorCollection(BindableObject owner) => _owner = owner;

	protected override void InsertItem(int index, Behavior item)
	{
		base.InsertItem(index, item);
		item.OnAttachedTo(_owner);
	}

	protected override void RemoveItem(int index)
	{
		var item = this[index];
		base.RemoveItem(index);
		item.OnDetachingFrom(_owner);
	}

	protected override void ClearItems()
	{
		var old = this.ToList();
		base.ClearItems();
		foreach (var item in old) item.OnDetachingFrom(_owner);
	}
}

public static class DataTemplateExtensions
{
	public static object CreateContent(this DataTemplate template, object item, BindableObject container)
		=> template is DataTemplateSelector selector ? selector.SelectTemplate(item, container)?.CreateContent() : template.CreateContent();
}

public class DataTemplate
{
	readonly Func<object> _create;

	public DataTemplate() { }
	public DataTemplate(Func<object> loadTemplate) => _create = loadTemplate;
	public DataTemplate(Type type) => _create = () => Activator.CreateInstance(type);

	internal Func<object> LoadTemplate { get; set; }

	public object CreateContent() => (_create ?? LoadTemplate)?.Invoke();
}

public abstract class DataTemplateSelector : DataTemplate
{
	public DataTemplate SelectTemplate(object item, BindableObject container)
	{
		var template = OnSelectTemplate(item, container);
		return template is DataTemplateSelector inner ? inner.SelectTemplate(item, container) : template;
	}

	protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
}

/// <summary>A template for a control's look; kept as set (nothing is drawn).</summary>
public class ControlTemplate : DataTemplate
{
	public ControlTemplate() { }
	public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
}

/// <summary>Where a control template shows the control's content.</summary>
public class ContentPresenter : View { }
