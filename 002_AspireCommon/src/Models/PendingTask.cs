/*
 * Holds the display and action strings for one pending task, and a separate holder for the number
 * of pending tasks.
 */
namespace Aspire.Common.Models
{
    public class PendingTask
    {
        public string style { get; set; } = string.Empty;
        public string title { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string action { get; set; } = string.Empty;
        public string app_action { get; set; } = string.Empty;
        public string app_Status { get; set; } = string.Empty;
    }
    public class PendingTaskCount
    {
        public int pendingCount { get; set; }
    }
}
