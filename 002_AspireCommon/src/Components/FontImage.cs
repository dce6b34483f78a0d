/*
 * Supplies font-glyph images chosen by an IconSet value: the enum name picks the font family
 * through UIUtils.GetFontFamily, and the enum's description supplies the glyph text.
 * IconImageSource is a FontImageSource driven by a single Icon property. IconImage is an Image
 * that builds and keeps its own IconImageSource and updates it from Icon, IconColor and IconSize.
 */
using Aspire.Common.Helpers;
using Aspire.Common.Utilities;

namespace Aspire.Common.Components;

public class IconImageSource : FontImageSource
{
    /// <summary>
    /// The callback runs only when the value changes, so an instance whose Icon is never set to
    /// something other than the default has no font family or glyph.
    /// </summary>
    public static readonly BindableProperty IconProperty =
        BindableProperty.Create("Icon", typeof(IconSet), typeof(IconImageSource), IconSet.fab_42_Group, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            IconImageSource? image = bindable as IconImageSource;
            if (image is not null && newValue is not null)
            {
                IconSet icon = (IconSet)newValue;
                image.FontFamily = UIUtils.GetFontFamily(icon.ToString());
                image.Glyph = EnumHelper.GetEnumDescription(icon)?.ToString();
            }
        });

    public IconSet Icon
    {
        get => (IconSet)GetValue(IconProperty);
        set
        {
            SetValue(IconProperty, value);
        }
    }

    public IconImageSource()
    {
    }
}

public class IconImage : Image
{
    /// <summary>
    /// Created lazily by whichever of the three callbacks runs first, then shared, so settings made
    /// earlier survive later ones.
    /// </summary>
    private IconImageSource? fontImageSource;

    public static readonly BindableProperty IconProperty =
        BindableProperty.Create("Icon", typeof(IconSet), typeof(IconImage), IconSet.fab_42_Group, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            IconImage? image = bindable as IconImage;
            if (image is not null && newValue is not null)
            {
                IconSet icon = (IconSet)newValue;
                // Family and glyph are set directly on the source rather than through the source's
                // own Icon property.
                image.fontImageSource ??= new();
                image.fontImageSource.FontFamily = UIUtils.GetFontFamily(icon.ToString());
                image.fontImageSource.Glyph = EnumHelper.GetEnumDescription(icon)?.ToString();
				// Black is applied only when no color has been set yet, so an earlier IconColor is
				// kept.
				image.fontImageSource.Color ??= Microsoft.Maui.Graphics.Colors.Black;
                // Reassigned after every change so the Image picks up the updated source.
                image.Source = image.fontImageSource;
            }            
        });

    public static readonly BindableProperty IconColorProperty =
        BindableProperty.Create("IconColor", typeof(Color), typeof(IconImage), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            IconImage? image = bindable as IconImage;
            // A null color is ignored, leaving the previous color in place.
            if (image is not null && newValue is not null)
            {
                image.fontImageSource ??= new();
                image.fontImageSource.Color = (Color)newValue;
                image.Source = image.fontImageSource;
            }
        });

    /// <summary>
    /// Defaults to 8.0, but as with Icon, the default is never pushed to the source; FAB sets 24
    /// explicitly.
    /// </summary>
    public static readonly BindableProperty IconSizeProperty =
        BindableProperty.Create("IconSize", typeof(double), typeof(IconImage), 8.0, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            IconImage? image = bindable as IconImage;
            if (image is not null && newValue is not null)
            {
                image.fontImageSource ??= new();
                image.fontImageSource.Size = (double)newValue;
                image.Source = image.fontImageSource;
            }
        });

    /// <summary>
    /// Holds a string with no change callback; the image itself never acts on it.
    /// </summary>
    public static readonly BindableProperty TagProperty =
        BindableProperty.Create("Tag", typeof(string), typeof(IconImage), string.Empty, BindingMode.OneWay);

    public IconSet Icon
    {
        get => (IconSet)GetValue(IconProperty);
        set
        {
            SetValue(IconProperty, value);
        }
    }

    public Color IconColor
    {
        get => (Color)GetValue(IconColorProperty);
        set
        {
            SetValue(IconColorProperty, value);
        }
    }

    public double IconSize
    {
        get => (double)GetValue(IconSizeProperty);
        set
        {
            SetValue(IconSizeProperty, value);
        }
    }

    public string Tag
    {
        get => (string)GetValue(TagProperty);
        set
        {
            SetValue(TagProperty, value);
        }
    }

    public IconImage()
    {
    }
}
