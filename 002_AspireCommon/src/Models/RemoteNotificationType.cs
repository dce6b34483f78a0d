/*
 * Notification kinds are numbered 0 (Course) to 8 (Marketing) and Unset is -1, so a zero default
 * reads as Course.
 */
using NLog;

namespace Aspire.Common.Models
{
    public enum RemoteNotificationType
    {
        Course = 0,
        Event = 1,
        LearningPlan = 2,
        Announcement = 3,
        ESign = 4,
        Reference = 5,
        Test = 6,
        Survey = 7,
        Marketing = 8,
        Unset = -1
    }
}
