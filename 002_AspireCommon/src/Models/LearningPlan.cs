/*
 * Models learning plans: a plan summary with step counts and position, a details result that pairs
 * plan headers with their steps, the step and short-plan records, and LPStepData for the data a
 * single opened step needs. Most ids and status codes start at -1, so unset values differ from
 * real ones. Two step members are marked [JsonIgnore] and are client-only state.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Aspire.Common.Models;
#nullable enable
public class LearningPlan
{
    public int pkPlanID { get; set; }

    public string strName { get; set; }= string.Empty;

    public string strDescription { get; set; }= string.Empty;

    public string strLogo { get; set; }= string.Empty;

    public int fkCourseID { get; set; }

    public string dtmcompleteBy { get; set; }= string.Empty;
    /// <summary>
    /// Total, assigned and completed step counts are stored as given. Nothing here derives one
    /// count from another or checks that they agree.
    /// </summary>
    public int intTotalSteps { get; set; }
    public int intTotalAssigned { get; set; }
    public int intTotalCompleted { get; set; }
    public int intPosition { get; set; }
    public int hasContainer {get;set;}
}

public class LearningPlanDetails
{
    /// <summary>
    /// LP and Steps start empty. This class does not link steps to plans itself.
    /// </summary>
    public List<LearningPlanShort> LP { get; set; } = new();
    public List<LearningPlanStep> Steps { get; set; } = new();
}

public class LearningPlanStep
{
    public int pkStepID { get; set; }= -1;
    public int intType { get; set; }= -1;
    public string strName { get; set; }= string.Empty;
    public string strAction { get; set; }= string.Empty;
    public string strConditions { get; set; }= string.Empty;
    public string strStatus { get; set; }= string.Empty;
    public int intStatus { get; set; }= -1;
    public int stepRosID { get; set; }
    public string expiresOnDate { get; set; }= string.Empty;

    public string currentProgress { get; set; }= string.Empty;

    public int GenID { get; set; }= -1;
    public bool hasAccess {get;set;}
    /// <summary>
    /// [JsonIgnore] keeps System.Text.Json from writing or reading this value, so it only holds
    /// what client code assigns, starting at 0.
    /// </summary>
    [JsonIgnore]
    public double uiHeight { get; set; } = 0;
    
    /// <summary>
    /// Also skipped by System.Text.Json, so after deserialization this stays null until client code
    /// attaches the related short plan.
    /// </summary>
    [JsonIgnore]
    public LearningPlanShort? LPShort { get; set; }
}

public class LearningPlanShort
{
    public int pkPlanID { get; set; }= -1;
    public string strName { get; set; }= string.Empty;
    public string strDescription { get; set; }= string.Empty;
    public string strLogo { get; set; }= string.Empty;
    public int intStatus { get; set; }= -1;
    public string dtmExpired { get; set; }= string.Empty;

    /// <summary>
    /// isAccessable and isOwned are ints, not bools, and start at 0.
    /// </summary>
    public int isAccessable { get; set; }
    public int isOwned { get; set; }
}

public class LPStepData
{
    public string Title { get; set; }= "";
    public string Source { get; set; }= "";
    public string CloseCommand { get; set; }= "";
    public string Source2 { get; set; }= "";
    /// <summary>
    /// StpRosterID starts at -1, while the string fields start empty.
    /// </summary>
    public int StpRosterID { get; set; } = -1;
}
