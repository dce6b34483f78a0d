/*
 * Fetches details for one course ID fixed at construction. It keeps the latest result in
 * CourseDetails and also returns it, and that result may be null.
 */
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;

namespace Aspire.Common.ViewModels;

public class CourseDetailViewModel
{
    private readonly ICourseDetailService _CourseDetailService;
    private readonly int _CourseId;
    public CourseDetail? CourseDetails { get; private set; }

    public CourseDetailViewModel(ICourseDetailService courseDetailService, int courseID)
    {
        _CourseDetailService = courseDetailService;
        _CourseId = courseID;
    }

    public async Task<CourseDetail?> GetCourseDetail()
    {
        var details = await _CourseDetailService.GetDetailsForCourseWithId(_CourseId);
        CourseDetails = details;
        return details;
    }
}
