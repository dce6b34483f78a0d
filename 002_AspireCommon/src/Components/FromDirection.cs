/*
 * A two-valued direction, Left or Right, for something coming from a side.
 */
namespace Aspire.Common.Components
{
    public enum FromDirection
    {
        Left,
        Right
    }
}
