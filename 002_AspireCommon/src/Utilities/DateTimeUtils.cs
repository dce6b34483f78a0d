using System.Globalization;

namespace Aspire.Common.Utilities;

public static class DateTimeUtils
{
    /// <summary>
    /// A server date given in the named time zone (an IANA or Windows id), as device-local time. With no or an
    /// unknown zone the date is taken as local already.
    /// </summary>
    public static DateTime ConvertDateToLocalTimeZone(string date, string timeZoneId)
    {
        var parsed = DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        if (parsed.Kind != DateTimeKind.Unspecified)
            return parsed.ToLocalTime();
        if (string.IsNullOrWhiteSpace(timeZoneId) || !TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId.Trim(), out var zone))
            return parsed;
        return TimeZoneInfo.ConvertTime(parsed, zone, TimeZoneInfo.Local);
    }
}
