/*
 * Builds a tappable header row, a bold label with a chevron, above a content holder, and keeps
 * both in step with three bindable properties. Tapping the row flips IsCollapsed.
 * OnPropertyChanged then shows or hides the holder and swaps the chevron. Header and
 * CollapseContent are copied into the label and the holder when they change.
 */
using CommunityToolkit.Maui.Markup;
using System.Runtime.CompilerServices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

/// <summary>A header that shows or hides its content when tapped.</summary>
public class CollapsibleSection : VerticalStackLayout
{
    private readonly Label _Header;
    private readonly IconImage _Chevron;
    private readonly ContentView _ContentContainer;

    public static readonly BindableProperty HeaderProperty =
        BindableProperty.Create(nameof(Header), typeof(string), typeof(CollapsibleSection), string.Empty);

    public static readonly BindableProperty CollapseContentProperty =
        BindableProperty.Create(nameof(CollapseContent), typeof(View), typeof(CollapsibleSection), null);

    public static readonly BindableProperty IsCollapsedProperty =
        BindableProperty.Create(nameof(IsCollapsed), typeof(bool), typeof(CollapsibleSection), true);

    public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public View CollapseContent { get => (View)GetValue(CollapseContentProperty); set => SetValue(CollapseContentProperty, value); }
    public bool IsCollapsed { get => (bool)GetValue(IsCollapsedProperty); set => SetValue(IsCollapsedProperty, value); }

    public CollapsibleSection()
    {
        Spacing = 8;
        _Header = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        _Header.SetDynamicResource(Label.TextColorProperty, "TextColor");
        _Chevron = new IconImage { Icon = IconSet.fas_Chevron_Down, IconSize = 14 };
        _Chevron.SetDynamicResource(IconImage.IconColorProperty, "TextColor");
        // The holder starts hidden and the chevron starts pointing down to match the IsCollapsed
        // default of true. OnPropertyChanged only runs when a value changes, so it never applies
        // that default itself.
        _ContentContainer = new ContentView { IsVisible = false };

        var headerRow = new Grid
        {
            ColumnDefinitions = Columns.Define(Star, Auto),
            Children = { _Header.Column(0).CenterVertical(), _Chevron.Column(1).CenterVertical() }
        };
        // Toggling the property rather than the views lets bindings on IsCollapsed see the change,
        // and sends the update through OnPropertyChanged.
        headerRow.TapGesture(() => IsCollapsed = !IsCollapsed);

        Children.Add(headerRow);
        Children.Add(_ContentContainer);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == HeaderProperty.PropertyName)
            _Header.Text = Header;
        else if (propertyName == CollapseContentProperty.PropertyName)
            _ContentContainer.Content = CollapseContent;
        else if (propertyName == IsCollapsedProperty.PropertyName)
        {
            // A down chevron means the content is hidden; an up chevron means it is shown.
            _ContentContainer.IsVisible = !IsCollapsed;
            _Chevron.Icon = IsCollapsed ? IconSet.fas_Chevron_Down : IconSet.fas_Chevron_Up;
        }
    }
}
