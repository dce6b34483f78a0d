/*
 * Renders a floating action button as a rounded Border holding a two-column grid with an icon and
 * an optional label, and raises Clicked after a short press animation. The bindable properties
 * feed OnPropertyChanged, which copies values into the child views. For type, text and icon
 * changes it also calls ApplyStyle, which rebuilds the grid and sets size, padding and corner
 * shape. ApplyShadow runs at the end of every restyle. It runs again whenever the app messaging
 * service reports a "theme-changed" message, because the shadow brush is looked up from the
 * current app colors.
 */
using Aspire.Common.Helpers;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

public class FAB : Border
{
    /// <summary>
    /// Grid rebuilt by ApplyStyle; column 0 is 24 wide to match the 24 icon size, and column 1
    /// takes the remaining width for the label.
    /// </summary>
    private readonly Grid _ContentLayout;
    private readonly IconImage _Icon;
    private readonly Label _Text;
    /// <summary>
    /// Single recognizer that the Disabled handler detaches and reattaches, so the gesture list
    /// holds it at most once.
    /// </summary>
    private readonly TapGestureRecognizer _Tap;

    /// <summary>
    /// Selects the size and layout preset; with the default Unset value no case in ApplyStyle
    /// matches, so the grid stays empty and only the shadow is applied.
    /// </summary>
    public static readonly BindableProperty ButtonTypeProperty =
        BindableProperty.Create(
            propertyName: "ButtonType",
            returnType: typeof(FABType),
            declaringType: typeof(FAB),
            defaultValue: FABType.Unset
        );

    /// <summary>
    /// The default glyph doubles as a "no icon" marker: the extended layouts show the label alone
    /// while Icon still equals this value.
    /// </summary>
    public static readonly BindableProperty IconProperty =
        BindableProperty.Create(
            propertyName: "Icon",
            returnType: typeof(IconSet),
            declaringType: typeof(FAB),
            defaultValue: IconSet.fasl_Question
        );

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(FAB),
            defaultValue: null
        );

    /// <summary>
    /// The null default leaves the icon and label colors untouched until a color is assigned;
    /// changing it updates both children but does not run ApplyStyle.
    /// </summary>
    public static readonly BindableProperty ForegroundColorProperty =
        BindableProperty.Create(
            propertyName: "ForegroundColor",
            returnType: typeof(Color),
            declaringType: typeof(FAB),
            defaultValue: null
        );

    public static readonly BindableProperty DisabledProperty =
        BindableProperty.Create(
            propertyName: "Disabled",
            returnType: typeof(bool),
            declaringType: typeof(FAB),
            defaultValue: false
        );

    /// <summary>
    /// Registered under the name "HasShadowProperty", and OnPropertyChanged matches it through
    /// HasShadowProperty.PropertyName, so the comparison uses that same string.
    /// </summary>
    public static readonly BindableProperty HasShadowProperty =
        BindableProperty.Create("HasShadowProperty", typeof(bool), typeof(FAB), true
        );
    /// <summary>
    /// Raised only after both halves of the press animation finish, roughly 100 ms after the tap,
    /// and only while the tap recognizer is attached.
    /// </summary>
    public event EventHandler Clicked;

    public FABType ButtonType
    {
        get => (FABType)GetValue(ButtonTypeProperty);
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
    public bool Disabled
    {
        get => (bool)GetValue(DisabledProperty);
        set => SetValue(DisabledProperty, value);
    }
    public bool HasShadow
    {
        get => (bool)GetValue(HasShadowProperty);
        set => SetValue(HasShadowProperty, value);
    }

    /// <summary>
    /// Builds the child views but does not place them; nothing appears in the grid until
    /// ButtonType, Text or Icon changes and ApplyStyle runs.
    /// </summary>
    public FAB()
	{
        _ContentLayout = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            ColumnDefinitions = Columns.Define(24, Star),
            ColumnSpacing = 8
        };

        _Icon = new();

        _Text = new Label
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold
        };

        _Tap = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };

        // A transparent, zero-width stroke makes the Border draw only its background and shape,
        // with no outline.
        Stroke = Colors.Transparent;

        StrokeThickness = 0;

        Margin = 0;

        // The command awaits two 50 ms scale steps, to 95% and back, before raising Clicked, so
        // handlers run once the button is at full size again.
        _Tap.Command = new Command(async () =>
        {
            // Add animation effect before invoking the Clicked event
            await this.ScaleTo(0.95, 50); // Scale down
            await this.ScaleTo(1.0, 50); // Scale back to original
            Clicked?.Invoke(this, new EventArgs());
        });

        GestureRecognizers.Add(_Tap);

        // The shadow brush comes from ColorUtils.AppColor, so on a theme change only the shadow is
        // recomputed; size and layout are kept.
        AppMessagingService.Register(this, (sender, msg) =>
        {
            if (msg.Value.MessageType == "theme-changed")
            {
                ApplyShadow();
            }
        });

        Content = _ContentLayout;
    }

    /// <summary>
    /// Drops the messaging registration when the finalizer runs.
    /// </summary>
    ~FAB()
    {
        AppMessagingService.Unregister(this);
    }

    /// <summary>
    /// Routes each bindable-property change to the child views; the base call comes first so the
    /// normal change notification goes out before restyling.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        // Text and Icon are copied into the child views before ApplyStyle, because the extended
        // layouts decide from Icon which children to add.
        if (propertyName == ButtonTypeProperty.PropertyName)
            ApplyStyle();
        else if(propertyName == TextProperty.PropertyName)
        {
            _Text.Text = Text;
            ApplyStyle();
        }
        else if (propertyName == IconProperty.PropertyName)
        {
            _Icon.Icon = Icon;
            ApplyStyle();
        }
        else if (propertyName == ForegroundColorProperty.PropertyName)
        {
            _Text.TextColor = ForegroundColor;
            _Icon.IconColor = ForegroundColor;

        }
        else if (propertyName == DisabledProperty.PropertyName)
        {
            // Removing first means re-enabling never adds the recognizer twice; while disabled it
            // stays detached, so taps do nothing and the button is drawn at half opacity.
            GestureRecognizers.Remove(_Tap);
            if (!Disabled)
            {
                GestureRecognizers.Add(_Tap);
                Opacity = 1;
            }
            else
                Opacity = 0.5;
        }
        else if (propertyName == HasShadowProperty.PropertyName)
        {
            // Turning the shadow off replaces it with a transparent-brush shadow rather than
            // clearing it.
            if (HasShadow)
            {
                ApplyShadow();
            }
            else
            {
                Shadow = new Microsoft.Maui.Controls.Shadow
                {
                    Brush = Microsoft.Maui.Graphics.Colors.Transparent
                };
            }
        }
    }

    /// <summary>
    /// Clears the grid, re-adds children for the current ButtonType, then refreshes the shadow; it
    /// runs on every type, text or icon change, so each call must start from an empty grid.
    /// </summary>
    private void ApplyStyle()
    {
        _ContentLayout.Clear();

        switch (ButtonType)
        {
            // Icon-only sizes are Small 40, Regular 56 and Large 96 square; a corner radius of
            // half the side on Small (20) and Regular (28) gives a circle, while Large keeps 28.
            // The icon is centered across both columns.
            case FABType.Small:
                HeightRequest = 40;
                WidthRequest = 40;
                Padding = 12;
                _Icon.IconSize = 24;
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 20
                };
                _ContentLayout.Add(
                    _Icon
                        .Center()
                        .Column(0)
                        .ColumnSpan(2)
                );
                break;
            case FABType.Regular:
                HeightRequest = 56;
                WidthRequest = 56;
                Padding = 16;
                _Icon.IconSize = 24;
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 28
                };
                _ContentLayout.Add(
                    _Icon
                        .Center()
                        .Column(0)
                        .ColumnSpan(2)
                );
                break;
            case FABType.Large:
                HeightRequest = 96;
                WidthRequest = 96;
                Padding = 16;
                _Icon.IconSize = 24;
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 28
                };
                _ContentLayout.Add(
                    _Icon
                        .Center()
                        .Column(0)
                        .ColumnSpan(2)
                );
                break;
            // Extended variants fix only the height and set a minimum width of 80, so the width
            // grows with the label; MiniExtended uses height 40, padding 12 and 12-point text,
            // Extended 56, 16 and 16.
            case FABType.MiniExtended:
                HeightRequest = 40;
                MinimumWidthRequest = 80;
                Padding = 12;
                _Icon.IconSize = 24;
                _Text.FontSize = 12;
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 20
                };
                // With a real icon, it sits in the 24-wide column 0 and the label starts in column
                // 1; with the default glyph, the label spans both columns from the left edge.
                if (Icon != IconSet.fasl_Question)
                {
                    _ContentLayout.Add(
                        _Icon
                            .Center()
                            .Column(0)
                            .ColumnSpan(1));

                    _ContentLayout.Add(
                        _Text
                            .Start()
                            .CenterVertical()
                            .Column(1)
                            .ColumnSpan(1));
                }
                else
                {
                    _ContentLayout.Add(
                        _Text
                            .Start()
                            .CenterVertical()
                            .Column(0)
                            .ColumnSpan(2));
                }
                break;
            case FABType.Extended:
                HeightRequest = 56;
                MinimumWidthRequest = 80;
                Padding = 16;
                _Icon.IconSize = 24;
                _Text.FontSize = 16;
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 28
                };
                if (Icon != IconSet.fasl_Question)
                {
                    _ContentLayout.Add(
                           _Icon
                               .Center()
                               .Column(0)
                               .ColumnSpan(1));

                    _ContentLayout.Add(
                        _Text
                            .Start()
                            .CenterVertical()
                            .Column(1)
                            .ColumnSpan(1));
                }
                else
                {
                    _ContentLayout.Add(
                        _Text
                            .Start()
                            .CenterVertical()
                            .Column(0)
                            .ColumnSpan(2));
                }
                break;
        }
        ApplyShadow();
    }

    /// <summary>
    /// Uses a transparent brush when HasShadow is false; otherwise a shadow of radius 2 offset one
    /// unit down, with its brush looked up from the app color "FABBrush" at each call.
    /// </summary>
    private void ApplyShadow()
    {
        if (!HasShadow)
        {
            Shadow = new Microsoft.Maui.Controls.Shadow
            {
                Brush = Microsoft.Maui.Graphics.Colors.Transparent
            };
        }
        else
        {
            Shadow = new Microsoft.Maui.Controls.Shadow
            {
                Radius = 2,
                Offset = new Microsoft.Maui.Graphics.Point(0, 1)
            };
            Shadow.Brush = ColorUtils.AppColor("FABBrush");
        }
    }
}
