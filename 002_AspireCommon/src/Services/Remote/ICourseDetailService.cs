/*
 * Asynchronously loads a CourseDetail for a course by its integer id.
 */
using Aspire.Common.Models;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface ICourseDetailService
    {
        Task<CourseDetail> GetDetailsForCourseWithId(int id);
    }
}
