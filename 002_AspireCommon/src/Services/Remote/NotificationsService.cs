/*
 * Registers or withdraws this device's notification token on the server, skipping the call when
 * the serialized request equals the last one cached in SessionService.CurrentNotifTokenPerms.
 */
using Aspire.Common.Utilities;
using System.Text.Json;


namespace Aspire.Common.Services.Remote
{
    public class NotificationsService : INotificationService
    {
        /// <summary>
        /// Returns true when the post succeeds or nothing changed. With clear set, hasPermission
        /// goes out as false and the cache is updated before the request, so a later identical
        /// clear is skipped even if this request fails.
        /// </summary>
        public async Task<bool> UpdateDeviceToken(bool clear = false)
        {
            // Every platform other than Android is sent as "i".
            var platform = DeviceInfo.Current.Platform == DevicePlatform.Android ? "a" : "i";

            var body = new
            {
                userToken = new
                {
                    hasPermission = !clear && SessionService.UserHasGivenNotificationPermission, // turning off or no permission will delete the user token
                    devicePlatform = platform,
                    NotificationToken = SessionService.CurrentNotificationToken,
                }
            };

            var jBody = JsonSerializer.Serialize(body);

            if (jBody == SessionService.CurrentNotifTokenPerms)
            {
                AppLogger.LogInformation("NotificationsService", "UpdateDeviceToken", "perms were not changed");
                return true;
            }
            if (clear)
                SessionService.CurrentNotifTokenPerms = jBody;

            // now to the actual work
            var json = await MobileRequest.PostRequest<List<object>>("api/mobile/setUserToken", body); //`/api/mobile/setUserToken` (used by registered users to save noticication tokens to Firebase)
            var success = false;
            // PostRequest yields null for rejected statuses, unparsable replies and exceptions;
            // only a non-null list counts as success and updates the cache.
            if (json != null)
            {
                success = true;
                SessionService.CurrentNotifTokenPerms = jBody;
            }

            return success;
        }
    }
}
