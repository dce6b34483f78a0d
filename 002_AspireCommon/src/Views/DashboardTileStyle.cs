/*
 * Layout of dashboard tiles: horizontal, vertical, or as a carousel.
 */
namespace Aspire.Common.Views
{
    public enum DashboardTileStyle
    {
        Horizontal,
        Vertical,
        Carousel
    }
}
