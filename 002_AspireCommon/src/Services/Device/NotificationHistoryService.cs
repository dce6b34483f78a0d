/*
 * Keeps up to 20 remote notifications in memory, newest first, and mirrors them to a JSON file in
 * the app data directory. LoadHistory replaces the in-memory list with the file's contents, and
 * Append stamps, prepends, trims and rewrites the whole file. CheckAnnouncements compares an
 * incoming announcement batch with announcements saved in the last three days and appends it only
 * if something in it is new. All three share the public History list, so if Append runs before
 * LoadHistory, the file is overwritten with only the entries added since startup.
 */
using Aspire.Common.Models;
using Aspire.Common.Utilities;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace Aspire.Common.Services.Device
{
    public static class NotificationHistoryService
    {
        static string NOTIF_HIST_FILE_NAME = "notifhist.txt";
        static string NOTIF_HIST_PATH => Path.Combine(FileSystem.AppDataDirectory, NOTIF_HIST_FILE_NAME);

        public static List<RemoteNotification> History = new List<RemoteNotification>();
        /// <summary>
        /// Append trims one entry per call, so a history loaded with more than 20 items keeps its
        /// length instead of shrinking to this cap.
        /// </summary>
        static int MAX_HIST_COUNT = 20;
        public static void LoadHistory()
        {
            try
            {
                if (File.Exists(NOTIF_HIST_PATH))
                {
                    string json = File.ReadAllText(NOTIF_HIST_PATH);
                    // An empty file leaves the current History as it is, and a JSON null literal
                    // resets it to an empty list.
                    if (!string.IsNullOrEmpty(json))
                    {
                        var notifications = JsonSerializer.Deserialize<List<RemoteNotification>>(json);
                        if(notifications is null)
                            History = new List<RemoteNotification>();
                        else
                            History = notifications;
                    }
                }
            }
            catch(Exception ex) { AppLogger.LogError("NotificationHistoryService", "LoadHistory", ex); }
        }

        public static void Append(RemoteNotification notification)
        {
            try
            {
                // CheckAnnouncements reads SavedOn for its three-day window; the caller's object
                // is modified in place.
                notification.SavedOn = DateTime.Now;
                
                History.Insert(0, notification);
                if (History.Count > MAX_HIST_COUNT)
                {
                    // Example: with 20 items, the 21st goes in at index 0 and index 20 is removed,
                    // which drops the oldest entry.
                    History.RemoveAt(History.Count - 1);
                }

                // The full list is written on every call; a failed write is only logged, so memory
                // can then hold entries the file lacks.
                var json = JsonSerializer.Serialize(History);
                File.WriteAllText(NOTIF_HIST_PATH, json);
            }
            catch(Exception ex) { AppLogger.LogError("NotificationHistoryService", "Append", ex); }
        }
        /// <summary>
        /// Returns the stored notification when an incoming announcement carries at least one new
        /// item, and null for no new items or any other type. Type is compared with the enum's
        /// integer as a string. Malformed JSON is not caught here and reaches the caller.
        /// </summary>
        public static RemoteNotification? CheckAnnouncements(string dataJson)
        {
            var notification = JsonSerializer.Deserialize<RemoteNotification>(dataJson);
            if(notification is not null)
            {               
                if (notification.Type == ((int)RemoteNotificationType.Announcement).ToString()) // ANNOUNCEMENT
                {
                    var announcements = new List<RemoteNotification>();
                    foreach (var n in History)
                    {
                        if (n.Type == ((int)RemoteNotificationType.Announcement).ToString() && n.SavedOn >= DateTime.Now.AddDays(-3))
                        {
                            // A saved announcement's JSONStringExtraData holds a serialized list
                            // of the individual announcement items it carried.
                            var ann = JsonSerializer.Deserialize<List<RemoteNotification>>(n.JSONStringExtraData) ?? new List<RemoteNotification>();
                            announcements.AddRange(ann);
                        }
                    }

                    var newAnnouncements = JsonSerializer.Deserialize<List<RemoteNotification>>(notification.JSONStringExtraData) ?? new List<RemoteNotification>();
                    var newNotifsToAppend = new List<RemoteNotification>();

                    foreach (var newAnn in newAnnouncements)
                    {

                        // Each item's own extra data is an AnnouncementPackage. An immediate value
                        // of "1" makes the item count as new even when a saved item has the same
                        // Type and TypeID.
                        var package = JsonSerializer.Deserialize<AnnouncementPackage>(newAnn.JSONStringExtraData) ?? new AnnouncementPackage();

                        bool found = false;
                        foreach(var existingAnn in announcements)
                        {
                            var isimmediate = package.immediate == "1";
                            if (existingAnn.Type == newAnn.Type && existingAnn.TypeID == newAnn.TypeID && !isimmediate)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // The extra data is overwritten with just the package title, so the
                            // stored batch keeps titles, and later checks match on Type and TypeID
                            // only.
                            newAnn.JSONStringExtraData = package.title;
                            newNotifsToAppend.Add(newAnn);
                        }     
                    }

                    if (newNotifsToAppend.Count > 0)
                    {
                        // Only a single new item replaces the title and body with the localized
                        // heading and that item's title; several new items keep the incoming text.
                        if(newNotifsToAppend.Count == 1)
                        {
                            notification.Title = LanguageService.Instance["Announcement"];
                            notification.Body = newNotifsToAppend[0].JSONStringExtraData;

                        }
                        // Example: in an incoming batch of three items where two match
                        // announcements saved within three days, the notification is stored and
                        // returned listing only the third.
                        notification.JSONStringExtraData = JsonSerializer.Serialize(newNotifsToAppend);
                        Append(notification);
                        return notification;
                    }
                }               
            }
            return null;
        }
    }
}
