/*
 * Shapes an attendee-list result as three typed arrays (attendees, waiting list, event data) plus
 * an untyped lastSyncedDate array. Each array starts empty, so code that reads an unset result
 * loops over nothing instead of failing on null.
 */
namespace Aspire.Common.Models;

public class AttendeeListReturn
{
    /// <summary>
    /// Every array defaults to Array.Empty, which is a shared zero-length instance, so an empty
    /// result makes no new allocation.
    /// </summary>
    public Attendee[] attendees { get; set; } = Array.Empty<Attendee>(); 
    public Waitinglist[] waitingList { get; set; } = Array.Empty<Waitinglist>(); 
    public Eventdata[] eventData { get; set; } = Array.Empty<Eventdata>(); 
    public object[] lastSyncedDate { get; set; } = Array.Empty<object>(); 
}

public class Attendee
{
    public string Attendance { get; set; } = string.Empty; 

    public string DispName { get; set; }= string.Empty; 

    public string strFName { get; set; }= string.Empty; 

    public string strLName { get; set; }= string.Empty; 

    public string strDepartment  { get; set; }= string.Empty; 

    public string strProperty { get; set; }= string.Empty; 

    public string strTitle { get; set; }= string.Empty; 

    public string strEmail  { get; set; }= string.Empty; 

    public string MentorEmail  { get; set; }= string.Empty; 

    public string SecondarySupervisoremail  { get; set; }= string.Empty; 

    /// <summary>
    /// This field holds text, not a number, despite its int prefix.
    /// </summary>
    public string intGrade { get; set; }= string.Empty; 

    public int intAttendance { get; set; } 

    public int GradingOpts { get; set; } 

    public string Status  { get; set; }= string.Empty; 
    public string strInterestRating {get;set;}= string.Empty;
    public int pkRosterEventID { get; set; } 
    public bool bitAttended { get; set; } 


    public string ExternalStatus  { get; set; }= string.Empty; 

    public string RegistrantKey  { get; set; }= string.Empty; 

    public string ProviderName  { get; set; }= string.Empty; 
    public int decRosterID { get; set; } 
    /// <summary>
    /// dtmHired and ReporttoEmail are untyped objects with no initializer, so they stay null until
    /// something assigns them.
    /// </summary>
    public object dtmHired { get; set; } 

    public object ReporttoEmail { get; set; } 
    /// <summary>
    /// If this is never set it keeps default(DateTime), which is DateTime.MinValue.
    /// </summary>
    public DateTime JoinTime { get; set; } 
    public int JoinDuration { get; set; } 
    public int intOnlineStatus { get; set; } 
}

public class Waitinglist
{
    /// <summary>
    /// The only member is an integer property named by a single underscore.
    /// </summary>
    public int _ { get; set; } 
}

public class Eventdata
{
    public string strEventName { get; set; }= string.Empty; 
    public string strIntegrationEventID { get; set; }= string.Empty; 
    public DateTime dtmStart { get; set; } 
    public int UnivID { get; set; } 
}
