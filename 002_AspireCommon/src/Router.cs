/*
 * Route names held as string constants. RoutingDashboard derives from Routing, so both the
 * top-level names and the dashboard detail names can be reached through RoutingDashboard.
 */
namespace Aspire.Common;

public class Routing
{
	public const string Dashboard = "Dashboard";
	public const string Profile = "Profile";
	public const string MoreMenu = "MoreMenu";
	public const string Catalog = "Catalog";
	public const string PendingTasks = "PendingTasks";
	/// <summary>
	/// Here and for LPSearch the value differs from the constant's name, and the value is what the
	/// route string contains.
	/// </summary>
	public const string Help = "CaldanexHelp";
	public const string EventSearch = "EventSearch";
	public const string LPSearch = "LearningPlanSearch";
	public const string CourseSearch = "CourseSearch";
	public const string MentorHub = "MentorHub";
}

public class RoutingDashboard : Routing
{
	public const string Event = "Event";
	public const string LearningPlan = "LearningPlan";
	public const string Course = "Course";
	public const string Reference = "Reference";
	public const string ESign = "ESign";
	public const string Survey = "Survey";
	public const string Test = "Test";
	public const string VideoResponse = "VideoResponse";
	public const string PickEvent = "PickEvent";
	public const string Greeting = "Greeting";
	public const string Resource = "Resource";
	public const string CourseDetail = "CourseDetail";
}
