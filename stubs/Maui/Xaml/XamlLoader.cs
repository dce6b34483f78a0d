// Stand-in for Microsoft.Maui.Controls.Xaml's loading of a class's .xaml at run time (what MAUI's XAML build
// compiles): objects made from the elements, attributes and property elements set (attached ones too), content
// added, keyed resources and styles, markup extensions (StaticResource, DynamicResource, Binding, x:Static,
// x:Null, x:Type, AppThemeBinding, OnPlatform), events wired to the root's methods, and x:Name kept for the
// fields that the build generates (Maui.Xaml.targets).
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Only the markup extensions, x: primitives and XML namespace forms handled below are understood,
/// unlike MAUI, which also resolves custom markup extensions and XmlnsDefinition namespaces;
/// anything else throws XamlParseException or finds no type.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class XamlFilePathAttribute : Attribute
{
	public XamlFilePathAttribute([CallerFilePath] string filePath = "") => FilePath = filePath;
	public string FilePath { get; }
}

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ContentPropertyAttribute : Attribute
{
	public ContentPropertyAttribute(string name) => Name = name;
	public string Name { get; }
}

public static class XamlLoader
{
	const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";
	const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
	const string ToolkitNamespace = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
	static readonly string[] ToolkitClrNamespaces = ["CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters"];
	static readonly string[] MauiClrNamespaces = ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui"];
	static readonly ConditionalWeakTable<object, Dictionary<string, object>> NameScopes = new();

	/// <summary>Loads xaml into root, the instance of its x:Class.</summary>
	public static void Load(object root, string xaml)
	{
		var document = XDocument.Parse(xaml);
		var loading = new Loading(root);
		loading.Fill(root, document.Root);
	}

	/// <summary>The object that the root's XAML named name (x:Name).</summary>
	public static object FindName(object root, string name)
		=> NameScopes.TryGetValue(root, out var names) && names.TryGetValue(name, out var found) ? found : null;

	sealed class Loading
	{
		readonly object _root;
		readonly Stack<object> _path = new();

		internal Loading(object root) => _root = root;

		internal void Fill(object target, XElement element)
		{
			_path.Push(target);
			try
			{
				foreach (var attribute in element.Attributes()) SetAttribute(target, element, attribute);
				foreach (var child in element.Elements())
				{
					if (child.Name.LocalName.Contains('.')) SetPropertyElement(target, child);
					else AddContent(target, child);
				}
				if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && ContentProperty(target.GetType()) is { } content)
					SetProperty(target, content, element.Value.Trim(), element);
			}
			finally { _path.Pop(); }
		}

		object Create(XElement element)
		{
			if (element.Name.NamespaceName == XamlNamespace)
			{
				// Only these x: primitives are read; MAUI's others, such as x:Int64, x:Decimal or
				// x:Array, fall through to ResolveType, which throws for the XAML namespace.
				var primitive = element.Name.LocalName switch
				{
					"String" => typeof(string), "Double" => typeof(double), "Int32" => typeof(int), "Boolean" => typeof(bool),
					"Single" => typeof(float), "Char" => typeof(char), "TimeSpan" => typeof(TimeSpan), _ => null,
				};
				if (primitive != null) return XamlValues.FromString(element.Value, primitive);
			}
			var type = ResolveType(element.Name);
			if (!element.HasElements && !element.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XamlNamespace)
				&& !string.IsNullOrWhiteSpace(element.Value) && (type.IsValueType || type == typeof(string) || type == typeof(Microsoft.Maui.Graphics.Color)))
				return XamlValues.FromString(element.Value, type);
			object created;
			if (type == typeof(Style) || element.Attribute("TargetType") != null && type.GetConstructor(Type.EmptyTypes) == null)
				created = Activator.CreateInstance(type, ResolveTypeName(element.Attribute("TargetType").Value, element));
			else if (typeof(DataTemplate).IsAssignableFrom(type) && element.HasElements)
			{
				var body = element.Elements().First();
				var template = (DataTemplate)Activator.CreateInstance(type);
				template.LoadTemplate = () => { var made = Create(body); Fill(made, body); return made; };
				return template;
			}
			else created = Activator.CreateInstance(type);
			Fill(created, element);
			return created;
		}

		void AddContent(object target, XElement child)
		{
			if (target is ResourceDictionary dictionary && child.Name.LocalName != "ResourceDictionary")
			{
				var value = Create(child);
				var key = child.Attribute(XName.Get("Key", XamlNamespace))?.Value;
				// A keyless resource other than a Style is dropped without error, where MAUI
				// rejects a resource that has no x:Key.
				if (key != null) dictionary[key] = value;
				else if (value is Style style) dictionary.Add(style);
				return;
			}
			if (target is ResourceDictionary merged)
			{
				merged.MergedDictionaries.Add((ResourceDictionary)Create(child));
				return;
			}
			var property = ContentProperty(target.GetType()) ?? throw new XamlParseException($"{target.GetType().Name} takes no content");
			var made = Create(child);
			AddOrSet(target, property, made);
		}

		void SetPropertyElement(object target, XElement child)
		{
			var parts = child.Name.LocalName.Split('.');
			var owner = ResolveType(XName.Get(parts[0], child.Name.NamespaceName), throwIfMissing: false);
			if (owner != null && !owner.IsInstanceOfType(target) && BindableFor(owner, parts[1]) is { } attached)
			{
				((BindableObject)target).SetValue(attached, Create(child.Elements().First()));
				return;
			}
			var property = target.GetType().GetProperty(parts[1]) ?? throw new XamlParseException($"{target.GetType().Name} has no {parts[1]}");
			foreach (var item in child.Elements())
			{
				if (property.Name == "Resources" && target is VisualElement or Application && item.Name.LocalName == "ResourceDictionary")
				{
					var resources = (ResourceDictionary)property.GetValue(target);
					Fill(resources, item);
					continue;
				}
				AddOrSet(target, property, Create(item));
			}
			if (!child.HasElements && !string.IsNullOrWhiteSpace(child.Value)) SetProperty(target, property, child.Value.Trim(), child);
		}

		/// <summary>Adds value to a collection property, or sets the property to it.</summary>
		static void AddOrSet(object target, PropertyInfo property, object value)
		{
			var current = property.GetValue(target);
			if (current is IList list && !(property.PropertyType.IsInstanceOfType(value))) { list.Add(value); return; }
			if (current is ResourceDictionary dictionary && value is ResourceDictionary merged) { dictionary.MergedDictionaries.Add(merged); return; }
			if (current != null && current is not string && property.PropertyType.IsGenericType && !property.PropertyType.IsInstanceOfType(value))
			{
				property.PropertyType.GetMethod("Add")?.Invoke(current, [value]);
				if (current.GetType().GetMethod("Add") is { } add) add.Invoke(current, [value]);
				return;
			}
			property.SetValue(target, ValueConversion.To(value, property.PropertyType));
		}

		static PropertyInfo ContentProperty(Type type)
		{
			for (var t = type; t != null; t = t.BaseType)
				if (t.GetCustomAttribute<ContentPropertyAttribute>(false) is { } attribute) return type.GetProperty(attribute.Name);
			// Failing a ContentProperty attribute, the first of these public properties the type
			// has is taken as content, a guess MAUI does not make; with none, AddContent throws
			// and plain text inside the element is ignored.
			foreach (var name in new[] { "Content", "Children", "Setters", "Spans", "GradientStops", "View", "Text", "Items" })
				if (type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance) is { } property) return property;
			return null;
		}

		void SetAttribute(object target, XElement element, XAttribute attribute)
		{
			if (attribute.IsNamespaceDeclaration) return;
			if (attribute.Name.NamespaceName == XamlNamespace)
			{
				if (attribute.Name.LocalName == "Name") Name(attribute.Value, target);
				return;
			}
			string name = attribute.Name.LocalName;
			if (target is Style && name == "TargetType") return;
			if (target is Setter setter && name == "Property")
			{
				setter.Property = FindBindableProperty(((Style)_path.Skip(1).FirstOrDefault(o => o is Style))?.TargetType, attribute.Value, element);
				return;
			}
			if (target is Setter valueSetter && name == "Value")
			{
				valueSetter.Value = Markup(attribute.Value, element, valueSetter.Property?.ReturnType ?? typeof(string), out var dynamicKey, out var binding);
				if (dynamicKey != null) valueSetter.Value = new DynamicResourceValue(dynamicKey);
				else if (binding != null) valueSetter.Value = binding;
				return;
			}
			if (name.Contains('.'))
			{
				var parts = name.Split('.');
				var attached = FindAttached(attribute.Name.NamespaceName == "" ? element.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName, parts[0], parts[1], element)
					?? throw new XamlParseException($"No attached property {name}");
				SetBindable((BindableObject)target, attached, attribute.Value, element);
				return;
			}
			var type = target.GetType();
			if (type.GetEvent(name) is { } eventInfo)
			{
				var handler = _root.GetType().GetMethod(attribute.Value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					?? throw new XamlParseException($"{_root.GetType().Name} has no method {attribute.Value}");
				eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, _root, handler));
				return;
			}
			var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
				?? throw new XamlParseException($"{type.Name} has no property {name}");
			if (target is BindableObject bindable && BindableFor(type, name) is { } bindableProperty)
			{
				SetBindable(bindable, bindableProperty, attribute.Value, element);
				return;
			}
			SetProperty(target, property, attribute.Value, element);
		}

		void SetProperty(object target, PropertyInfo property, string text, XElement element)
		{
			var value = Markup(text, element, property.PropertyType, out var dynamicKey, out var binding);
			if (dynamicKey != null || binding != null) throw new XamlParseException($"{property.Name} is not bindable");
			property.SetValue(target, ValueConversion.To(value, property.PropertyType));
		}

		void SetBindable(BindableObject target, BindableProperty property, string text, XElement element)
		{
			var value = Markup(text, element, property.ReturnType, out var dynamicKey, out var binding);
			if (dynamicKey != null) target.SetDynamicResource(property, dynamicKey);
			else if (binding != null) target.SetBinding(property, binding);
			else target.SetValue(property, value);
		}

		static BindableProperty BindableFor(Type type, string name)
			=> type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

		BindableProperty FindAttached(string xmlNamespace, string typeName, string propertyName, XElement element)
		{
			var type = ResolveType(XName.Get(typeName, xmlNamespace), throwIfMissing: false);
			return type == null ? null : BindableFor(type, propertyName);
		}

		BindableProperty FindBindableProperty(Type targetType, string name, XElement element)
		{
			if (name.Contains('.'))
			{
				var parts = name.Split('.');
				return FindAttached(element.GetDefaultNamespace().NamespaceName, parts[0], parts[1], element);
			}
			return BindableFor(targetType, name) ?? throw new XamlParseException($"{targetType?.Name} has no bindable property {name}");
		}

		void Name(string name, object value)
		{
			NameScopes.GetOrCreateValue(_root)[name] = value;
		}

		/// <summary>A value written in an attribute: plain text turned into the type, or a markup extension.</summary>
		object Markup(string text, XElement element, Type type, out string dynamicKey, out BindingBase binding)
		{
			dynamicKey = null;
			binding = null;
			text = text.Trim();
			if (!text.StartsWith('{') || text.StartsWith("{}")) return XamlValues.FromString(text.StartsWith("{}") ? text[2..] : text, type);
			var (name, positional, named) = ParseExtension(text);
			switch (name)
			{
				case "StaticResource":
					return ValueConversion.To(FindResource(positional ?? named["Key"]), type);
				case "DynamicResource":
					dynamicKey = positional ?? named["Key"];
					return null;
				case "Binding":
					var made = new Binding(positional ?? named.GetValueOrDefault("Path") ?? Binding.SelfPath);
					if (named.TryGetValue("Mode", out var mode)) made.Mode = Enum.Parse<BindingMode>(mode);
					if (named.TryGetValue("Converter", out var converter)) made.Converter = (IValueConverter)Markup(converter, element, typeof(IValueConverter), out _, out _);
					if (named.TryGetValue("ConverterParameter", out var parameter)) made.ConverterParameter = parameter.StartsWith('{') ? Markup(parameter, element, typeof(object), out _, out _) : parameter;
					if (named.TryGetValue("StringFormat", out var format)) made.StringFormat = format.Trim('\'');
					if (named.TryGetValue("Source", out var source)) made.Source = Markup(source, element, typeof(object), out _, out _);
					if (named.TryGetValue("FallbackValue", out var fallback)) made.FallbackValue = fallback;
					if (named.TryGetValue("TargetNullValue", out var nullValue)) made.TargetNullValue = nullValue;
					binding = made;
					return null;
				case "x:Null":
					return null;
				case "x:Type":
					return ResolveTypeName(positional ?? named["TypeName"], element);
				case "x:Static":
					var member = positional ?? named["Member"];
					int dot = member.LastIndexOf('.');
					var owner = ResolveTypeName(member[..dot], element);
					var memberName = member[(dot + 1)..];
					return (object)owner.GetField(memberName, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
						?? owner.GetProperty(memberName, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
				case "AppThemeBinding":
					// The theme is read once at load, so unlike MAUI's AppThemeBinding the value
					// does not follow a later theme change.
					var theme = Application.Current?.RequestedTheme == AppTheme.Dark ? "Dark" : "Light";
					var chosen = named.GetValueOrDefault(theme) ?? named.GetValueOrDefault("Default");
					return chosen == null ? null : Markup(chosen, element, type, out dynamicKey, out binding);
				case "OnPlatform":
					// Always the Android value, or Default, whatever platform runs the code; MAUI
					// picks by the running platform.
					var platform = named.GetValueOrDefault("Android") ?? named.GetValueOrDefault("Default");
					return platform == null ? null : Markup(platform, element, type, out dynamicKey, out binding);
				default:
					// Other extensions, such as x:Reference or an app's own markup extension
					// classes, throw here, whereas MAUI supports them.
					throw new XamlParseException($"Unknown markup extension {name}");
			}
		}

		object FindResource(string key)
		{
			foreach (var holder in _path)
			{
				var resources = holder switch { ResourceDictionary d => d, VisualElement v => v.OwnResources, Application a => a.OwnResources, _ => null };
				if (resources != null && resources.TryGetValue(key, out var value)) return value;
			}
			if (_root is BindableObject bindable && ResourceLookup.TryFind(bindable, key, out var found)) return found;
			if (Application.Current?.Resources is { } app && app.TryGetValue(key, out var appValue)) return appValue;
			throw new XamlParseException($"StaticResource not found for key {key}");
		}

		static (string name, string positional, Dictionary<string, string> named) ParseExtension(string text)
		{
			var body = text[1..^1].Trim();
			int space = body.IndexOf(' ');
			var name = space < 0 ? body : body[..space];
			var rest = space < 0 ? "" : body[(space + 1)..];
			var named = new Dictionary<string, string>();
			string positional = null;
			foreach (var piece in SplitTopLevel(rest))
			{
				int equals = IndexOfTopLevel(piece, '=');
				if (equals < 0) positional = piece.Trim();
				else named[piece[..equals].Trim()] = piece[(equals + 1)..].Trim();
			}
			return (name, positional, named);
		}

		static IEnumerable<string> SplitTopLevel(string text)
		{
			int depth = 0, start = 0;
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\'') quoted = !quoted;
				else if (!quoted && c == '{') depth++;
				else if (!quoted && c == '}') depth--;
				else if (!quoted && depth == 0 && c == ',') { yield return text[start..i]; start = i + 1; }
			}
			if (start < text.Length && text[start..].Trim().Length > 0) yield return text[start..];
		}

		static int IndexOfTopLevel(string text, char wanted)
		{
			int depth = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '{') depth++;
				else if (text[i] == '}') depth--;
				else if (depth == 0 && text[i] == wanted) return i;
			}
			return -1;
		}

		Type ResolveTypeName(string qualified, XElement element)
		{
			int colon = qualified.IndexOf(':');
			var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualified[..colon]);
			return ResolveType(XName.Get(colon < 0 ? qualified : qualified[(colon + 1)..], ns?.NamespaceName ?? MauiNamespace));
		}

		static Type ResolveType(XName name, bool throwIfMissing = true)
		{
			var ns = name.NamespaceName;
			IEnumerable<string> candidates;
			string assemblyName = null;
			// Types are looked up only in these fixed CLR namespaces and in clr-namespace or using
			// forms; MAUI also maps other XML namespaces through XmlnsDefinition attributes, which
			// this ignores.
			if (ns == MauiNamespace || ns == "") candidates = MauiClrNamespaces.Select(n => $"{n}.{name.LocalName}");
			else if (ns == ToolkitNamespace) candidates = ToolkitClrNamespaces.Select(n => $"{n}.{name.LocalName}");
			else if (ns.StartsWith("clr-namespace:"))
			{
				var parts = ns["clr-namespace:".Length..].Split(';');
				candidates = [$"{parts[0]}.{name.LocalName}"];
				assemblyName = parts.FirstOrDefault(p => p.StartsWith("assembly="))?["assembly=".Length..];
			}
			else if (ns.StartsWith("using:")) candidates = [$"{ns["using:".Length..]}.{name.LocalName}"];
			else candidates = [];
			if (assemblyName != null) try { Assembly.Load(assemblyName); } catch (Exception) { }
			foreach (var candidate in candidates)
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
					if (assembly.GetType(candidate) is { } found) return found;
			if (throwIfMissing) throw new XamlParseException($"Type {name.LocalName} not found in {ns}");
			return null;
		}
	}
}

public class XamlParseException : Exception
{
	public XamlParseException(string message) : base(message) { }
}
