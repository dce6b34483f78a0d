/*
 * Chooses between the default input look and the CaldanexModern style.
 */
namespace Aspire.Common.Components
{
    public enum InputStyle
    {
        Default,
        CaldanexModern
    }
}
