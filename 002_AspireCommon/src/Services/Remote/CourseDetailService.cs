/*
 * Fetches one course's details by id from the GetCourseDetails route, which answers with a list.
 * The first entry is mapped onto a CourseDetail. A null or empty answer yields a CourseDetail with
 * no fields set.
 */
using Aspire.Common.Models;
using Aspire.Common.Utilities;

namespace Aspire.Common.Services.Remote;

public class CourseDetailService : ICourseDetailService
{
    public async Task<CourseDetail> GetDetailsForCourseWithId(int id)
    {
        var parameters = new Dictionary<string, string>()
        {
            { "id", $"{id}" },
        };

        var courses = await MobileRequest.GetRequest<List<Course>>(APIEndpoint.GetCourseDetails, parameters, true);

        var courseDetail = new CourseDetail();

        if (courses != null && courses.Count > 0)
        {
            var course = courses.First();
            courseDetail.Id = course.pkMiniCourseID;
            courseDetail.Title = course.strMiniCourseName;
            // An empty image URL stays empty instead of going through
            // StringUtils.ValidateImageUrlString.
            courseDetail.BannerImageUrl = string.IsNullOrEmpty(course.strImageURL) ? string.Empty : StringUtils.ValidateImageUrlString(course.strImageURL);
        }

        return courseDetail;
    }
}
