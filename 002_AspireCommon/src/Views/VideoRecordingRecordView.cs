/*
 * Renders one video coaching result as a list row: a label built from named spans shows the
 * session name, a score, a per-category score breakdown and the recording time, beside a
 * vertical-ellipsis button and above a divider. The name, score and time come from bindings
 * against the BindingContext. The breakdown text is computed in OnPropertyChanged whenever the
 * BindingContext is replaced. Tapping the button flashes its background, opens an
 * ActionListPopupView built from ActionsList, and runs the chosen action with the bound result.
 * DateTimeToStringConverter formats the recording time, and WrittenSpeechRecordView reuses it.
 */
using System.Runtime.CompilerServices;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class VideoRecordingRecordView : ContentView
{
	readonly Label
		_SessionAndDate;

	readonly Border
		_MoreOptions;

	readonly BoxView
		_Divider;

	readonly Grid
		_ContentLayout;

	readonly FormattedString
		_SessionDate;

	readonly Span
		_Session,
		_Date,
		_Score,
		_ScoreBreakdown;

	/// <summary>
	/// Actions offered in the more-options pop-up. The list is handed to ActionListPopupView as it
	/// stands on each tap, so whoever sets it decides the menu entries; no change callback is
	/// registered.
	/// </summary>
	public static BindableProperty ActionsListProperty = BindableProperty.Create(
		propertyName: nameof(ActionsList),
		returnType: typeof(List<PopupAction>),
		declaringType: typeof(VideoRecordingRecordView),
		defaultValue: null,
		defaultBindingMode: BindingMode.TwoWay,
		propertyChanged: null
	);

	public List<PopupAction> ActionsList
	{
		get => (List<PopupAction>)GetValue(ActionsListProperty);
		set => SetValue(ActionsListProperty, value);
	}

	LanguageService Lang => LanguageService.Instance;

	public VideoRecordingRecordView()
	{
		// Create layout
		_SessionAndDate = new();

		_MoreOptions = UIUtils.AngularLookingIconButton(IconSet.fas_Ellipsis_Vertical, "SecondaryColor");

		_Divider = new()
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
				_SessionAndDate.Row(0).Column(0),
				_MoreOptions.Row(0).Column(1).Center(),
				_Divider.Row(1).Column(0).ColumnSpan(2)
			}
		};

		// Create the span group with named spans
		_SessionDate = new()
		{
			Spans =
			{
				(_Session = new()
				{
					FontFamily = "MuliSemiBold",
					FontSize = 16
				}),
				new()
				{
					Text = "\n"
				},
				new()
				{
					Text = "star",
					FontFamily = "FontAwesomeSolid",
					FontSize = 13
				},
				new()
				{
					Text = " "
				},
				(_Score = new()
				{
					FontFamily = "MuliRegular",
					FontSize = 13
				}),
				new()
				{
					Text = "\n"
				},
				(_ScoreBreakdown = new()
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

		// Binding paths resolve against the BindingContext that the spans inherit through the
		// label. _ScoreBreakdown gets no binding because its text is assembled in
		// OnPropertyChanged.
		_Session.SetBinding(Span.TextProperty, "SessionName");
		_Date.SetBinding(Span.TextProperty, "RecordedOn", converter: new DateTimeToStringConverter());
		_Score.SetBinding(Span.TextProperty, "Score");
		_SessionAndDate.FormattedText = _SessionDate;

		_MoreOptions.TapGesture(async() =>
		{
			// Copies the current background through its ARGB hex form so the flash can restore it
			// after animating to a half-transparent dark gray. The awaits run in sequence, so the
			// pop-up opens only after the flash ends.
			var cacheColor = Microsoft.Maui.Graphics.Color.FromArgb(_MoreOptions.BackgroundColor.ToArgbHex());
			await _MoreOptions.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
			await _MoreOptions.BackgroundColorTo(cacheColor);

			// The pop-up opens only for a VideoCoachingResult context; with any other context a
			// tap just flashes the button.
			if (BindingContext is VideoCoachingResult pr)
			{
				var popup = new ActionListPopupView(pr.SessionName, ActionsList);
				// The awaited result is cast with as, so a dismissed pop-up or a result that is
				// not a PopupAction gives null and nothing runs.
				var result = await Application.Current.MainPage.ShowPopupAsync(popup) as PopupAction;

				if (result != null)
				{
					// The selected action receives the whole bound result, not just the session
					// name used as the pop-up title.
					result.Action?.Invoke(BindingContext);
				}
			}
		});

		Content = _ContentLayout;
	}

	protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		base.OnPropertyChanged(propertyName);

		// The breakdown is not a binding, so it is rebuilt only when BindingContext itself is
		// replaced. If the new context is not a VideoCoachingResult, the previous breakdown text
		// stays.
		if (propertyName == BindingContextProperty.PropertyName && BindingContext is VideoCoachingResult coach)
		{
			// Each amount is a count times its constant, with a sign prefixed as text. For
			// example, 3 loud moments with a penalty constant of 2 give "-6".
			var timesSpokeTooLoudPts = $"-{coach.TimesSpokeTooLoud * VideoCoachingConsts.LOUD_PENALTY}";
			var timesSpokeTooLowPts = $"-{coach.TimesSpokeTooLow * VideoCoachingConsts.LOW_PENALTY}";
			var gazeAwayPts = $"-{coach.TimesGazeMovedAway * VideoCoachingConsts.GAZE_PENALTY}";
			var includedWordsReward = $"+{coach.IncludedWordCount * VideoCoachingConsts.INCLUSION_PTS}";
			var excludedWordsPenalty = $"-{coach.ExcludedWordCount * VideoCoachingConsts.EXCLUSION_PTS}";
			// Unlike the others, the WPM amount is all-or-nothing: the full constant when the flag
			// is set, otherwise 0, which is later printed as "-0".
			var wordPerMinutePts = coach.WpmPenaltyApplied ? VideoCoachingConsts.WPM_PENALTY : 0;
			// Clearing first keeps breakdowns from piling up across context changes. Each enabled
			// category then appends a localized heading plus tab-indented detail lines, in a fixed
			// order.
			_ScoreBreakdown.Text = "";

			if (coach.VolumeEnabled)
			{
				_ScoreBreakdown.Text += Lang["Volume Penalties"] + "\n";
				_ScoreBreakdown.Text += $"\t\t{timesSpokeTooLoudPts} ({coach.TimesSpokeTooLoud} * -{VideoCoachingConsts.LOUD_PENALTY} {Lang["Too Loud"]})\n";
				_ScoreBreakdown.Text += $"\t\t{timesSpokeTooLowPts} ({coach.TimesSpokeTooLow} * -{VideoCoachingConsts.LOW_PENALTY} {Lang["Too Soft"]})\n";
			}

			if (coach.GazeEnabled)
			{
				_ScoreBreakdown.Text += Lang["Gaze Away Penalty"] + "\n";
				_ScoreBreakdown.Text += $"\t\t{gazeAwayPts} ({coach.TimesGazeMovedAway} * -{VideoCoachingConsts.GAZE_PENALTY})\n";
			}

			if (coach.WpmEnabled)
			{
				_ScoreBreakdown.Text += Lang["Word Per Minute Penalty"] + "\n";
				_ScoreBreakdown.Text += $"\t\t{Lang["Expected"]} {coach.ExpectedWPM}\n";
				_ScoreBreakdown.Text += $"\t\t{Lang["Actual"]} {coach.WordPerMinute}\n";
				_ScoreBreakdown.Text += $"\t\t-{wordPerMinutePts}\n";
			}

			if (coach.InclusionEnabled)
			{
				_ScoreBreakdown.Text += Lang["Inclusion Words Reward"] + "\n";
				_ScoreBreakdown.Text += $"\t\t{includedWordsReward} ({coach.IncludedWordCount} * {VideoCoachingConsts.INCLUSION_PTS})\n";
			}

			if (coach.ExclusionEnabled)
			{
				_ScoreBreakdown.Text += Lang["Exclusion Words Penalty"] + "\n";
				// This last line adds no trailing newline, unlike the lines of the other
				// categories.
				_ScoreBreakdown.Text += $"\t\t{excludedWordsPenalty} ({coach.ExcludedWordCount} * -{VideoCoachingConsts.EXCLUSION_PTS})";
			}
		}
	}

	/// <summary>
	/// Performs the same flash, pop-up and action sequence as the tap handler registered in the
	/// constructor.
	/// </summary>
	async void OnActionsClicked()
	{
		var cacheColor = Microsoft.Maui.Graphics.Color.FromArgb(_MoreOptions.BackgroundColor.ToArgbHex());
		await _MoreOptions.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
		await _MoreOptions.BackgroundColorTo(cacheColor);

		if (BindingContext is VideoCoachingResult pr)
		{
			var popup = new ActionListPopupView(pr.SessionName, ActionsList);
			var result = await Application.Current.MainPage.ShowPopupAsync(popup) as PopupAction;

			if (result != null)
			{
				result.Action?.Invoke(BindingContext);
			}
		}
	}
}

public class DateTimeToStringConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// DateTime.MinValue is treated as no date. Like a null or non-DateTime value, it yields an
		// empty string.
		if (value is DateTime inputDate && inputDate != DateTime.MinValue)
		{
			// Formats with the current culture rather than the culture argument: abbreviated
			// month, day, four-digit year, and 12-hour time with its AM/PM designator.
			return inputDate.ToString("MMM d, yyyy h:mm tt");
		}

		return string.Empty;
	}

	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// Null becomes an empty string, which fails to parse. Any unparseable text returns null
		// rather than throwing.
		if (DateTime.TryParse(value?.ToString() ?? "", out var outputDateTime))
		{
			return outputDateTime;
		}

		return null;
	}
}
