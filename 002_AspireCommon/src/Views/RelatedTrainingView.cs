/*
 * Builds a collapsible card: an expander whose header shows a chevron and a title, and whose body
 * shows an icon, an HTML description and a chevron button. The bindable properties reach the child
 * views through OnPropertyChanged rather than through bindings, so each value is copied into its
 * label or image when it changes. The header chevron is recomputed from the expander's own state,
 * both when IsExpanded is set and when the user toggles the expander. Presses of the details
 * button are re-raised through the Clicked delegate, with the card as sender.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class RelatedTrainingView : ContentView
{
    /// <summary>
    /// A plain delegate property rather than an event, so assigning it replaces any earlier
    /// handler. Only the details button invokes it.
    /// </summary>
    public EventHandler? Clicked { get; set; }
    public string? Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
    public string? Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    public ImageSource? Icon
    {
        get => (ImageSource?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }
    
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create("Title", typeof(string), typeof(RelatedTrainingView));
    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.Create("Description", typeof(string), typeof(RelatedTrainingView));
    public static readonly BindableProperty IconProperty =
        BindableProperty.Create("IconProperty", typeof(ImageSource), typeof(RelatedTrainingView));
    /// <summary>
    /// The default of false matches a collapsed expander, so the initial chevron points right.
    /// </summary>
    public static readonly BindableProperty IsExpandedProperty =
        BindableProperty.Create("IsExpanded", typeof(bool), typeof(RelatedTrainingView), false);

    readonly Expander _ContentContainer;
    /// <summary>
    /// The first column is fixed at 21, the same as the chevron's IconSize, so the title starts
    /// right after the icon.
    /// </summary>
    readonly Grid _TitleLayout = new ()
    {
        ColumnDefinitions = Columns.Define(21, Star),
        ColumnSpacing = 8,
        Padding = new (8, 0, 8, 0),
    };

    readonly IconImage _ExpandedIcon = new ();
    readonly Label _Title = new ()
    {
        FontSize = 16,
        FontAttributes = FontAttributes.Bold,
        MaxLines = 4,
    };

    readonly Grid _DetailsLayout = new ()
    {
        ColumnDefinitions = Columns.Define(60, Star, 60),
        ColumnSpacing = 8,
        Padding = 0,
        Margin = new (0, 0, 0, 8),
    };

    readonly Image _Icon = new ()
    {
        WidthRequest = 60,
        HeightRequest = 60,
        Aspect = Aspect.AspectFit,
    };

    /// <summary>
    /// The Html text type lets the bold prefix built in OnPropertyChanged render as markup.
    /// </summary>
    readonly Label _Description = new ()
    {
        FontSize = 14,
        TextType = TextType.Html,
        MaxLines = 4,
    };

    readonly CommonButton _ViewDetails = new ()
    {
        ButtonType = CommonButtonType.Outlined,
        Icon = IconSet.fas_Chevron_Right,
        ForegroundColor = ColorUtils.AppColor("TextColor"),
        Margin = new (0, 0, 8, 0)
    };
    
    public RelatedTrainingView()
    {
        _ContentContainer = new ();
        _DetailsLayout.Add(_Icon.Column(0));
        _DetailsLayout.Add(_Description.Column(1));
        _DetailsLayout.Add(_ViewDetails.Column(2));
        _TitleLayout.Add(_ExpandedIcon.Column(0));
        _TitleLayout.Add(_Title.Column(1));
        _ContentContainer.Header = _TitleLayout;
        _ContentContainer.Content = _DetailsLayout;
        _ExpandedIcon.IconSize = 21;
        _ExpandedIcon.SetDynamicResource(IconImage.IconColorProperty, "TextColor");
        Content = new Border
        {
            Stroke = Colors.Transparent,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle() { CornerRadius = RUtils.GetInt("CardCornerRadius") },
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            Margin = 0,
            Padding = 0,
            Content = _ContentContainer
        };
        // Sets the chevron before any expansion change, because the handler subscribed below only
        // fires on later changes.
        CheckExpandedIcon();
        _ViewDetails.Clicked += WasClicked;
        _ContentContainer.ExpandedChanged += ExpansionChanged;
    }

    ~RelatedTrainingView()
    {
        _ViewDetails.Clicked -= WasClicked;
    }

    /// <summary>
    /// Each branch returns after handling its property. Names are compared with the registered
    /// PropertyName, so they must match the strings passed to BindableProperty.Create.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == IconProperty.PropertyName)
        {
            _Icon.Source = Icon;
            return;
        }
        if (propertyName == IsExpandedProperty.PropertyName)
        {
            // Pushes one way only: a user toggle changes the expander but leaves IsExpanded
            // unchanged.
            _ContentContainer.IsExpanded = IsExpanded;
            CheckExpandedIcon();
            return;
        }
        if (propertyName == TitleProperty.PropertyName)
        {
            _Title.Text = Title;
            return;
        }
        if (propertyName == DescriptionProperty.PropertyName)
            _Description.Text = $"<b>{LanguageService.Instance["Description"]}:</b> {Description}";
    }

    void ExpansionChanged(object? sender, CommunityToolkit.Maui.Core.ExpandedChangedEventArgs e)
    {
        CheckExpandedIcon();
    }

    void CheckExpandedIcon()
    {
        // Reads the expander rather than IsExpanded, so the chevron also follows user toggles.
        _ExpandedIcon.Icon = _ContentContainer.IsExpanded ? IconSet.fas_Chevron_Down : IconSet.fas_Chevron_Right;
    }
    
    void WasClicked(object? sender, EventArgs e)
    {
        Clicked?.Invoke(this, e);
    }
}
