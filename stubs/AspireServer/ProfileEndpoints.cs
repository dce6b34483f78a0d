// Stand-in for the Aspire portal server (see README): what the app asks after sign-in — preferences,
// device token, roles, menus, dashboard, pending tasks, profile, announcements (ENDPOINTS.md 9-20, 43-44).
using System.Text.Json.Nodes;
using static AspireServer.DataStore;

namespace AspireServer;

public static class ProfileEndpoints
{
    static readonly string[] ProfileFields =
        { "FirstName", "LastName", "Email", "Country", "City", "State", "PostalCode", "PhoneNumber", "Title", "Property", "Department", "Skills" };

    public static void Map(WebApplication app, Portal portal)
    {
        var store = portal.Store;

        app.MapGet("api/mytraining/user/preferences", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var languages = Objects(company["languages"]).Where(language => Array(user, "languages").Any(id => (int)id! == Int(language, "Id"))).ToList();
            var current = languages.FirstOrDefault(language => Int(language, "Id") == Int(user["preferences"], "languageId"));
            return Portal.Json(new JsonObject
            {
                ["IsDarkModeOn"] = Bool(user["preferences"], "IsDarkModeOn"),
                ["CurrentLanguage"] = Str(current, "Description"),
                ["AvailableCultures"] = new JsonArray(languages.Select(language => (JsonNode)language.DeepClone()).ToArray()),
            });
        }));

        app.MapPost("api/mytraining/user/savepreferences", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
            {
                var languageId = Int(body, "languageId");
                if (!Array(user, "languages").Any(id => (int)id! == languageId))
                {
                    return Portal.Json(false);
                }
                user["preferences"] = new JsonObject { ["IsDarkModeOn"] = Int(body, "isDarkModeOn") == 1, ["languageId"] = languageId };
                return Portal.Json(true);
            });
        });

        app.MapPost("api/mobile/setUserToken", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
            {
                var given = body["userToken"];
                var tokens = Array(user, "deviceTokens");
                foreach (var old in Objects(tokens).Where(token => Str(token, "devicePlatform") == Str(given, "devicePlatform")).ToList())
                {
                    tokens.Remove(old);
                }
                if (Bool(given, "hasPermission") && Str(given, "NotificationToken") != "")
                {
                    tokens.Add(new JsonObject { ["devicePlatform"] = Str(given, "devicePlatform"), ["NotificationToken"] = Str(given, "NotificationToken") });
                }
                return Portal.Json(tokens);
            });
        });

        app.MapGet("api/userprofile", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonObject { ["Roles"] = new JsonArray(Objects(company["roles"]).Where(role => Str(role, "Name") == Str(user, "role")).Select(role => (JsonNode)role.DeepClone()).ToArray()) })));

        app.MapGet("api/roles", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(company["angularRoles"]).Where(role => Str(role, "RoleName") == Str(user, "role")).Select(role => (JsonNode)role.DeepClone()).ToArray()))));

        // A menu item with a "role" is shown to that role only.
        app.MapGet("api/mobile/menus", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Objects(company["menus"]).Where(menu => Str(menu, "role") is "" || Str(menu, "role") == Str(user, "role"))
                .Select(menu => (JsonNode)menu.DeepClone()).ToArray()))));

        app.MapGet("api/mobile/dashboard", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var dashboard = company["dashboard"]!.DeepClone().AsArray();
            foreach (var item in Objects(dashboard).SelectMany(section => Objects(section["Items"])))
            {
                var kind = Str(item, "TileType") switch { "EventSearch" => "event", "CourseSearch" => "course", "LearningPlanSearch" => "learningplan", _ => "" };
                if (kind != "")
                {
                    item["PastDueCount"] = Progress.Metadata(store, user, kind).PastDue;
                }
            }
            return Portal.Json(dashboard);
        }));

        app.MapGet("api/mytraining/pendingTaskCount", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(new JsonObject { ["pendingCount"] = Progress.PendingTasks(store, user).Count(task => Str(task, "style") != "LPType0") }))));

        app.MapGet("api/mytraining/pendingTasks", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(Progress.PendingTasks(store, user).Select(task => task.DeepClone()).ToArray()))));

        app.MapGet("api/mytraining/user/details", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(user["details"]!.DeepClone()))));

        app.MapPost("api/mytraining/user/details", async (HttpContext context) =>
        {
            var body = await Portal.Body(context);
            return portal.ForUser(context, (company, user) =>
            {
                // The user name stays: it is what the person signs in with.
                foreach (var field in ProfileFields.Where(field => body[field] is JsonValue))
                {
                    user["details"]![field] = Str(body, field);
                }
                return Portal.Json(true);
            });
        });

        app.MapGet("api/mytraining/user/GetUserBasicDetail", (HttpContext context) => portal.ForUser(context, (company, user) =>
            Portal.Json(new JsonArray(new JsonObject
            {
                ["FirstName"] = Str(user["details"], "FirstName"),
                ["LastName"] = Str(user["details"], "LastName"),
                ["profileImgUrl"] = Str(user, "profileImgUrl"),
                ["intTotalPoint"] = Int(user, "intTotalPoint") + 10 * Progress.CompletedCourses(store, user),
            }))));

        app.MapGet("api/Announce/GetAnnouncementForModal", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            var popUpOnly = Portal.Query(context, "PopUpOnly") == 1;
            var id = Portal.Query(context, "AnnounceID");
            var read = Array(user, "readAnnouncements").Select(node => (int)node!).ToHashSet();
            var shown = Objects(store.Announcements)
                .Where(announcement => id > 0 ? Int(announcement, "pkAnnounceID") == id : !read.Contains(Int(announcement, "pkAnnounceID")) && (!popUpOnly || Bool(announcement, "bitPopUp")))
                .OrderByDescending(announcement => Int(announcement, "pkAnnounceID"))
                .Select(announcement => new JsonObject
                {
                    ["pkAnnounceID"] = Int(announcement, "pkAnnounceID"),
                    ["Style"] = Str(announcement, "Style"),
                    ["strTitle"] = Str(announcement, "strTitle"),
                    ["strMessage"] = Str(announcement, "strMessage"),
                }).ToList();
            user["lastShownAnnouncements"] = new JsonArray(shown.Select(announcement => (JsonNode)Int(announcement, "pkAnnounceID")).ToArray());
            return Portal.Json(new JsonArray(shown.ToArray<JsonNode>()));
        }));

        app.MapGet("api/Announce/MarkAnnouncementAsRead", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            // lastID marks that announcement and the older ones read; 0 (what the app sends) marks those last shown.
            var lastId = Portal.Query(context, "lastID");
            var marked = lastId > 0
                ? Objects(store.Announcements).Select(announcement => Int(announcement, "pkAnnounceID")).Where(id => id <= lastId).ToList()
                : Array(user, "lastShownAnnouncements").Select(node => (int)node!).ToList();
            var read = Array(user, "readAnnouncements");
            foreach (var id in marked.Where(id => !read.Any(node => (int)node! == id)))
            {
                read.Add(id);
            }
            return Portal.Json(marked.Count > 0);
        }));
    }
}
