/*
 * Wraps a single-line Entry or a multi-line Editor in a bordered or underlined layout, with a
 * floating placeholder label, a clear button and an optional status row under the input. Each
 * bindable property is copied onto the inner controls in OnPropertyChanged. Text flows both ways:
 * the active control's TextChanged writes Text, and a Text change writes back to both controls.
 * Focus and text handlers are attached on Loaded and detached on Unloaded, together with a
 * messenger registration that reapplies colors on "theme-changed" messages. The placeholder
 * position is recomputed after a short delay on load, focus, unfocus and text changes.
 */
using System.Runtime.CompilerServices;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

public class StyledEntry : ContentView
{
	/// <summary>
	/// Raised for both focus and unfocus of the inner control, with that control as sender.
	/// </summary>
	public event EventHandler<FocusEventArgs>? FocusChanged;
	/// <summary>
	/// Forwarded only from whichever inner control is currently shown.
	/// </summary>
	public event EventHandler<TextChangedEventArgs>? TextChanged;
	/// <summary>
	/// Raised only when the clear button empties a control that is not read-only.
	/// </summary>
	public event EventHandler? TextHardReset;
	/// <summary>
	/// Default_Font_Size is the resting placeholder and input size; Minified_Font_Size is used for
	/// the floated placeholder and the status label.
	/// </summary>
	const int Default_Font_Size = 16;
	const int Minified_Font_Size = 12;

	readonly Grid gridContent;

	readonly Border borderContainer;
	readonly Label labelPlaceholder;
	readonly Grid inputHolder;
	readonly Entry entryText;
	readonly Editor editor;

	readonly HorizontalStackLayout layoutStatus;
	readonly IconImage iconStatus;
	readonly Label labelStatus;

	readonly IconImage clearText;

	/// <summary>
	/// Underline used by the CaldanexModern style; it is rebuilt with the new color whenever a
	/// non-null BorderColor is set.
	/// </summary>
	View _HorizontalLine = UIUtils.HorizontalLine(Colors.White);
	/// <summary>
	/// Holds the caller's text color while read-only mode forces white text, so it can be restored
	/// when read-only is cleared.
	/// </summary>
	Color? _TextColorCached;

	/// <summary>
	/// When true, the placeholder stays floated above the input even while Text is empty.
	/// </summary>
	public static readonly BindableProperty ForceAlwaysTopPlaceholderProperty = BindableProperty.Create(nameof(ForceAlwaysTopPlaceholder), typeof(bool), typeof(StyledEntry), null, BindingMode.TwoWay);
	public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(StyledEntry), string.Empty, BindingMode.TwoWay);
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(StyledEntry), string.Empty, BindingMode.TwoWay);
	public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(StyledEntry), null, BindingMode.TwoWay);
	public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(StyledEntry), Keyboard.Default, BindingMode.TwoWay);
	public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(StyledEntry), false, BindingMode.TwoWay);
	public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled), typeof(bool), typeof(StyledEntry), true, BindingMode.TwoWay);
	public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.Create(nameof(IsSpellCheckEnabled), typeof(bool), typeof(StyledEntry), true, BindingMode.TwoWay);
	public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(StyledEntry), false, BindingMode.TwoWay);
	public static readonly BindableProperty IsMultiLineProperty = BindableProperty.Create(nameof(IsMultiLine), typeof(bool), typeof(StyledEntry), false, BindingMode.TwoWay);
	public static readonly BindableProperty TextAlignmentProperty = BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(StyledEntry), TextAlignment.Start, BindingMode.TwoWay);

	public static readonly BindableProperty InputStyleProperty = BindableProperty.Create(nameof(InputStyle), typeof(InputStyle), typeof(StyledEntry), Components.InputStyle.Default, BindingMode.TwoWay);
	public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(StyledEntry), null, BindingMode.TwoWay);
	public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(StyledEntry), null, BindingMode.TwoWay);

	public bool ForceAlwaysTopPlaceholder
	{
		get => (bool)GetValue(ForceAlwaysTopPlaceholderProperty);
		set => SetValue(ForceAlwaysTopPlaceholderProperty, value);
	}

	public string Placeholder
	{
		get => (string)GetValue(PlaceholderProperty);
		set => SetValue(PlaceholderProperty, value);
	}

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public Color? TextColor
	{
		get => (Color?)GetValue(TextColorProperty);
		set => SetValue(TextColorProperty, value);
	}

	public Keyboard Keyboard
	{
		get => (Keyboard)GetValue(KeyboardProperty);
		set => SetValue(KeyboardProperty, value);
	}

	public bool IsPassword
	{
		get => (bool)GetValue(IsPasswordProperty);
		set => SetValue(IsPasswordProperty, value);
	}

	public bool IsTextPredictionEnabled
	{
		get => (bool)GetValue(IsTextPredictionEnabledProperty);
		set => SetValue(IsTextPredictionEnabledProperty, value);
	}

	public bool IsSpellCheckEnabled
	{
		get => (bool)GetValue(IsSpellCheckEnabledProperty);
		set => SetValue(IsSpellCheckEnabledProperty, value);
	}

	public bool IsReadOnly
	{
		get => (bool)GetValue(IsReadOnlyProperty);
		set => SetValue(IsReadOnlyProperty, value);
	}

	public bool IsMultiLine
	{
		get => (bool)GetValue(IsMultiLineProperty);
		set => SetValue(IsMultiLineProperty, value);
	}

	public TextAlignment TextAlignment
	{
		get => (TextAlignment)GetValue(TextAlignmentProperty);
		set => SetValue(TextAlignmentProperty, value);
	}

	public InputStyle InputStyle
	{
		get => (InputStyle)GetValue(InputStyleProperty);
		set => SetValue(InputStyleProperty, value);
	}

	public Color? BorderColor
	{
		get => (Color?)GetValue(BorderColorProperty);
		set => SetValue(BorderColorProperty, value);
	}

	public Color? PlaceholderColor
	{
		get => (Color?)GetValue(PlaceholderColorProperty);
		set => SetValue(PlaceholderColorProperty, value);
	}

	/// <summary>
	/// Both controls are checked because only one of them is in the layout at a time, depending on
	/// IsMultiLine.
	/// </summary>
	public bool EntryFocused => entryText.IsFocused || editor.IsFocused;
	/// <summary>
	/// Focuses the visible control and shows its keyboard; because the method is async void, any
	/// exception is logged here rather than passed to the caller.
	/// </summary>
	public async void FocusEntry()
	{
		try
		{
			if (editor == null || entryText == null)
				return;

			if (IsMultiLine)
			{
				editor.Focus();
				await editor.ShowKeyboardAsync();
			}
			else
			{
				entryText.Focus();
				await entryText.ShowKeyboardAsync();
			}
		}
		catch (Exception ex)
		{
            AppLogger.LogInformation("LogToCloud", "FocusEntry", $"INFORMATIONAL CAUGHT EXCEPTION >> {ex} <<");
        }
	}

	public async void UnfocusEntry()
	{
		try
		{
			if (editor == null || entryText == null)
				return;

			if (IsMultiLine)
			{
				editor.Unfocus();
				await editor.HideKeyboardAsync();
			}
			else
			{
				entryText.Unfocus();
				await entryText.HideKeyboardAsync();
			}
		}
        catch (Exception ex)
        {
			AppLogger.LogInformation("LogToCloud", "UnfocusEntry", $"INFORMATIONAL CAUGHT EXCEPTION >>> {ex} <<<");
		}
	}

	/// <summary>
	/// Accepts positions from 0 to Text.Length inclusive, so for "abc" the values 0 through 3 move
	/// the cursor and 4 is ignored.
	/// </summary>
	public void MoveCursorTo(int location)
	{
		if (location < 0 || location > Text.Length)
			return;

		if (IsMultiLine)
			editor.CursorPosition = location;
		else
			entryText.CursorPosition = location;
	}

	/// <summary>
	/// Removing the status row first keeps it from being added twice. A null color leaves the
	/// previous stroke and status colors in place, and an empty status updates the icon but leaves
	/// the row hidden.
	/// </summary>
	public void SetStatus(
        IconSet statusIcon = IconSet.fasl_Question,
        string status = "",
        Color? statusColor = null
    )
	{
		gridContent.Remove(layoutStatus);
		iconStatus.Icon = statusIcon;

		if (statusColor != null)
		{
			borderContainer.Stroke = statusColor;
			iconStatus.IconColor = statusColor;
			labelStatus.TextColor = statusColor;
		}

		if (!string.IsNullOrEmpty(status))
		{
			labelStatus.Text = status;
			gridContent.Children.Add(
                layoutStatus.Row(1)
            );
		}

		// In multi-line mode the status row can change the border height, which the floated
		// placeholder offset depends on.
		if (IsMultiLine)
			MovePlaceholder();
	}

	/// <summary>
	/// Restores the theme stroke color rather than BorderColor, and keeps the last status text and
	/// icon for the next SetStatus call.
	/// </summary>
	public void ResetStatus()
	{
		borderContainer.Stroke = ColorUtils.AppColor("TextColor");
		gridContent.Children.Remove(layoutStatus);
	}

	public StyledEntry(double heightRequest = -1)
	{
		// Row 0 holds the input and placeholder; the Auto row 1 is taken only by the status row.
		gridContent = new Grid
		{
			Padding = new Thickness(0, 4, 0, 4),
			RowDefinitions = Rows.Define(
                Star,
                Auto
            )
		};

		borderContainer = new Border
		{
			ZIndex = 0,
			Padding = 0,
			Stroke = ColorUtils.AppColor("TextColor"),
			StrokeShape = new RoundRectangle
			{
				CornerRadius = RUtils.GetInt("TextInputCornerRadius")
			}
		};

		labelPlaceholder = new Label
		{
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(12, 0, 12, 0),
			FontSize = Default_Font_Size,
			MaxLines = 1,
			ZIndex = 1,
		};

		inputHolder = new Grid { Margin = new Thickness(8, 0, 8, 0) };

		entryText = new Entry { FontSize = Default_Font_Size };
		editor = new Editor { FontSize = Default_Font_Size, AutoSize = EditorAutoSizeOption.TextChanges };

		layoutStatus = new HorizontalStackLayout { Margin = new Thickness(8,0,8,0), Spacing = 8 };

		iconStatus = new IconImage
		{
			IconSize = 14,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};

		labelStatus = new Label
		{
			FontSize = Minified_Font_Size,
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Center
		};

		clearText = new IconImage
		{
			Icon = IconSet.fas_Xmark,
			IconSize = 32,
			ZIndex = 2,
		};

		// A value of -1 leaves sizing to layout; otherwise the border gets 55 percent of the
		// height, so 100 gives a border of 55.
		if (heightRequest > -1)
		{
			HeightRequest = heightRequest;
			gridContent.HeightRequest = heightRequest;
			borderContainer.HeightRequest = heightRequest * .55;
		}

		labelPlaceholder.TapGesture(() => { OnPlaceholderTapped(); });
		clearText.TapGesture(() => { OnClearTextTapped(); });

		// PlaceEntry runs first so inputHolder already contains its control when ApplyInputStyle
		// places it in the grid.
		PlaceEntry();
		ApplyInputStyle();

		layoutStatus.Add(iconStatus);
		layoutStatus.Add(labelStatus);

		Content = gridContent;

		// Handlers are attached on Loaded and removed on Unloaded, so a view that leaves and
		// re-enters the tree is wired exactly once each time.
		Loaded += OnEntryLoaded;
		Unloaded += OnEntryUnloaded;
	}

	void OnEntryLoaded(object? sender, EventArgs e)
	{
		entryText.TextChanged += OnTextChanged;
		entryText.Focused += OnTextFocused;
		entryText.Unfocused += OnTextUnfocused;

		editor.TextChanged += OnTextChanged;
		editor.Focused += OnTextFocused;
		editor.Unfocused += OnTextUnfocused;

		// Sizes and colors are applied here rather than in the constructor, because
		// MovePlaceholder reads measured heights and the theme colors can change while the view is
		// unloaded.
		MovePlaceholder();
		IsReadOnlyToggled();

		ApplyColoring();
		ApplyInputColoring();
		ApplyBorderColoring();

		RegisterListeners();
	}

	void OnEntryUnloaded(object? sender, EventArgs e)
	{
		entryText.TextChanged -= OnTextChanged;
		entryText.Focused -= OnTextFocused;
		entryText.Unfocused -= OnTextUnfocused;

		editor.TextChanged -= OnTextChanged;
		editor.Focused -= OnTextFocused;
		editor.Unfocused -= OnTextUnfocused;

		AppMessagingService.Unregister(this);
	}

	void RegisterListeners()
	{
		// Loaded can fire more than once, so registration is skipped when this instance is already
		// registered for TalrarelAppMessage on the default messenger.
		if (WeakReferenceMessenger.Default.IsRegistered<TalrarelAppMessage>(this))
            return;

		AppMessagingService.Register(this, (_ , message) =>
		{
			if (editor == null || entryText == null)
				return;

			TalrarelMessage msg = message.Value;

			switch(msg?.MessageType)
			{
				case "theme-changed":
					IsReadOnlyToggled();
					ApplyColoring();
					ApplyInputColoring();
					ApplyBorderColoring();
					break;
			}
		});
	}

	void OnTextChanged(object? sender, TextChangedEventArgs e)
	{
		// Both controls share this handler; events from the hidden one are dropped, including the
		// echo caused when the Text setter writes the new value into it.
		if (sender != (IsMultiLine ? (View)editor : entryText))
			return;

		MovePlaceholder();
		// The clear button is removed and then re-added only for non-empty text, so it appears at
		// most once.
		inputHolder.Remove(clearText);

		if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 0)
			inputHolder.Add(
				clearText.End().CenterVertical().Margin(new Thickness(0, 0, 4, 0))
            );

		// Setting Text runs OnPropertyChanged, which copies the value into both inner controls.
		Text = e.NewTextValue;
		TextChanged?.Invoke(sender, e);
	}

	void OnTextFocused(object? sender, FocusEventArgs e)
	{
		FocusChanged?.Invoke(sender, e);
		MovePlaceholder();

		// The add is skipped when the clear button is already present, since a Grid would
		// otherwise hold it twice.
		bool isMissing = !inputHolder.Contains(clearText);

		if (!string.IsNullOrEmpty(entryText.Text) && isMissing)
			inputHolder.Add(
				clearText.End().CenterVertical().Margin(new Thickness(0, 0, 4, 0))
            );
	}

	/// <summary>
	/// The clear button is shown only while the input has focus.
	/// </summary>
	void OnTextUnfocused(object? sender, FocusEventArgs e)
	{
		FocusChanged?.Invoke(sender, e);
		MovePlaceholder();
		inputHolder.Remove(clearText);
	}

	protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
	{
		base.OnPropertyChanged(propertyName);

		// Property changes can arrive before the constructor has created the inner controls; those
		// are ignored. Each branch below returns, so only one applies per change.
		if (entryText == null || editor == null)
			return;

		if(propertyName == PlaceholderProperty.PropertyName)
		{
			// Centered text uses the controls' own placeholders instead of the floating label.
			if (TextAlignment == TextAlignment.Center)
			{
				editor.Placeholder = Placeholder;
				entryText.Placeholder = Placeholder;
			}
			else
			{
				labelPlaceholder.Text = Placeholder;
			}
			return;
		}

		if(propertyName == TextProperty.PropertyName)
		{
			// Both controls get the text so that switching IsMultiLine keeps what was typed.
			entryText.Text = Text;
			editor.Text = Text;

			AdjustPlaceholderStyle();

			return;
		}

		if (propertyName == TextColorProperty.PropertyName &&
            TextColor != null && TextColorProperty.DeclaringType == typeof(StyledEntry))
		{
			// While read-only the cache is cleared, so leaving read-only mode does not bring back
			// the forced white.
			_TextColorCached = IsReadOnly ? null : TextColor;
			ApplyInputColoring();
			return;
		}

		if(propertyName == KeyboardProperty.PropertyName)
		{
			entryText.Keyboard = Keyboard;
			return;
		}

		if(propertyName == IsPasswordProperty.PropertyName)
		{
			entryText.IsPassword = IsPassword;
			return;
		}

		if(propertyName == IsTextPredictionEnabledProperty.PropertyName)
		{
			entryText.IsTextPredictionEnabled = IsTextPredictionEnabled;
			return;
		}

		// Toggling changes TextColor and the background, so input colors are reapplied afterward.
		if (propertyName == IsReadOnlyProperty.PropertyName)
		{
			IsReadOnlyToggled();
			ApplyInputColoring();
			return;
		}

		if (propertyName == IsSpellCheckEnabledProperty.PropertyName)
		{
			entryText.IsSpellCheckEnabled = IsSpellCheckEnabled;
			return;
		}

		if(propertyName == IsMultiLineProperty.PropertyName)
		{
			PlaceEntry();
			return;
		}

		if(propertyName == TextAlignmentProperty.PropertyName)
		{
			entryText.HorizontalTextAlignment = TextAlignment;
			editor.HorizontalTextAlignment = TextAlignment;
            return;
		}

		if(propertyName == InputStyleProperty.PropertyName)
		{
			ApplyInputStyle();
			return;
		}

		// A null BorderColor is ignored here; the theme color applies only through
		// ApplyBorderColoring.
		if(propertyName == BorderColorProperty.PropertyName && BorderColor != null)
		{
			_HorizontalLine = UIUtils.HorizontalLine(BorderColor);

			ApplyInputStyle();
			ApplyBorderColoring();
			return;
		}

		if(propertyName == PlaceholderColorProperty.PropertyName && PlaceholderColor != null)
		{
			ApplyColoring();
		}
	}

	// Helper subroutines
	void ApplyColoring()
	{
		if(PlaceholderColor != null)
		{
			entryText.PlaceholderColor = PlaceholderColor;
			editor.PlaceholderColor = PlaceholderColor;
			labelPlaceholder.TextColor = PlaceholderColor;
			return;
		}

		entryText.PlaceholderColor = ColorUtils.AppColor("TextColor");
		editor.PlaceholderColor = ColorUtils.AppColor("TextColor");
	}

	void ApplyInputColoring()
	{
		if(TextColor != null)
		{
			entryText.TextColor = TextColor;
			editor.TextColor = TextColor;

			clearText.IconColor = TextColor;
			return;
		}

		entryText.TextColor = ColorUtils.AppColor("TextColor");
		editor.TextColor = ColorUtils.AppColor("TextColor");

		clearText.IconColor = ColorUtils.AppColor("TextColor");
	}

	void ApplyBorderColoring()
	{
		if(BorderColor != null)
		{
			borderContainer.Stroke = BorderColor;
			return;
		}

		borderContainer.Stroke = ColorUtils.AppColor("TextColor");
	}

	/// <summary>
	/// Clearing the grid also removes a status row added by SetStatus, which has to be shown again
	/// afterward. Default puts the input inside the border; CaldanexModern drops the border and
	/// draws the underline at the bottom of row 0.
	/// </summary>
	void ApplyInputStyle()
	{
		gridContent.Clear();

		switch (InputStyle)
		{
			case Components.InputStyle.Default:
				borderContainer.Content = inputHolder;
				gridContent.Children.Add(borderContainer.Row(0).ZIndex(0));
				gridContent.Children.Add(labelPlaceholder.Row(0).ZIndex(1));
				break;

			case Components.InputStyle.CaldanexModern:
				gridContent.Children.Add(inputHolder.Row(0).CenterVertical().ZIndex(0));
				gridContent.Children.Add(_HorizontalLine.Row(0).Bottom().ZIndex(0));
				gridContent.Children.Add(labelPlaceholder.Row(0).ZIndex(1));
				break;
		}
	}

	/// <summary>
	/// Both controls are removed first so that only the one matching IsMultiLine remains.
	/// </summary>
	void PlaceEntry()
	{
		inputHolder.Remove(entryText);
		inputHolder.Remove(editor);

		if (IsMultiLine)
			inputHolder.Add(editor);
		else
			inputHolder.Add(entryText);
	}

	void IsReadOnlyToggled()
	{
		// Setting TextColor here goes through OnPropertyChanged, which clears the cache while
		// read-only; the explicit reset below also covers the case where that change raises no
		// event.
		if (IsReadOnly)
		{
			borderContainer.BackgroundColor = Color.FromRgb(54, 54, 56);

			TextColor = Colors.White;
			_TextColorCached = null;

			inputHolder.Remove(clearText);
			// Focus and the keyboard are dropped so a read-only field is never left in an editing
			// state.
			UnfocusEntry();
		}
		else
		{
			borderContainer.BackgroundColor = Colors.Transparent;

			// The cached value can be null; then OnPropertyChanged skips caching and
			// ApplyInputColoring falls back to the theme color.
			TextColor = _TextColorCached;
		}

		AdjustPlaceholderStyle();

		entryText.IsReadOnly = IsReadOnly;
		editor.IsReadOnly = IsReadOnly;
	}

	void AdjustPlaceholderStyle()
	{
		// A read-only field with empty or whitespace-only text gets a white placeholder; in every
		// other case the placeholder uses PlaceholderColor or the theme color.
		bool isEmpty = string.IsNullOrWhiteSpace(entryText.Text);

		if (isEmpty && IsReadOnly)
		{
			labelPlaceholder.TextColor = Colors.White;
			return;
		}

		labelPlaceholder.TextColor = PlaceholderColor ?? ColorUtils.AppColor("TextColor");
	}

	private async void MovePlaceholder()
	{
		// The delay lets layout settle so the border and label heights read below reflect the
		// current state.
		await Task.Delay(250);

		int yValue = 0;
		int fontSize = Default_Font_Size;
		FontAttributes attribute = FontAttributes.None;

		bool isEmpty = string.IsNullOrWhiteSpace(Text);

		// The label floats whenever there is text, in multi-line mode, or when forced. With a
		// border height of 50 and a label height of 20 it moves to -(25 + 10) = -35.
		if (!isEmpty || IsMultiLine || ForceAlwaysTopPlaceholder)
		{
			yValue = (int)(borderContainer.Height / 2) + (int)(labelPlaceholder.Height / 2);
			yValue = -yValue;

			fontSize = Minified_Font_Size;
            attribute = FontAttributes.Bold;
        }

		// The 100 ms animation is not awaited, so the font change takes effect while the label is
		// still moving.
		labelPlaceholder.TranslateTo(0, yValue, 100, Easing.Linear);

		labelPlaceholder.FontSize = fontSize;
		labelPlaceholder.FontAttributes = attribute;
	}

	/// <summary>
	/// Tapping the floating label passes focus to whichever control is shown, since the label sits
	/// above it and would otherwise absorb the tap.
	/// </summary>
	void OnPlaceholderTapped()
	{
		if (IsMultiLine)
            editor.Focus();
		else
			entryText.Focus();
    }

	void OnClearTextTapped()
	{
		if (IsReadOnly)
			return;

		// Clearing Text empties both controls through OnPropertyChanged, and the active control's
		// TextChanged then raises this view's TextChanged before TextHardReset.
		Text = "";
		TextHardReset?.Invoke(this, new EventArgs());
		inputHolder.Remove(clearText);
    }
}
