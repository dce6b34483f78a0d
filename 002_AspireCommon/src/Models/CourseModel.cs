/*
 * Holds one mini-course record with progress counters, status codes and flags. Its date-like
 * fields (dtmExpired, dtmValidated, dtmstarted, dtmcompleted) are kept as strings and are never
 * parsed here. Some flags are bools and some are ints.
 */
namespace Aspire.Common.Models;
#nullable enable
public class Course
{
    public string dtmExpired { get; set; }= string.Empty;
    public string dtmValidated { get; set; }= string.Empty;
    public string strMiniCourseName { get; set; }= string.Empty;
    public string strImageURL { get; set; }= string.Empty;
    public int pkMiniCourseID {get;set;}
    public int OwnedCourse {get;set;}
    public int intLAstPageVisited {get;set;}
    public string dtmstarted { get; set; }= string.Empty;
    public string dtmcompleted { get; set; }= string.Empty;
    public string MiniCoursePreReqNotCompleted { get; set; }= string.Empty;
    public int intAuthor {get;set;}
    public bool bitAllowWiki {get;set;}
    public int intstatus {get;set;}
    public int CommentPosted {get;set;}
    public int TotalPages {get;set;}
    /// <summary>
    /// TotalPages and TotalPagesVisted are plain counters. Nothing here links them or keeps them
    /// within a range.
    /// </summary>
    public int TotalPagesVisted {get;set;}
    public int hasContainer {get;set;}
    public bool bitMobile {get;set;}
    /// <summary>
    /// Tag ids and tag names each arrive as a single string. This class does not split them.
    /// </summary>
    public string strTagIDs { get; set; }= string.Empty;
    public string strTagNames { get; set; }= string.Empty;
}
