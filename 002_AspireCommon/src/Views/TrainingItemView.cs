/*
 * Builds a tappable card for one TrainingItem: a 64-wide image column beside a stack of title, due
 * text, progress bar and status. Both bindable properties call Update on change, which copies the
 * item's fields onto the fixed child controls. With no item, Update returns at once, so the card
 * keeps what it last showed. Tapping raises CardTapped with the current item, which may be null.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

/// <summary>A search-result card for one training item: image, title, due text, progress and status.</summary>
public class TrainingItemView : ContentView
{
    public static readonly BindableProperty TrainingItemProperty =
        BindableProperty.Create(nameof(TrainingItem), typeof(TrainingItem), typeof(TrainingItemView), null,
            propertyChanged: (bindable, _, _) => ((TrainingItemView)bindable).Update());

    public static readonly BindableProperty ContentColorProperty =
        BindableProperty.Create(nameof(ContentColor), typeof(Color), typeof(TrainingItemView), Colors.Black,
            propertyChanged: (bindable, _, _) => ((TrainingItemView)bindable).Update());

    public TrainingItem? TrainingItem { get => (TrainingItem?)GetValue(TrainingItemProperty); set => SetValue(TrainingItemProperty, value); }
    public Color ContentColor { get => (Color)GetValue(ContentColorProperty); set => SetValue(ContentColorProperty, value); }

    public event Action<TrainingItem?> CardTapped;

    private readonly Border _Card;
    private readonly Image _Image;
    private readonly Label _Title;
    private readonly Label _DueText;
    private readonly Label _Status;
    private readonly ProgressBar _Progress;

    public TrainingItemView()
    {
        _Image = new Image { Aspect = Aspect.AspectFill, WidthRequest = 64, HeightRequest = 64 };
        // The title is parsed as HTML, and MaxLines cuts long titles at two lines.
        _Title = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, MaxLines = 2, TextType = TextType.Html };
        _DueText = new Label { FontSize = 12 };
        _Status = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        _Progress = new ProgressBar { HeightRequest = 4 };

        _Card = new Border
        {
            Padding = 12,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("CardCornerRadius") },
            BackgroundColor = Colors.Transparent,
            Content = new Grid
            {
                ColumnDefinitions = Columns.Define(64, Star),
                ColumnSpacing = 12,
                Children =
                {
                    _Image.Column(0).CenterVertical(),
                    new VerticalStackLayout { Spacing = 4, Children = { _Title, _DueText, _Progress, _Status } }.Column(1)
                }
            }
        };
        // TrainingItem is read at tap time, not when the handler is set, so the event always
        // carries the item bound at that moment.
        _Card.TapGesture(() => CardTapped?.Invoke(TrainingItem));
        Content = _Card;
    }

    private void Update()
    {
        var item = TrainingItem;
        if (item is null)
            return;
        _Image.Source = item.ImageUrl;
        _Title.Text = item.Title;
        _Title.TextColor = ContentColor;
        // The due text is emptied as well as hidden when there is no date alert, so it never keeps
        // the previous item's text.
        _DueText.Text = item.ShouldShowDateAlert ? item.IsPastDueText : "";
        _DueText.IsVisible = item.ShouldShowDateAlert;
        // Red overrides ContentColor whenever the item is past due, even while the due text is
        // hidden.
        _DueText.TextColor = item.IsPastDue ? Colors.Red : ContentColor;
        _Progress.IsVisible = item.ShowProgress;
        _Progress.Progress = item.CompletionProgress;
        _Progress.ProgressColor = item.CompletionStatusColor;
        _Status.Text = item.CompletionStatusText;
        // The status ignores ContentColor: it is red when past due, otherwise the item's own
        // completion colour.
        _Status.TextColor = item.IsPastDue ? Colors.Red : item.CompletionStatusColor;
    }
}
