/*
 * Describes dashboard sections: each section has a name, a component type string and a list of
 * tiles, and each tile carries an icon, a route URL, query parameters and a past-due count.
 * DashboardComponentTypes names three layout strings as constants.
 */
namespace Aspire.Common.Models;

public class DashboardComponentModel
{
    public string SectionName { get; set; } = string.Empty;
    public string ComponentType { get; set; } = string.Empty;
    public List<DashboardItemModel> Items { get; set; } = new();
}

public class DashboardItemModel
{
    public string Name { get; set; } = string.Empty;
    public string Icon { get; set; }= string.Empty;
    public string TileType { get; set; }= string.Empty;
    public int PastDueCount { get; set; }
    public string URL { get; set; }= string.Empty;
    public string QueryParams { get; set; }= string.Empty;
}

/// <summary>
/// Holds only constants. The values are the literal strings shown, not enum members.
/// </summary>
public class DashboardComponentTypes
{
    public const string VerticalList = "Vertical_List";
    public const string HorizontalList = "Horizontal_List";
    public const string Carousel = "Carousel";

}
