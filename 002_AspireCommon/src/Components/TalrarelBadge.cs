/*
 * Lays a circular count bubble over a wrapped view in a single-cell Grid. The wrapped view sits in
 * a ContentView. The bubble is a Border with an Ellipse stroke shape holding a Label; it is added
 * after the view with ZIndex 1 so it draws on top. Bindable properties feed OnPropertyChanged,
 * which updates the label text and visibility when the count changes and reruns ApplyStyle for
 * other Badge properties or WidthRequest. ApplyStyle sizes the bubble from the Grid's width
 * request and pushes it partly outside the chosen corner, and a tap anywhere on the Grid raises
 * Clicked.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;

namespace Aspire.Common.Components;

/// <summary>A view (its Parent, e.g. a bell icon) with a count bubble in one corner; tapping it raises Clicked.</summary>
public class TalrarelBadge : Grid
{
    /// <summary>
    /// Holds the decorated view, so Parent can swap it while the bubble keeps its place after it in
    /// Children.
    /// </summary>
    private readonly ContentView _ParentContainer;
    private readonly Border _Bubble;
    private readonly Label _Count;

    public static readonly BindableProperty BadgeBackgroundColorProperty =
        BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(TalrarelBadge), Colors.Red);
    public static readonly BindableProperty BadgeBorderColorProperty =
        BindableProperty.Create(nameof(BadgeBorderColor), typeof(Color), typeof(TalrarelBadge), Colors.Transparent);
    public static readonly BindableProperty BadgeBorderThicknessProperty =
        BindableProperty.Create(nameof(BadgeBorderThickness), typeof(double), typeof(TalrarelBadge), 0.0);
    public static readonly BindableProperty BadgePositionProperty =
        BindableProperty.Create(nameof(BadgePosition), typeof(BadgePositions), typeof(TalrarelBadge), BadgePositions.TopRight);
    public static readonly BindableProperty BadgeSizeRatioProperty =
        BindableProperty.Create(nameof(BadgeSizeRatio), typeof(double), typeof(TalrarelBadge), 0.5);
    public static readonly BindableProperty BadgeTextColorProperty =
        BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(TalrarelBadge), Colors.White);
    /// <summary>
    /// The count shown in the bubble is an int; OnPropertyChanged turns it into the label text.
    /// </summary>
    public static readonly BindableProperty BadgeTextProperty =
        BindableProperty.Create(nameof(BadgeText), typeof(int), typeof(TalrarelBadge), 0);

    public Color BadgeBackgroundColor { get => (Color)GetValue(BadgeBackgroundColorProperty); set => SetValue(BadgeBackgroundColorProperty, value); }
    public Color BadgeBorderColor { get => (Color)GetValue(BadgeBorderColorProperty); set => SetValue(BadgeBorderColorProperty, value); }
    public double BadgeBorderThickness { get => (double)GetValue(BadgeBorderThicknessProperty); set => SetValue(BadgeBorderThicknessProperty, value); }
    public BadgePositions BadgePosition { get => (BadgePositions)GetValue(BadgePositionProperty); set => SetValue(BadgePositionProperty, value); }
    public double BadgeSizeRatio { get => (double)GetValue(BadgeSizeRatioProperty); set => SetValue(BadgeSizeRatioProperty, value); }
    public Color BadgeTextColor { get => (Color)GetValue(BadgeTextColorProperty); set => SetValue(BadgeTextColorProperty, value); }
    public int BadgeText { get => (int)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }

    /// <summary>The view the badge decorates.</summary>
    public new View Parent
    {
        // Because of new, reads and writes go to the container's content, not to the element's
        // logical parent.
        get => _ParentContainer.Content;
        set => _ParentContainer.Content = value;
    }

    public event EventHandler Clicked;

    public TalrarelBadge()
    {
        _ParentContainer = new ContentView();
        _Count = new Label { FontSize = 10, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        // Starts hidden to match the default count of 0, since no property change fires for a
        // default value.
        _Bubble = new Border { Content = _Count, IsVisible = false, ZIndex = 1, StrokeShape = new Ellipse() };

        Children.Add(_ParentContainer);
        Children.Add(_Bubble);
        // The tap recognizer is on the whole Grid, so taps on either the wrapped view or the
        // bubble raise Clicked.
        this.TapGesture(() => Clicked?.Invoke(this, EventArgs.Empty));
        // Applies the default colours, position and size once, because defaults never pass through
        // OnPropertyChanged.
        ApplyStyle();
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        // The count only touches text and visibility, while every other property named Badge...,
        // plus WidthRequest, restyles the bubble.
        if (propertyName == BadgeTextProperty.PropertyName)
        {
            // Counts above 99 show "99+": 150 shows "99+" and 7 shows "7". A negative count keeps
            // its text, but the bubble is hidden because only values above 0 show it.
            _Count.Text = BadgeText > 99 ? "99+" : $"{BadgeText}";
            _Bubble.IsVisible = BadgeText > 0;
        }
        else if (propertyName != null && propertyName.StartsWith("Badge") || propertyName == WidthRequestProperty.PropertyName)
            ApplyStyle();
    }

    private void ApplyStyle()
    {
        // This uses the Grid's WidthRequest, not its measured width. With no request the base is
        // 30, so the default ratio 0.5 gives a bubble 15 across; a request of 40 gives 20.
        var size = (WidthRequest > 0 ? WidthRequest : 30) * BadgeSizeRatio;
        _Bubble.WidthRequest = size;
        _Bubble.HeightRequest = size;
        _Bubble.BackgroundColor = BadgeBackgroundColor;
        _Bubble.Stroke = BadgeBorderColor;
        _Bubble.StrokeThickness = BadgeBorderThickness;
        _Count.TextColor = BadgeTextColor;
        // Left positions align to Start and bottom positions to End, so TopRight, the default, is
        // End horizontally and Start vertically.
        _Bubble.HorizontalOptions = BadgePosition is BadgePositions.TopLeft or BadgePositions.BottomLeft ? LayoutOptions.Start : LayoutOptions.End;
        _Bubble.VerticalOptions = BadgePosition is BadgePositions.BottomLeft or BadgePositions.BottomRight ? LayoutOptions.End : LayoutOptions.Start;
        // Shifts the bubble a third of its size outward past its corner: a size of 15 at TopRight
        // moves it 5 right and 5 up.
        _Bubble.TranslationX = _Bubble.HorizontalOptions.Alignment == LayoutAlignment.End ? size / 3 : -size / 3;
        _Bubble.TranslationY = _Bubble.VerticalOptions.Alignment == LayoutAlignment.End ? size / 3 : -size / 3;
    }
}
