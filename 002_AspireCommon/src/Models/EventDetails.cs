/*
 * Holds one event's details and derives display strings from the raw StartDate and EndDate text.
 * Each derived getter parses the string again on every read with DateTime.Parse, which uses the
 * current culture, and then formats one part of the result. On a parse failure the getter logs
 * through AppLogger.LogError, passing its own name, "get", the exception and the raw date string,
 * and returns "". Composite tags call the simpler getters, so one bad StartDate can log several
 * errors from a single read.
 */
using Aspire.Common.Utilities;

namespace Aspire.Common.Models;

public class EventDetails
{
    public double Id { get; set; }
    public double RosterId { get; set; }
    public double RosterEventId { get; set; }
    public string Title { get; set; }= string.Empty;
    public string StartDate { get; set; }= string.Empty;
    public string EndDate { get; set; }= string.Empty;
    public string TimeZone { get; set; }= string.Empty;
    public string PhysicalLocation { get; set; }= string.Empty;
    public string Description { get; set; }= string.Empty;
    public string? JoinURL { get; set; }= string.Empty;
    public List<Instructor> Instructors { get; set; } = new();
    public double TestId { get; set; } = 0;
    public bool TookTest { get; set; } = false;
    /// <summary>
    /// SurveyId is a decimal while the other ids are doubles.
    /// </summary>
    public decimal SurveyId { get; set; } = 0;
    public bool TookSurvey { get; set; } = false;
    public bool AttendanceRequired { get; set; }
    public bool BitAttended { get; set; } = false;

    /// <summary>
    /// "MMM" gives the abbreviated month name in the current culture.
    /// </summary>
    public string StartMonth
    {
        get
        {
            try
            {
                DateTime studentDate = DateTime.Parse(StartDate);
                return studentDate.ToString("MMM");
            }
            catch (Exception ex)
            {
                // The raw StartDate goes into the log context so the failing text can be seen.
                AppLogger.LogError(nameof(StartMonth), "get", ex, new Dictionary<string, string>()
                {
                    { nameof(StartDate), StartDate }
                });
                return "";
            }
        }
    }

    public string StartDay
    {
        get
        {
            try
            {
                DateTime studentDate = DateTime.Parse(StartDate);
                // "dd" pads the day to two digits, so the fifth of a month gives "05".
                return studentDate.ToString("dd");
            }
            catch (Exception ex)
            {
                AppLogger.LogError(nameof(StartDay), "get", ex, new Dictionary<string, string>()
                {
                    { nameof(StartDate), StartDate }
                });
                return "";
            }
        }
    }
    
    public string StartDayTimeTag
    {
        get
        {
            // Joins day, month and time with newlines, for example "05\nMar\n2 PM". This calls
            // three getters, so an unparseable StartDate logs three errors and yields "\n\n".
            return $"{this.StartDay}\n{this.StartMonth}\n{this.StartTime}";
        }
    }
    public string StartDayTag
    {
        get
        {
            try
            {
                // "dddd, MMMM dd" gives the full weekday, the full month name and a two-digit day.
                string tagLine = DateTime.Parse(StartDate).ToString("dddd, MMMM dd");
                // The time range is appended only when PhysicalLocation has text. When it is null
                // or empty, the tag is the day and month alone.
                if (!string.IsNullOrEmpty(PhysicalLocation))
                {
                    tagLine += ", " + TimeTag;
                }
                return tagLine;
            }
            catch (Exception ex)
            {
                AppLogger.LogError(nameof(StartDayTag), "get", ex, new Dictionary<string, string>()
                {
                    { nameof(StartDate), StartDate }
                });
                return "";
            }
        }
    }

    public string StartTime
    {
        get
        {
            try
            {
                DateTime studentDate = DateTime.Parse(StartDate);
                // "h tt" gives the hour without minutes plus the AM/PM designator, so 14:30 gives
                // "2 PM". Minutes are dropped.
                return studentDate.ToString("h tt");
            }
            catch (Exception ex)
            {
                AppLogger.LogError(nameof(StartTime), "get", ex, new Dictionary<string, string>()
                {
                    { nameof(StartDate), StartDate }
                });
                return "";
            }
        }
    }

    public string EndTime
    {
        get
        {
            try
            {
                DateTime studentDate = DateTime.Parse(EndDate);
                return studentDate.ToString("h tt");
            }
            catch (Exception ex)
            {
                AppLogger.LogError(nameof(EndTime), "get", ex, new Dictionary<string, string>()
                {
                    { nameof(EndDate), EndDate }
                });
                return "";
            }
        }
    }

    public string LocationTag
    {
        // Turns a null location into "" so that bindings never get null.
        get { return (PhysicalLocation == null) ? "" : PhysicalLocation; }
    }

    public string TimeTag
    {
        // If either side fails to parse, that side is "", so a bad EndDate gives something like "2
        // PM - ".
        get { return StartTime + " - " + EndTime; }
    }
}

public class Instructor
{
    /// <summary>
    /// The defaults show "???" and a bundled image file name until real values are assigned.
    /// </summary>
    public string name { get; set; } = "???";
    public string Role { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Image { get; set; } = "account_circle_outline.png";
}
