// Stand-in for Microsoft.Maui.Controls' controls (Label with FormattedString, Button, ImageButton, Entry, Editor,
// Switch, CheckBox, RadioButton, Picker, Slider, Image and image sources, ActivityIndicator, WebView,
// GraphicsView, RefreshView) and Command: properties kept as bindable values, events and commands raised by the
// Send* methods that the person's input (Host or test) calls. Nothing is drawn.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public sealed class Command : ICommand
{
	readonly Action<object> _execute;
	readonly Func<object, bool> _canExecute;

	public Command(Action execute) : this(_ => execute()) { }
	/// <summary>
	/// A null action is accepted here and fails only when Execute runs; MAUI's Command constructors
	/// throw ArgumentNullException at once.
	/// </summary>
	public Command(Action<object> execute) => _execute = execute;
	public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }
	public Command(Action<object> execute, Func<object, bool> canExecute) { _execute = execute; _canExecute = canExecute; }

	/// <summary>
	/// Nothing ever raises this here; MAUI's Command raises it from ChangeCanExecute, which this
	/// stub lacks.
	/// </summary>
	public event EventHandler CanExecuteChanged;
	public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
	public void Execute(object parameter) => _execute(parameter);
}

public sealed class Command<T> : ICommand
{
	readonly Action<T> _execute;
	public Command(Action<T> execute) => _execute = execute;
	public event EventHandler CanExecuteChanged;
	/// <summary>
	/// Always true here, where MAUI's Command&lt;T&gt; answers false for a parameter that is not a
	/// T.
	/// </summary>
	public bool CanExecute(object parameter) => true;
	/// <summary>
	/// A parameter that is not a T throws here, and so does null when T is a value type; MAUI's
	/// Command&lt;T&gt; skips such a parameter without running the action.
	/// </summary>
	public void Execute(object parameter) => _execute((T)parameter);
}

/// <summary>Text properties shared by the text controls.</summary>
internal static class TextProperties
{
	internal static BindableProperty Text<T>(BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
		=> BindableProperty.Create("Text", typeof(string), typeof(T), null, mode, propertyChanged: changed);
	internal static BindableProperty TextColor<T>() => BindableProperty.Create("TextColor", typeof(Color), typeof(T));
	internal static BindableProperty FontSize<T>() => BindableProperty.Create("FontSize", typeof(double), typeof(T), 14d);
	internal static BindableProperty FontFamily<T>() => BindableProperty.Create("FontFamily", typeof(string), typeof(T));
	internal static BindableProperty FontAttributes<T>() => BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(T));
}

public class Label : View
{
	public static readonly BindableProperty TextProperty = TextProperties.Text<Label>();
	public static readonly BindableProperty TextColorProperty = TextProperties.TextColor<Label>();
	public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize<Label>();
	public static readonly BindableProperty FontFamilyProperty = TextProperties.FontFamily<Label>();
	public static readonly BindableProperty FontAttributesProperty = TextProperties.FontAttributes<Label>();
	/// <summary>
	/// Setting this leaves Text in place, and setting Text leaves this; MAUI clears the other of
	/// the two when either is set to a non-null value.
	/// </summary>
	public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label),
		propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Swap(oldValue as Element, newValue as Element));
	public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label));
	public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label));
	public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
	public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1);
	public static readonly BindableProperty TextTypeProperty = BindableProperty.Create(nameof(TextType), typeof(TextType), typeof(Label));
	public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(Label));
	public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label));
	public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(Label));

	public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
	public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
	public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
	public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
	public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
	public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
	public TextType TextType { get => (TextType)GetValue(TextTypeProperty); set => SetValue(TextTypeProperty, value); }
	public double CharacterSpacing { get => (double)GetValue(CharacterSpacingProperty); set => SetValue(CharacterSpacingProperty, value); }
	public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
	public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }

	internal override IEnumerable<Element> LogicalChildren => FormattedText is { } text ? base.LogicalChildren.Append(text) : base.LogicalChildren;
}

public class FormattedString : Element
{
	readonly ElementCollection<Span> _spans;
	public FormattedString() => _spans = new ElementCollection<Span>(this);
	public IList<Span> Spans => _spans;
	internal override IEnumerable<Element> LogicalChildren => _spans;
	public override string ToString() => string.Concat(_spans.Select(s => s.Text));
}

public class Span : Element, IGestureRecognizers
{
	public static readonly BindableProperty TextProperty = TextProperties.Text<Span>();
	public static readonly BindableProperty TextColorProperty = TextProperties.TextColor<Span>();
	public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize<Span>();
	public static readonly BindableProperty FontFamilyProperty = TextProperties.FontFamily<Span>();
	public static readonly BindableProperty FontAttributesProperty = TextProperties.FontAttributes<Span>();
	public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(Span));

	ElementCollection<IGestureRecognizer> _gestureRecognizers;

	public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
	public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
	public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ??= new ElementCollection<IGestureRecognizer>(this);
	internal override IEnumerable<Element> LogicalChildren => _gestureRecognizers?.OfType<Element>() ?? [];
}

public class Button : View
{
	public static readonly BindableProperty TextProperty = TextProperties.Text<Button>();
	public static readonly BindableProperty TextColorProperty = TextProperties.TextColor<Button>();
	public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize<Button>();
	public static readonly BindableProperty FontFamilyProperty = TextProperties.FontFamily<Button>();
	public static readonly BindableProperty FontAttributesProperty = TextProperties.FontAttributes<Button>();
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));
	public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
	public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button));
	public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button));
	public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Button));
	public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Button));
	public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(Button));

	public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
	public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
	public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
	public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
	public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
	public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }

	public event EventHandler Clicked;

	/// <summary>The person taps the button: Clicked, then the command if it can run.</summary>
	public void SendClicked()
	{
		// MAUI also keeps a button disabled while its command cannot execute; here IsEnabled
		// ignores the command, whose CanExecute is checked only at the tap.
		if (!IsEnabled) return;
		// Clicked comes before the command here; MAUI runs the command first and raises Clicked
		// after it.
		Clicked?.Invoke(this, EventArgs.Empty);
		if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
	}
}

public class ImageButton : View
{
	public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton));
	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton));
	public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(ImageButton));
	public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(ImageButton));
	public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ImageButton));

	public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
	public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
	public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

	public event EventHandler Clicked;

	public void SendClicked()
	{
		if (!IsEnabled) return;
		// As with Button, MAUI runs the command before Clicked and disables the button while the
		// command cannot execute; here Clicked comes first and IsEnabled ignores the command.
		Clicked?.Invoke(this, EventArgs.Empty);
		if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
	}
}

public class TextChangedEventArgs : EventArgs
{
	public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
	public string OldTextValue { get; }
	public string NewTextValue { get; }
}

/// <summary>What Entry and Editor share: text typed by the person, TextChanged, keyboard and placeholder.</summary>
public abstract class InputView : View
{
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((InputView)bindable).TextChanged?.Invoke(bindable, new TextChangedEventArgs((string)oldValue, (string)newValue)));
	public static readonly BindableProperty TextColorProperty = TextProperties.TextColor<InputView>();
	public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize<InputView>();
	public static readonly BindableProperty FontFamilyProperty = TextProperties.FontFamily<InputView>();
	public static readonly BindableProperty FontAttributesProperty = TextProperties.FontAttributes<InputView>();
	public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView));
	public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView));
	public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);
	public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView));
	public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.Create(nameof(IsSpellCheckEnabled), typeof(bool), typeof(InputView), true);
	public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled), typeof(bool), typeof(InputView), true);
	public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(InputView));
	public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(InputView));
	public static readonly BindableProperty CursorPositionProperty = BindableProperty.Create(nameof(CursorPosition), typeof(int), typeof(InputView));
	public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(InputView));
	public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(InputView));

	public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
	public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
	public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
	public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
	public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
	public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
	public bool IsTextPredictionEnabled { get => (bool)GetValue(IsTextPredictionEnabledProperty); set => SetValue(IsTextPredictionEnabledProperty, value); }
	public double CharacterSpacing { get => (double)GetValue(CharacterSpacingProperty); set => SetValue(CharacterSpacingProperty, value); }
	public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
	public int CursorPosition { get => (int)GetValue(CursorPositionProperty); set => SetValue(CursorPositionProperty, value); }
	public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
	public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

	public event EventHandler<TextChangedEventArgs> TextChanged;
}

public class Entry : InputView
{
	public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry));
	public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(Entry));
	public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry));
	public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Create(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(Entry));

	public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
	public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
	public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
	public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }

	public event EventHandler Completed;

	/// <summary>The person pressed the keyboard's return key.</summary>
	public void SendCompleted()
	{
		// The event and the command run here even when IsEnabled is false; MAUI's Entry does
		// neither while disabled.
		Completed?.Invoke(this, EventArgs.Empty);
		// The command gets null in both calls; MAUI passes ReturnCommandParameter, which this stub
		// lacks.
		if (ReturnCommand?.CanExecute(null) == true) ReturnCommand.Execute(null);
	}
}

public class Editor : InputView
{
	public static readonly BindableProperty AutoSizeProperty = BindableProperty.Create(nameof(AutoSize), typeof(EditorAutoSizeOption), typeof(Editor));
	public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty); set => SetValue(AutoSizeProperty, value); }
	public event EventHandler Completed;
	/// <summary>
	/// Raised here even while disabled, where MAUI's Editor raises Completed only when IsEnabled is
	/// true.
	/// </summary>
	public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
}

public class ToggledEventArgs : EventArgs
{
	public ToggledEventArgs(bool value) => Value = value;
	public bool Value { get; }
}

public class Switch : View
{
	public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((Switch)bindable).Toggled?.Invoke(bindable, new ToggledEventArgs((bool)newValue)));
	public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(Switch));

	public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
	public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
	public event EventHandler<ToggledEventArgs> Toggled;
}

public class CheckedChangedEventArgs : EventArgs
{
	public CheckedChangedEventArgs(bool value) => Value = value;
	public bool Value { get; }
}

public class CheckBox : View
{
	public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).CheckedChanged?.Invoke(bindable, new CheckedChangedEventArgs((bool)newValue)));
	public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox));

	public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
	public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
}

public class RadioButton : View
{
	public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((RadioButton)bindable).CheckedWasChanged((bool)newValue));
	public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(object), typeof(RadioButton));
	public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(RadioButton));
	public static readonly BindableProperty GroupNameProperty = BindableProperty.Create(nameof(GroupName), typeof(string), typeof(RadioButton));
	public static readonly BindableProperty TextColorProperty = TextProperties.TextColor<RadioButton>();
	public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(RadioButton));

	public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
	public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
	public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
	public string GroupName { get => (string)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
	public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

	/// <summary>Checking one radio button unchecks the others of its group under the same parent.</summary>
	void CheckedWasChanged(bool value)
	{
		// Only siblings in the same Layout with an equal GroupName are unchecked; MAUI unchecks
		// every button of a named group under the same root, and groups unnamed buttons by parent.
		if (value && Parent is Layout layout)
			foreach (var other in layout.Children.OfType<RadioButton>())
				if (other != this && other.GroupName == GroupName) other.IsChecked = false;
		CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
	}
}

public class Picker : View
{
	public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker));
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker));
	/// <summary>
	/// An index outside the choices is kept as given, and SelectedItem becomes null; MAUI coerces
	/// it to lie between -1 and the last index.
	/// </summary>
	public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).IndexChanged());
	public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).ItemChanged());
	public static readonly BindableProperty TextColorProperty = TextProperties.TextColor<Picker>();
	public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize<Picker>();
	public static readonly BindableProperty FontFamilyProperty = TextProperties.FontFamily<Picker>();

	public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
	public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
	public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
	public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public IList<string> Items { get; } = new List<string>();
	/// <summary>
	/// Nothing reads this here; MAUI uses it to make the text shown for each ItemsSource item.
	/// </summary>
	public BindingBase ItemDisplayBinding { get; set; }

	public event EventHandler SelectedIndexChanged;

	IList Choices => ItemsSource ?? (IList)Items;

	void IndexChanged()
	{
		var list = Choices;
		var item = SelectedIndex >= 0 && SelectedIndex < list.Count ? list[SelectedIndex] : null;
		if (!Equals(SelectedItem, item)) SelectedItem = item;
		SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
	}

	void ItemChanged()
	{
		int index = SelectedItem == null ? -1 : Choices.IndexOf(SelectedItem);
		if (SelectedIndex != index) SelectedIndex = index;
	}
}

public class ValueChangedEventArgs : EventArgs
{
	public ValueChangedEventArgs(double newValue) => NewValue = newValue;
	public double NewValue { get; }
}

public class Slider : View
{
	/// <summary>
	/// Changing Minimum or Maximum leaves Value as it is here; MAUI clamps Value to the new range
	/// at once.
	/// </summary>
	public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(Slider), 0d);
	public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(Slider), 1d);
	public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0d, BindingMode.TwoWay,
		coerceValue: (bindable, value) => Math.Clamp((double)value, ((Slider)bindable).Minimum, ((Slider)bindable).Maximum),
		propertyChanged: (bindable, oldValue, newValue) => ((Slider)bindable).ValueChanged?.Invoke(bindable, new ValueChangedEventArgs((double)newValue)));
	public static readonly BindableProperty MinimumTrackColorProperty = BindableProperty.Create(nameof(MinimumTrackColor), typeof(Color), typeof(Slider));
	public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(Slider));

	public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
	public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
	public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
	public Color MinimumTrackColor { get => (Color)GetValue(MinimumTrackColorProperty); set => SetValue(MinimumTrackColorProperty, value); }
	public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
	public event EventHandler<ValueChangedEventArgs> ValueChanged;
	public event EventHandler DragCompleted;

	/// <summary>The person drags the thumb to value and lets go.</summary>
	public void SendDragged(double value)
	{
		Value = value;
		DragCompleted?.Invoke(this, EventArgs.Empty);
	}
}

public class ActivityIndicator : View
{
	public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));
	public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator));
	public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
	public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class ProgressBar : View
{
	public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d,
		coerceValue: (bindable, value) => Math.Clamp((double)value, 0d, 1d));
	public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBar));
	public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
	public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
}

public class Image : View
{
	public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
	public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image));

	public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
}

public abstract class ImageSource : Element
{
	public static ImageSource FromFile(string file) => new FileImageSource { File = file };
	public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
	public static implicit operator ImageSource(string source)
		=> Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
}

public class FileImageSource : ImageSource
{
	/// <summary>
	/// This is a plain property here, so changing it raises no PropertyChanged; MAUI's File is
	/// bindable.
	/// </summary>
	public string File { get; set; }
	public override string ToString() => File;
	public static implicit operator FileImageSource(string file) => new() { File = file };
}

public class UriImageSource : ImageSource
{
	/// <summary>
	/// This is a plain property here and nothing is fetched from it; MAUI's Uri is bindable, and
	/// the image is downloaded from it.
	/// </summary>
	public Uri Uri { get; set; }
	public override string ToString() => Uri?.ToString();
}

public class FontImageSource : ImageSource
{
	public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(FontImageSource));
	public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontImageSource));
	public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(FontImageSource), 30d);
	public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(FontImageSource));

	public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
	public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public override string ToString() => $"{FontFamily}:{Glyph}";
}

public class RefreshView : ContentView
{
	public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
		propertyChanged: (bindable, oldValue, newValue) => { if ((bool)newValue) ((RefreshView)bindable).Started(); });
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));
	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView));

	public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

	/// <summary>
	/// MAUI also raises a Refreshing event as refreshing starts, which this stub lacks.
	/// </summary>
	void Started()
	{
		if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
	}
}

public class GraphicsView : View
{
	public static readonly BindableProperty DrawableProperty = BindableProperty.Create(nameof(Drawable), typeof(IDrawable), typeof(GraphicsView));
	public IDrawable Drawable { get => (IDrawable)GetValue(DrawableProperty); set => SetValue(DrawableProperty, value); }
	/// <summary>
	/// Does nothing here, so Drawable.Draw is never called; in MAUI it makes the view draw itself
	/// again.
	/// </summary>
	public void Invalidate() { }
}
