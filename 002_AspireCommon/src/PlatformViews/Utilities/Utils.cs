/*
 * Requests camera and microphone permission, plus storage read and write below Android API 32, one
 * prompt after another. The callback receives true only if every requested permission was granted.
 * The result is delivered through completion rather than the returned task, once per call when the
 * requests finish.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using SkiaSharp;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Aspire.Common.PlatformViews.Utilities;

public static class Utils
{
    public async static Task CheckCameraPermissions(Action<bool> completion)
    {
        var cameraStatus = await Permissions.RequestAsync<Camera>();
        var audioStatus = await Permissions.RequestAsync<Microphone>();

        // From API 32 on, storage permission is neither requested nor checked.
        if (!OperatingSystem.IsAndroidVersionAtLeast(32))
        {
            var readPermission = await Permissions.RequestAsync<StorageRead>();
            var writePermisstion = await Permissions.RequestAsync<StorageWrite>();
            if (cameraStatus == PermissionStatus.Granted && audioStatus == PermissionStatus.Granted &&
                readPermission == PermissionStatus.Granted && writePermisstion == PermissionStatus.Granted)
                completion(true);
            else
                completion(false);
            return;
        }
        if (cameraStatus == PermissionStatus.Granted && audioStatus == PermissionStatus.Granted)
            completion(true);
        else
            completion(false);
    }
}
