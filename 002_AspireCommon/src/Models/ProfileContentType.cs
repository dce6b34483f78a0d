/*
 * Profile section kinds, numbered 0 to 4 from UserHeader to Preferences.
 */
namespace Aspire.Common.Models
{
    public enum ProfileContentType
    {
        UserHeader = 0,
        Skills = 1,
        Actions = 2,
        Entry = 3,
        Preferences = 4
    }
}
