using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    /// <summary>
    /// Wraps the commands related to push notifications.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Omitting clear passes false.
        /// </summary>
        Task<bool> UpdateDeviceToken(bool clear = false);
    }
}
