/*
 * Shows one event as a tappable card with a calendar icon, the event name, its start day and time,
 * and a right chevron. Field initializers build the controls and the constructor arranges them.
 * After that, three bindable properties drive the card only through OnPropertyChanged: the event
 * fills the two labels, ContentColor tints both icons and both labels, and CardColor paints the
 * rounded container. A tap scales the view down and back, then raises Clicked.
 */
using System.Runtime.CompilerServices;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Views;
public class PickEventCardView : ContentView
{
    /// <summary>
    /// Registered under the name "PickEventProperty" rather than "PickEvent"; OnPropertyChanged
    /// compares against this registered name, which is the name SetValue reports.
    /// </summary>
    public static readonly BindableProperty PickEventProperty = BindableProperty.Create(
        propertyName: "PickEventProperty",
        returnType: typeof(PickEvent),
        declaringType: typeof(PickEventCardView),
        defaultValue: default(PickEvent),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));

    /// <summary>
    /// Null by default, so the icons and labels keep their own colours until a value is set.
    /// </summary>
    public static readonly BindableProperty ContentColorProperty = BindableProperty.Create(
        propertyName: "ContentColorProperty",
        returnType: typeof(Color),
        declaringType: typeof(PickEventCardView),
        defaultValue: default(Color),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));

    public static readonly BindableProperty CardColorProperty = BindableProperty.Create(
        propertyName: "CardColorProperty",
        returnType: typeof(Color),
        declaringType: typeof(PickEventCardView),
        defaultValue: default(Color),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));

    /// <summary>
    /// A standard event, raised with this view as sender and empty event args.
    /// </summary>
    public event EventHandler Clicked;

    public PickEvent PickEvent
    {
        get
        {
            return (PickEvent)GetValue(PickEventProperty);
        }
        set
        {
            SetValue(PickEventProperty, value);
        }
    }

    public Color ContentColor
    {
        get
        {
            return (Color)GetValue(ContentColorProperty);
        }
        set
        {
            SetValue(ContentColorProperty, value);
        }
    }

    public Color CardColor
    {
        get
        {
            return (Color)GetValue(CardColorProperty);
        }
        set
        {
            SetValue(CardColorProperty, value);
        }
    }

    /// <summary>
    /// Field initializers run before the constructor body, so these controls exist when the
    /// constructor arranges them.
    /// </summary>
    readonly Border _ContentContainer = new() {
        Stroke = Colors.Transparent,
        StrokeShape = new RoundRectangle()
        {
            CornerRadius = RUtils.GetInt("CardCornerRadius")
        },
        Padding = 8
        };
    /// <summary>
    /// Three columns: 30 for the calendar icon, the remaining width for text, and 30 for the
    /// chevron. Two equal rows hold the name and the time.
    /// </summary>
    readonly Grid _ContentLayout = new()
    {
        ColumnDefinitions = CommunityToolkit.Maui.Markup.GridRowsColumns.Columns.Define(30, CommunityToolkit.Maui.Markup.GridRowsColumns.Star, 30),
        RowDefinitions = CommunityToolkit.Maui.Markup.GridRowsColumns.Rows.Define(CommunityToolkit.Maui.Markup.GridRowsColumns.Star, CommunityToolkit.Maui.Markup.GridRowsColumns.Star),
        ColumnSpacing = 4,
        RowSpacing = 4
    };

    readonly IconImage _CalendarIcon = new()
    {
        HeightRequest = 25,
        WidthRequest = 25,
        Icon = IconSet.fas_Calendar_Day,
        IconSize = 25,
    };
    /// <summary>
    /// Limited to one line, so a long event name is cut instead of growing the card.
    /// </summary>
    readonly Label _NameLabel = new()
    {
        FontSize = 14,
        FontAttributes = FontAttributes.Bold,
        HorizontalTextAlignment = TextAlignment.Start,
        MaxLines = 1
    };
    readonly Label _TimeLabel = new()
    {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Start,
        MaxLines = 1
    };

    readonly IconImage _ChevronRightIcon = new()
    {
        HeightRequest = 25,
        WidthRequest = 25,
        Icon = IconSet.fas_Chevron_Right,
        IconSize = 25
    };

    /// <summary>
    /// The icons span both rows in the outer columns, while the name and time stack in the middle
    /// column.
    /// </summary>
    public PickEventCardView()
    {
        _ContentLayout.Children.Add(_CalendarIcon.Row(0).RowSpan(2).Column(0));
        _ContentLayout.Children.Add(_NameLabel.Row(0).Column(1));
        _ContentLayout.Children.Add(_TimeLabel.Row(1).Column(1));
        _ContentLayout.Children.Add(_ChevronRightIcon.Row(0).RowSpan(2).Column(2));

        // Shrinks to 90% over 125 ms and back over 125 ms before raising Clicked, so subscribers
        // run about 250 ms after the tap.
        this.TapGesture(async () =>
        {
            await this.ScaleTo(0.9, 125, null);
            await this.ScaleTo(1, 125, null);
            Clicked?.Invoke(this, new EventArgs());
        });

        _ContentContainer.Content = _ContentLayout;
        Content = _ContentContainer;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        // A null event leaves the labels showing their previous text.
        if (propertyName == PickEventProperty.PropertyName && PickEvent is not null)
        {
            _NameLabel.Text = PickEvent.EventName;
            // Each value is formatted by string interpolation, and the two are joined with a
            // single space.
            _TimeLabel.Text = $"{PickEvent.StartDay} {PickEvent.StartTime}";

        }
        else if (propertyName == ContentColorProperty.PropertyName)
        {
            // One colour for all four foreground parts keeps the icons and text matching.
            _ChevronRightIcon.IconColor = ContentColor;
            _CalendarIcon.IconColor = ContentColor;
            _NameLabel.TextColor = ContentColor;
            _TimeLabel.TextColor = ContentColor;
        }
        else if (propertyName == CardColorProperty.PropertyName)
        {
            // Only the container background changes; its stroke stays transparent.
            _ContentContainer.BackgroundColor = CardColor;
        }

    }
}
