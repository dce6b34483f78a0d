namespace Aspire.Common.Models;

/// <summary>What a survey refers to, the refType of the portal's LoadSurveyForModal (its numbers are not shown in the code).</summary>
public static class SurveyType
{
    /// <summary>
    /// A const is copied into callers at compile time, so changing it needs them rebuilt.
    /// </summary>
    public const int Event = 2;
}
