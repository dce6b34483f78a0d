using Aspire.Common.Models;

namespace Aspire.Common.Services.Remote;

public class CourseDetailService : ICourseDetailService
{
    public async Task<CourseDetail> GetDetailsForCourseWithId(int id)
    {
        await Task.Delay(500);

        var courseDetail = new CourseDetail();

        return courseDetail;
    }
}
