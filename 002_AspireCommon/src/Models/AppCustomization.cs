/*
 * Holds the app's visual settings as plain settable properties. Most colors come in a light-mode
 * and dark-mode pair stored as hex strings. The accent color and the more-menu icon color each
 * have one value for both modes, and corner radii are integers. Every property starts with a
 * default, so a new instance is already a complete theme.
 */
namespace Aspire.Common.Models;

public class AppCustomization
{
    public string CardBackgroundColorLightMode { get; set; } = "#ecf4ff";
    public string CardBackgroundColorDarkMode { get; set; } = "#363638";

    public string SlideOutBackgroundColorLightMode { get; set; } = "#FFFFFF";
    public string SlideOutBackgroundColorDarkMode { get; set; } = "#2f2f2f";

    public string ButtonShadowColorLightMode { get; set; } = "#565654";
    public string ButtonShadowColorDarkMode { get; set; } = "#FFA9A9A9";

    public string PopupPageBackgroundColorLightMode { get; set; } = "#FFFFFF";
    public string PopupPageBackgroundColorDarkMode { get; set; } = "#1c1c1e";

    public string TextColorLightMode { get; set; } = "#000000";
    public string TextColorDarkMode { get; set; } = "#FFFFFF";

    public string UnselectedBottomNavBarItemColorLightMode { get; set; } = "#80000000";
    public string UnselectedBottomNavBarItemColorDarkMode { get; set; } = "#80FFFFFF";

    /// <summary>
    /// Selected nav bar items default to the same blue in both modes, matching the
    /// PrimaryAccentColor default.
    /// </summary>
    public string SelectedBottomNavBarItemColorLightMode { get; set; } = "#0175d9";
    public string SelectedBottomNavBarItemColorDarkMode { get; set; } = "#0175d9";

    public string PrimaryAccentColor { get; set; } = "#0175d9";
    public string MoreMenuIconColor { get; set; } = "#0175d9";

    /// <summary>
    /// All radii default to 12 except TrainingSearchHeaderCornerRadius, which defaults to 16.
    /// </summary>
    public int GlobalCardCornerRadius { get; set; } = 12;
    public int GlobalPopupPageCornerRadius { get; set; } = 12;
    public int MoreMenuBrandImageCornerRadius { get; set; } = 12;
    public int DraggablePopupTopPillCornerRadius { get; set; } = 12;
    public int TextInputCornerRadius { get; set; } = 12;
    public int MoreMenuZoomedOutCornerRadius { get; set; } = 12;
    public int TrainingSearchHeaderCornerRadius { get; set; } = 16;
}
