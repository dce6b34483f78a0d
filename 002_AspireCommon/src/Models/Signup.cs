/*
 * Holds an announcement's title, active date and immediacy as strings, and a signup result whose
 * RosterID stays -1 unless it is set.
 */
namespace Aspire.Common.Models;

public class AnnouncementPackage
{
    public string title { get; set; } = string.Empty;
    public string activedate { get; set; } = string.Empty;
    public string immediate { get; set; } = string.Empty;
    
}

public class SignupResult
{
    public bool isExists { get; set; }
    public int RosterID { get; set; } = -1;
    public string DynUpdatedColumns { get; set; } = string.Empty;
    public bool UsrCreationMailHold { get; set; }
    public string nhp { get; set; } = string.Empty;
}
