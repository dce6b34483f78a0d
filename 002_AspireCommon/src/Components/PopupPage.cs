/*
 * Shows PopupContent in a rounded card on a dimmed modal page, either centred or docked at the
 * bottom. ApplyStyle sets the card's corners, alignment, margin and height limit from PopupStyle
 * and the screen height. It runs at construction, whenever PopupStyle changes, and, while the page
 * is loaded, whenever the main display's info changes, such as on rotation.
 */
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;

namespace Aspire.Common.Components;

/// <summary>A modal page over a dimmed background that shows PopupContent as a centred card or as a bottom sheet.</summary>
public class PopupPage : ContentPage, IStatusReadyPage
{
    public static readonly BindableProperty PopupStyleProperty =
        BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(PopupPage), PopupStyle.Center);

    public static readonly BindableProperty PopupContentProperty =
        BindableProperty.Create(nameof(PopupContent), typeof(View), typeof(PopupPage), null);

    public PopupStyle PopupStyle { get => (PopupStyle)GetValue(PopupStyleProperty); set => SetValue(PopupStyleProperty, value); }
    public View PopupContent { get => (View)GetValue(PopupContentProperty); set => SetValue(PopupContentProperty, value); }

    public LanguageService LangService => LanguageService.Instance;
    public Grid PageLayout { get; private set; }
    public Border ContentContainer { get; private set; }

    public PopupPage()
    {
        BackgroundColor = Color.FromArgb("#80000000");
        PageLayout = new Grid();
        ContentContainer = new Border
        {
            Padding = 16,
            StrokeThickness = 0
        };
        ContentContainer.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupColor");
        PageLayout.Children.Add(ContentContainer);
        ApplyStyle();
        // Subscribing only between Loaded and Unloaded means the static display event reaches this
        // page only while it is shown.
        Loaded += (_, _) => DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChange;
        Unloaded += (_, _) => DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChange;
        Content = PageLayout;
    }

    ~PopupPage()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChange;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == PopupStyleProperty.PropertyName)
            ApplyStyle();
        else if (propertyName == PopupContentProperty.PropertyName)
            ContentContainer.Content = PopupContent;
    }

    protected void DisplayInfoChange(object? sender, DisplayInfoChangedEventArgs e)
    {
        ApplyStyle();
    }

    private void ApplyStyle()
    {
        var info = DeviceDisplay.Current.MainDisplayInfo;
        // Converts the screen height from pixels to device-independent units. A density of 0 gives
        // a height of 0, which removes the height limit below.
        var height = info.Density > 0 ? info.Height / info.Density : 0;
        var radius = RUtils.GetInt("PopupPageCornerRadius");

        // Bottom sheet: full width, flush with the bottom edge, top corners rounded, at most 90%
        // of the screen. For example, 2400 px at density 3 is 800 units, so the card may grow to
        // 720.
        if (PopupStyle == PopupStyle.BottomSheet)
        {
            ContentContainer.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(radius, radius, 0, 0) };
            ContentContainer.HorizontalOptions = LayoutOptions.Fill;
            ContentContainer.VerticalOptions = LayoutOptions.End;
            ContentContainer.Margin = 0;
            ContentContainer.MaximumHeightRequest = height > 0 ? height * 0.9 : double.PositiveInfinity;
        }
        else
        {
            // Centred card: all corners rounded, 16 units from each side, at most 80% of the
            // screen, which is 640 units in the same example.
            ContentContainer.StrokeShape = new RoundRectangle { CornerRadius = radius };
            ContentContainer.HorizontalOptions = LayoutOptions.Fill;
            ContentContainer.VerticalOptions = LayoutOptions.Center;
            ContentContainer.Margin = new Thickness(16, 0);
            ContentContainer.MaximumHeightRequest = height > 0 ? height * 0.8 : double.PositiveInfinity;
        }
    }
}
