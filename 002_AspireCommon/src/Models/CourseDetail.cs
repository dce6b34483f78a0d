/*
 * Describes one course for display: banner, title, description, video link, survey id, flags for
 * sign-up, meeting and feedback, and its participants. RelatedCourses reuses CourseDetail, so a
 * course can nest other full course records, and every list starts empty.
 */
namespace Aspire.Common.Models;

public class CourseDetail
{
    public int Id { get; set; }
    public string BannerImageUrl { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int SurveyId { get; set; }
    public bool CanRequestMeeting { get; set; }
    public List<CourseParticipant> Participants { get; set; } = new();
    public bool CanSignUp { get; set; }
    public bool IsSignedUp { get; set; }
    public bool CanProvideFeedback { get; set; }

    /// <summary>
    /// Each element is a full CourseDetail with its own Participants and RelatedCourses lists.
    /// </summary>
    public List<CourseDetail> RelatedCourses { get; set; } = new();
    public string VideoUrl { get; set; } = string.Empty;
}

public class CourseParticipant
{
    public int Id { get; set; }
    public string ProfileUrl { get; set; }= string.Empty;
    public string FirstName { get; set; }= string.Empty;
    public string LastName { get; set; }= string.Empty;
    public string Company { get; set; }= string.Empty;
}
