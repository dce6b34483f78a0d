/*
 * Event holds one roster event for a student: name, location, organizer, start and end as raw
 * strings, attendance, grading, status, time zone and tags. PickEvent is a smaller shape for
 * choosing an event, with the day and the time as separate strings.
 */
namespace Aspire.Common.Models;
#nullable enable
public class Event
{
    public string strEventName { get; set; }= string.Empty;
    public int pkeventID { get; set; }

    public string strLocation { get; set; }= string.Empty;

    public string strOrganizerName { get; set; }= string.Empty;

    /// <summary>
    /// The start and end times stay unparsed strings here. Any parsing is left to the code that
    /// uses them.
    /// </summary>
    public string dtmStart { get; set; }= string.Empty;

    public string dtmEnd { get; set; }= string.Empty;

    /// <summary>
    /// An int flag that starts at -1, so "never set" differs from 0.
    /// </summary>
    public int bitAttended { get; set; } = -1;

    public int intGrade { get; set; }
    public int intGradingOptions { get; set; }

    public string StudentStatus { get; set; }= string.Empty;

    public string strTZID { get; set; }= string.Empty;

    public int fkRosterID { get; set; }
    public int pkRosterEventID { get; set; }
    /// <summary>
    /// Tag ids and titles arrive as single strings and are not split here.
    /// </summary>
    public string TagIDs { get; set; }= string.Empty;
    public string TagTitles { get; set; }= string.Empty;
    public int intManualPassingGrade { get; set; }
    public bool bitClosed { get; set; }
    public string strColor { get; set; }= string.Empty;
    public bool bitAttRequired { get; set; }
}

public class PickEvent
{
    public int EventID { get; set; }
    public string EventName { get; set; }= string.Empty;
    public string StartDay { get; set; }= string.Empty;
    public string StartTime { get; set; }= string.Empty;
}
