/*
 * Reads the signed-in user's pending training tasks and their count through
 * MobileRequest.GetRequest with no query parameters, turning a null or empty reply into 0 or an
 * empty list.
 */
using Aspire.Common.Models;
using Aspire.Common.Utilities;

namespace Aspire.Common.Services.Remote
{
    public class PendingTasksService : IPendingTasksService
    {
        /// <summary>
        /// Only the first element's pendingCount is used; further elements are ignored.
        /// </summary>
        public async Task<int> GetCountOfPendingTasks()
        {
            var json = await MobileRequest.GetRequest<List<PendingTaskCount>>("api/mytraining/pendingTaskCount", new Dictionary<string, string>());
            var count = 0;
            if (json != null && json.Count > 0)
            {
                var result = json.First();
                count = result.pendingCount;
            }
            return count;
        }


        public async Task<List<PendingTask>> GetPendingTasks()
        {
            var json = await MobileRequest.GetRequest<List<PendingTask>>("api/mytraining/pendingTasks", new Dictionary<string, string>());
            // A new list is always returned, so callers never receive null.
            var dashboardTask = new List<PendingTask>();
            if (json != null && json.Count > 0)
            {
                dashboardTask.AddRange(json);
            }
            return dashboardTask;
        }
    }
}
