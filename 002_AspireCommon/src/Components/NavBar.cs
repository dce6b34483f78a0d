/*
 * Lays out a 50-unit-high page bar on a three-column grid. A 50-wide left cell is shared by a back
 * icon and a menu icon, a title view is centred across the full width, and an actions view sits at
 * the right. OnPropertyChanged copies the bindable properties into these child views as they
 * change. Taps on the icons call the BackAction and ToggleFlyout delegates that the page assigns.
 */
using CommunityToolkit.Maui.Markup;
using System.Runtime.CompilerServices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

/// <summary>The top bar of a page: a back chevron or a menu button on the left, a centred title, actions on the right.</summary>
public class NavBar : Grid
{
    private readonly IconImage _Back;
    private readonly IconImage _Flyout;
    private readonly ContentView _TitleContainer;
    private readonly ContentView _ActionsContainer;

    public static readonly BindableProperty IsBackEnabledProperty =
        BindableProperty.Create(nameof(IsBackEnabled), typeof(bool), typeof(NavBar), false);

    public static readonly BindableProperty IsFlyoutEnabledProperty =
        BindableProperty.Create(nameof(IsFlyoutEnabled), typeof(bool), typeof(NavBar), false);

    public static readonly BindableProperty TitleViewProperty =
        BindableProperty.Create(nameof(TitleView), typeof(View), typeof(NavBar), null);

    public static readonly BindableProperty ActionsViewProperty =
        BindableProperty.Create(nameof(ActionsView), typeof(View), typeof(NavBar), null);

    public static readonly BindableProperty BackIconProperty =
        BindableProperty.Create(nameof(BackIcon), typeof(IconSet), typeof(NavBar), IconSet.fas_Chevron_Left);

    public static readonly BindableProperty BackIconSizeProperty =
        BindableProperty.Create(nameof(BackIconSize), typeof(double), typeof(NavBar), 25.0);

    public static readonly BindableProperty BackIconColorProperty =
        BindableProperty.Create(nameof(BackIconColor), typeof(Color), typeof(NavBar), null);

    public static readonly BindableProperty FlyoutIconProperty =
        BindableProperty.Create(nameof(FlyoutIcon), typeof(IconSet), typeof(NavBar), IconSet.fas_Bars);

    public static readonly BindableProperty FlyoutIconSizeProperty =
        BindableProperty.Create(nameof(FlyoutIconSize), typeof(double), typeof(NavBar), 25.0);

    public static readonly BindableProperty FlyoutIconColorProperty =
        BindableProperty.Create(nameof(FlyoutIconColor), typeof(Color), typeof(NavBar), null);

    public bool IsBackEnabled { get => (bool)GetValue(IsBackEnabledProperty); set => SetValue(IsBackEnabledProperty, value); }
    public bool IsFlyoutEnabled { get => (bool)GetValue(IsFlyoutEnabledProperty); set => SetValue(IsFlyoutEnabledProperty, value); }
    public View TitleView { get => (View)GetValue(TitleViewProperty); set => SetValue(TitleViewProperty, value); }
    public View ActionsView { get => (View)GetValue(ActionsViewProperty); set => SetValue(ActionsViewProperty, value); }
    public IconSet BackIcon { get => (IconSet)GetValue(BackIconProperty); set => SetValue(BackIconProperty, value); }
    public double BackIconSize { get => (double)GetValue(BackIconSizeProperty); set => SetValue(BackIconSizeProperty, value); }
    /// <summary>
    /// This colour is null by default and is copied to the icon only when it changes, so the icon
    /// keeps its own colour until this is set; FlyoutIconColor works the same way.
    /// </summary>
    public Color BackIconColor { get => (Color)GetValue(BackIconColorProperty); set => SetValue(BackIconColorProperty, value); }
    public IconSet FlyoutIcon { get => (IconSet)GetValue(FlyoutIconProperty); set => SetValue(FlyoutIconProperty, value); }
    public double FlyoutIconSize { get => (double)GetValue(FlyoutIconSizeProperty); set => SetValue(FlyoutIconSizeProperty, value); }
    public Color FlyoutIconColor { get => (Color)GetValue(FlyoutIconColorProperty); set => SetValue(FlyoutIconColorProperty, value); }

    /// <summary>
    /// The host page sets these delegates; a tap on an icon with no delegate assigned does nothing.
    /// </summary>
    public Action BackAction { get; set; }
    public Action ToggleFlyout { get; set; }

    public NavBar()
    {
        ColumnDefinitions = Columns.Define(50, Star, Auto);
        HeightRequest = 50;

        // The icons start from the property defaults read at construction; later changes to the
        // icons, sizes or colours arrive through OnPropertyChanged. Both icons start hidden to
        // match IsBackEnabled and IsFlyoutEnabled, which default to false.
        _Back = new IconImage { Icon = BackIcon, IconSize = BackIconSize, IsVisible = false, AutomationId = "Back" };
        _Flyout = new IconImage { Icon = FlyoutIcon, IconSize = FlyoutIconSize, IsVisible = false, AutomationId = "Menu" };
        _TitleContainer = new ContentView();
        _ActionsContainer = new ContentView();

        _Back.TapGesture(() => BackAction?.Invoke());
        _Flyout.TapGesture(() => ToggleFlyout?.Invoke());

        // The title spans all three columns so it is centred on the whole bar rather than on the
        // middle column. Because it is added first, it lies beneath the icons and actions, which
        // are drawn over it.
        Children.Add(_TitleContainer.Column(0).ColumnSpan(3).Center());
        // The back and menu icons share the left cell, and OnPropertyChanged keeps at most one of
        // them visible.
        Children.Add(_Back.Column(0).Center());
        Children.Add(_Flyout.Column(0).Center());
        // The actions sit in the Auto-width right column, right-aligned and vertically centred.
        Children.Add(_ActionsContainer.Column(2).CenterVertical().End());
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        // Both flags are checked again on either change because the menu icon depends on both, and
        // back wins. For example, back true with menu true shows only the back chevron, while back
        // false with menu true shows the menu.
        if (propertyName == IsBackEnabledProperty.PropertyName || propertyName == IsFlyoutEnabledProperty.PropertyName)
        {
            _Back.IsVisible = IsBackEnabled;
            _Flyout.IsVisible = IsFlyoutEnabled && !IsBackEnabled;
        }
        else if (propertyName == TitleViewProperty.PropertyName)
            _TitleContainer.Content = TitleView;
        else if (propertyName == ActionsViewProperty.PropertyName)
            _ActionsContainer.Content = ActionsView;
        else if (propertyName == BackIconProperty.PropertyName)
            _Back.Icon = BackIcon;
        else if (propertyName == BackIconSizeProperty.PropertyName)
            _Back.IconSize = BackIconSize;
        else if (propertyName == BackIconColorProperty.PropertyName)
            _Back.IconColor = BackIconColor;
        else if (propertyName == FlyoutIconProperty.PropertyName)
            _Flyout.Icon = FlyoutIcon;
        else if (propertyName == FlyoutIconSizeProperty.PropertyName)
            _Flyout.IconSize = FlyoutIconSize;
        else if (propertyName == FlyoutIconColorProperty.PropertyName)
            _Flyout.IconColor = FlyoutIconColor;
    }
}
