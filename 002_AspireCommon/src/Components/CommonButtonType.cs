/*
 * Enumerates four common button styles, with Unset as a fifth member.
 */
namespace Aspire.Common.Components
{
    public enum CommonButtonType
    {
        Elevated,
        Filled,
        Outlined,
        Text,
        Unset
    }
}
