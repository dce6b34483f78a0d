/*
 * Maps IconSet values to and from their Description attribute text, and parses member names,
 * falling back to IconSet.fab_42_Group when nothing matches.
 */
using System.ComponentModel;
using System.Reflection;

namespace Aspire.Common.Helpers;


public static class EnumHelper
{
    public static string GetEnumDescription(IconSet enumValue)
    {
        // For a value with no named member, such as a cast integer, ToString gives digits,
        // GetField returns null and the method returns an empty string.
        FieldInfo fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
        if (fieldInfo != null)
        {
            DescriptionAttribute attribute = fieldInfo.GetCustomAttribute(typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute != null)
            {
                return attribute.Description;
            }
        }
        return string.Empty;
    }

    public static IconSet GetEnumValueByDescription(string description)
    {
        foreach (IconSet enumValue in Enum.GetValues(typeof(IconSet)))
        {
            // Members are scanned in declaration order with case-sensitive == comparison; the
            // first match wins.
            if (GetEnumDescription(enumValue) == description)
            {
                return enumValue;
            }
        }
        return IconSet.fab_42_Group; // Return a default value if not found
    }
    public static IconSet GetEnumValueByIconName(string iconName)
    {
        // TryParse here is case-sensitive and also accepts numeric strings, even ones no member
        // defines.
        if (Enum.TryParse(iconName, out IconSet result))
        {
            return result;
        }
        return IconSet.fab_42_Group; // Return a default value if not found
    }
}
