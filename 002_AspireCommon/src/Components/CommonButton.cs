/*
 * Draws a rounded button from a border that holds a row with an optional icon and an optional
 * label, and raises Clicked after a short press animation. OnPropertyChanged copies text, icon,
 * colour and alignment from the bindable properties into the child views. ApplyContent rebuilds
 * the row from Icon and Text, and ApplyStyle sets the stroke and shadow from ButtonType and
 * ForegroundColor.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;

namespace Aspire.Common.Components;

/// <summary>A Material-style button: an icon and/or a text, elevated, filled, outlined or plain text.</summary>
public class CommonButton : Border
{
    private readonly HorizontalStackLayout _ContentLayout;
    private readonly IconImage _Icon;
    private readonly Label _Text;
    private readonly TapGestureRecognizer _Tap;

    public static readonly BindableProperty ButtonTypeProperty =
        BindableProperty.Create(nameof(ButtonType), typeof(CommonButtonType), typeof(CommonButton), CommonButtonType.Unset);

    public static readonly BindableProperty IconProperty =
        BindableProperty.Create(nameof(Icon), typeof(IconSet), typeof(CommonButton), IconSet.fasl_Question);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(CommonButton), null);

    public static readonly BindableProperty ForegroundColorProperty =
        BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(CommonButton), null);

    public static readonly BindableProperty HorizontalTextAlignmentProperty =
        BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(CommonButton), TextAlignment.Center);

    public static readonly BindableProperty TextTypeProperty =
        BindableProperty.Create(nameof(TextType), typeof(TextType), typeof(CommonButton), TextType.Text);

    public event EventHandler Clicked;

    public CommonButtonType ButtonType
    {
        get => (CommonButtonType)GetValue(ButtonTypeProperty);
        set => SetValue(ButtonTypeProperty, value);
    }
    public IconSet Icon
    {
        get => (IconSet)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    public Color ForegroundColor
    {
        get => (Color)GetValue(ForegroundColorProperty);
        set => SetValue(ForegroundColorProperty, value);
    }
    public TextAlignment HorizontalTextAlignment
    {
        get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
        set => SetValue(HorizontalTextAlignmentProperty, value);
    }
    public TextType TextType
    {
        get => (TextType)GetValue(TextTypeProperty);
        set => SetValue(TextTypeProperty, value);
    }

    public CommonButton()
    {
        // The row is centred by default, matching the HorizontalTextAlignment default of Center,
        // because OnPropertyChanged never applies that default by itself.
        _ContentLayout = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.Center };
        _Icon = new IconImage { IconSize = 18 };
        _Text = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        _Tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };

        Padding = new Thickness(16, 10);
        StrokeThickness = 0;
        Stroke = Colors.Transparent;
        StrokeShape = new RoundRectangle { CornerRadius = 8 };

        // The tap scales the button to 95% and back in two 50 ms steps, and only then raises
        // Clicked, so handlers run about 100 ms after the tap.
        _Tap.Command = new Command(async () =>
        {
            await this.ScaleTo(0.95, 50);
            await this.ScaleTo(1.0, 50);
            Clicked?.Invoke(this, EventArgs.Empty);
        });
        GestureRecognizers.Add(_Tap);

        Content = _ContentLayout;
        // Only the style is applied here. The row stays empty until Text or Icon changes, because
        // ApplyContent runs only from OnPropertyChanged.
        ApplyStyle();
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == TextProperty.PropertyName)
        {
            _Text.Text = Text;
            ApplyContent();
        }
        else if (propertyName == IconProperty.PropertyName)
        {
            _Icon.Icon = Icon;
            ApplyContent();
        }
        else if (propertyName == ForegroundColorProperty.PropertyName)
        {
            _Text.TextColor = ForegroundColor;
            _Icon.IconColor = ForegroundColor;
            // The outlined stroke takes its colour from ForegroundColor, so the style is applied
            // again whenever that colour changes.
            ApplyStyle();
        }
        else if (propertyName == ButtonTypeProperty.PropertyName)
            ApplyStyle();
        else if (propertyName == HorizontalTextAlignmentProperty.PropertyName)
        {
            _Text.HorizontalTextAlignment = HorizontalTextAlignment;
            // This moves the whole icon-and-text row, not just the text. Start and End pin the row
            // to that side; any other value, such as Center or Justify, centres it.
            _ContentLayout.HorizontalOptions = HorizontalTextAlignment == TextAlignment.Start ? LayoutOptions.Start
                : HorizontalTextAlignment == TextAlignment.End ? LayoutOptions.End : LayoutOptions.Center;
        }
        else if (propertyName == TextTypeProperty.PropertyName)
            _Text.TextType = TextType;
    }

    private void ApplyContent()
    {
        // The row is cleared and refilled in a fixed order so the icon comes before the text. With
        // the marker icon and an empty or null text, the row ends up empty.
        _ContentLayout.Clear();
        if (Icon != IconSet.fasl_Question)
            _ContentLayout.Add(_Icon.CenterVertical());
        if (!string.IsNullOrEmpty(Text))
            _ContentLayout.Add(_Text.CenterVertical());
    }

    private void ApplyStyle()
    {
        // Outlined draws a 1-unit border in ForegroundColor, or gray when that colour is null.
        // Elevated adds a soft shadow 1 unit down. Every other type, Unset included, gets neither
        // a border nor a shadow.
        switch (ButtonType)
        {
            case CommonButtonType.Outlined:
                StrokeThickness = 1;
                Stroke = ForegroundColor ?? Colors.Gray;
                Shadow = null;
                break;
            case CommonButtonType.Elevated:
                StrokeThickness = 0;
                Shadow = new Shadow { Radius = 2, Offset = new Point(0, 1), Brush = Colors.Black, Opacity = 0.3f };
                break;
            default:
                StrokeThickness = 0;
                Shadow = null;
                break;
        }
    }
}
