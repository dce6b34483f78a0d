// Stands in for CommunityToolkit.Maui.Views.Expander: a header that opens and closes the content below it when tapped.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Views;

public class Expander : ContentView
{
	public static readonly BindableProperty IsExpandedProperty =
		BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
			propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnIsExpandedChanged());

	readonly VerticalStackLayout _layout = new() { Spacing = 0 };
	readonly TapGestureRecognizer _headerTap = new();
	View? _header;
	View? _content;

	public Expander()
	{
		_headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
		base.Content = _layout;
	}

	public event EventHandler<ExpandedChangedEventArgs>? ExpandedChanged;

	public bool IsExpanded
	{
		get => (bool)GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	public View? Header
	{
		get => _header;
		set
		{
			if (_header is not null)
			{
				_header.GestureRecognizers.Remove(_headerTap);
				_layout.Remove(_header);
			}
			_header = value;
			if (value is not null)
			{
				value.GestureRecognizers.Add(_headerTap);
				// The header always comes first; the toolkit's Direction setting, which can open
				// the content above it, is absent here.
				_layout.Insert(0, value);
			}
		}
	}

	/// <summary>What opens below the header; it is in the tree only while expanded.</summary>
	public new View? Content
	{
		get => _content;
		set
		{
			if (_content is not null)
				_layout.Remove(_content);
			_content = value;
			ShowContent();
		}
	}

	void OnIsExpandedChanged()
	{
		ShowContent();
		// Unlike the toolkit's, these args carry no IsExpanded, so handlers read it from the
		// sender.
		ExpandedChanged?.Invoke(this, new ExpandedChangedEventArgs());
	}

	void ShowContent()
	{
		if (_content is null)
			return;
		var shown = _layout.Contains(_content);
		if (IsExpanded && !shown)
			_layout.Add(_content);
		else if (!IsExpanded && shown)
			_layout.Remove(_content);
	}
}
