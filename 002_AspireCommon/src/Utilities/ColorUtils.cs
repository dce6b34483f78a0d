namespace Aspire.Common.Utilities;

public static class ColorUtils
{
    /// <summary>The colour the app's resources hold under the key (Colors.xaml, themed by UIUtils); transparent when there is none.</summary>
    public static Color AppColor(string resourceKey)
    {
        if (Application.Current?.Resources.TryGetValue(resourceKey, out var value) == true)
        {
            if (value is Color color)
                return color;
            if (value is SolidColorBrush brush)
                return brush.Color;
        }
        return Colors.Transparent;
    }
}

public static class ColorUtilsExtensions
{
    /// <summary>"Key".AppColor(): ColorUtils.AppColor (both forms are called; a using static does not bring in extensions).</summary>
    public static Color AppColor(this string resourceKey) => ColorUtils.AppColor(resourceKey);
}
