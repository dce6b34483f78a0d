/*
 * Keeps one crash log as JSON in a single file under the app data directory and later uploads it.
 * SaveToDisk overwrites that file with the serialized log. RetrieveLog reads it back and returns
 * null when the file is missing, empty or unreadable. SaveToCloud posts the level and message,
 * then empties the file so the next RetrieveLog returns null. Disk errors in SaveToDisk and
 * RetrieveLog are logged through AppLogger instead of thrown.
 */
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using System.Text.Json;
using System.Threading.Tasks;

namespace Aspire.Common.Models;

public class MobileLog
{
    public int LogLevel { get; set; } = 4;
    public string Message { get; set; } = string.Empty;
}


public static class MobileLogService
{
    private static string _HardCrashFileName = "hardcrash.txt";

    /// <summary>
    /// Only one crash file exists, so each save replaces the previous log.
    /// </summary>
    private static string _FullCrashPath
    {
        get
        {
            return Path.Combine(FileSystem.AppDataDirectory, _HardCrashFileName);
        }
    }

    public static void SaveToDisk(MobileLog log)
    {
        var logJSON = JsonSerializer.Serialize<MobileLog>(log);
        try
        {
            File.WriteAllText(_FullCrashPath, logJSON);
        }
        catch (Exception ex)
        {
            AppLogger.LogError("MobileLogService", "SaveToDisk", ex);
        }
    }

    public static MobileLog? RetrieveLog()
    {
        MobileLog? log = null;
        try
        {
            if (File.Exists(_FullCrashPath))
            {
                var logJSON = File.ReadAllText(_FullCrashPath);
                // An emptied file, as SaveToCloud leaves it, counts as no log.
                if (!string.IsNullOrEmpty(logJSON))
                {
                    log = JsonSerializer.Deserialize<MobileLog>(logJSON);
                }
            }
        }
        catch (Exception ex)
        {
            AppLogger.LogError("MobileLogService", "RetrieveLog", ex);
        }
        return log;
    }

    public static async Task SaveToCloud(MobileLog log)
    {
        var url = "api/course/mobilelog";

        //Run anonymous if there is no client domain, like when logging in.
        if (string.IsNullOrEmpty(SessionService.CurrentClientDomain))
        {
            // An absolute URL replaces the relative path here.
            url = $"https://staticlink.learning-portal.example/api/course/mobilelog";
        }

        var result = await MobileRequest.PostRequest<object>(url, new
        {
            loglevel = log.LogLevel,
            Message = log.Message
        }, false);
        // If the post throws, this line is not reached and the saved log stays on disk.
        File.WriteAllText(_FullCrashPath, "");
    }
}
