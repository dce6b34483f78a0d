/*
 * Retrieves pending tasks, either as a count or as a full list.
 */
using Aspire.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface IPendingTasksService
    {
        Task<int> GetCountOfPendingTasks();
        Task<List<PendingTask>> GetPendingTasks();
    }
}
