/*
 * Renders one written speech as a list row: a label of at most three lines shows its name, its
 * content through FirstLineOfStringConverter and when it was added, beside a vertical-ellipsis
 * button and above a divider. All three spans are bound to the BindingContext, with the date going
 * through DateTimeToStringConverter. The ellipsis button flashes, opens an ActionListPopupView
 * built from ActionsList and runs the chosen action with the bound WrittenSpeech. A tap anywhere
 * on the row raises Clicked, and MoreOptionsVisible lets a host hide the button.
 */
using System.Runtime.CompilerServices;
using Aspire.Common.Models;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class WrittenSpeechRecordView : ContentView
{
	/// <summary>
	/// Raised with empty arguments by the whole-row tap gesture registered in the constructor.
	/// </summary>
	public event EventHandler? Clicked;

	readonly Label
		_SpeechInfoLabel;

	readonly Border
		_MoreOptions;

	readonly BoxView
		_Divider;

	readonly Grid
		_ContentLayout;

	readonly FormattedString
		_SpeechInfo;

	readonly Span
		_Name,
		_Date,
		_FirstLineOfSpeech;

	/// <summary>
	/// Actions listed in the more-options pop-up, passed to ActionListPopupView as they stand at
	/// tap time; no change callback is registered.
	/// </summary>
	public static BindableProperty ActionsListProperty = BindableProperty.Create(
		propertyName: nameof(ActionsList),
		returnType: typeof(List<PopupAction>),
		declaringType: typeof(WrittenSpeechRecordView),
		defaultValue: null,
		defaultBindingMode: BindingMode.TwoWay,
		propertyChanged: null
	);

	public List<PopupAction> ActionsList
	{
		get => (List<PopupAction>)GetValue(ActionsListProperty);
		set => SetValue(ActionsListProperty, value);
	}

	/// <summary>
	/// Defaults to true, matching the button's initial visibility, because OnPropertyChanged copies
	/// the value only when the property changes.
	/// </summary>
	public static BindableProperty MoreOptionsVisibleProperty = BindableProperty.Create(
		propertyName: nameof(MoreOptionsVisible),
		returnType: typeof(bool),
		declaringType: typeof(WrittenSpeechRecordView),
		defaultValue: true,
		defaultBindingMode: BindingMode.TwoWay,
		propertyChanged: null
	);

	public bool MoreOptionsVisible
	{
		get => (bool)GetValue(MoreOptionsVisibleProperty);
		set => SetValue(MoreOptionsVisibleProperty, value);
	}

	public WrittenSpeechRecordView()
	{
		// Create layout
		_SpeechInfoLabel = new()
		{
			MaxLines = 3
		};

		_MoreOptions = UIUtils.AngularLookingIconButton(IconSet.fas_Ellipsis_Vertical, "SecondaryColor");

		_Divider = new BoxView()
		{
			HeightRequest = 1,
			Color = ColorUtils.AppColor("SecondaryColor")
		};

		// Create grid
		_ContentLayout = new()
		{
			Padding = new(8, 4, 8, 0),
			ColumnDefinitions = Columns.Define(Star, Auto),
			RowDefinitions = Rows.Define(Star, Auto),
			RowSpacing = 4,
			ColumnSpacing = 4,
			Children =
			{
				_SpeechInfoLabel.Row(0).Column(0),
				_MoreOptions.Row(0).Column(1).Center(),
				_Divider.Row(1).Column(0).ColumnSpan(2)
			}
		};

		// Create the span group with named spans
		_SpeechInfo = new()
		{
			Spans =
			{
				(_Name = new()
				{
					FontFamily = "MuliSemiBold",
					FontSize = 16
				}),
				new()
				{
					Text = "\n"
				},
				(_FirstLineOfSpeech = new()
				{
					FontFamily = "MuliRegular",
					FontSize = 13
				}),
				new()
				{
					Text = "\n"
				},
				(_Date = new()
				{
					FontFamily = "MuliRegularItalic",
					FontSize = 13
				})
			}
		};

		_Name.SetBinding(Span.TextProperty, "Name");
		_Date.SetBinding(Span.TextProperty, "AddedOn", converter: new DateTimeToStringConverter());
		// The label's MaxLines of 3 matches the three text spans separated by two newlines. The
		// Content text passes through FirstLineOfStringConverter before it is shown.
		_FirstLineOfSpeech.SetBinding(Span.TextProperty, "Content", converter: new FirstLineOfStringConverter());
		_SpeechInfoLabel.FormattedText = _SpeechInfo;

		_MoreOptions.TapGesture(async () =>
		{
			var cacheColor = Microsoft.Maui.Graphics.Color.FromArgb(_MoreOptions.BackgroundColor.ToArgbHex());
			await _MoreOptions.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
			await _MoreOptions.BackgroundColorTo(cacheColor);

			// Only a WrittenSpeech context opens the pop-up, titled with the speech's name. The
			// chosen action, if any, receives that bound speech.
			if (BindingContext is WrittenSpeech pr)
			{
				var popup = new ActionListPopupView(pr.Name, ActionsList);
				var result = await Application.Current.MainPage.ShowPopupAsync(popup) as PopupAction;

				if (result != null)
				{
					result.Action?.Invoke(BindingContext);
				}
			}
		});

		// Registered on the view itself, so a tap anywhere on the row raises Clicked.
		this.TapGesture(() => Clicked?.Invoke(this, EventArgs.Empty));
		Content = _ContentLayout;
	}

	protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		base.OnPropertyChanged(propertyName);
		// Keeps the button's IsVisible in step with the bindable property whenever a host or
		// binding sets it.
		if (propertyName == MoreOptionsVisibleProperty.PropertyName)
			_MoreOptions.IsVisible = MoreOptionsVisible;
	}

	/// <summary>
	/// Performs the same flash, pop-up and action sequence as the ellipsis tap handler in the
	/// constructor.
	/// </summary>
	async void OnActionsClicked()
	{
		var cacheColor = Microsoft.Maui.Graphics.Color.FromArgb(_MoreOptions.BackgroundColor.ToArgbHex());
		await _MoreOptions.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
		await _MoreOptions.BackgroundColorTo(cacheColor);

		if (BindingContext is WrittenSpeech pr)
		{
			var popup = new ActionListPopupView(pr.Name, ActionsList);
			var result = await Application.Current.MainPage.ShowPopupAsync(popup) as PopupAction;

			if (result != null)
			{
				result.Action?.Invoke(BindingContext);
			}
		}
	}

	/// <summary>
	/// Raises Clicked the same way the whole-row tap gesture does.
	/// </summary>
	void View_Clicked() => Clicked?.Invoke(this, EventArgs.Empty);
}
