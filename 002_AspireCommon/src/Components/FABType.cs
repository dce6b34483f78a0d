/*
 * Enumerates FAB sizes and extended variants, with a trailing Unset member.
 */
namespace Aspire.Common.Components
{
    public enum FABType
    {
        Small,
        Regular,
        Large,
        MiniExtended,
        Extended,
        Unset
    }
}
