/*
 * Lists four corner positions for a badge, plus a NotSet value.
 */
namespace Aspire.Common.Components
{
    public enum BadgePositions
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        NotSet
    }
}
