// Stand-in for the Aspire portal server (see README): its data. The seed files in data/ are read at
// start and kept in memory while the server runs; every change (sign-ups, passwords, attendees,
// preferences, read announcements, uploads) lives here until it stops. Callers lock the store.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace AspireServer;

/// <summary>
/// Loads seven JSON arrays from the data folder when constructed and indexes the media tokens
/// listed under each company. Its static readers turn missing or mistyped values into empty text,
/// zero or false. Companies are matched by the first label of the request host and users by the
/// company's course id. A new id is one more than the larger of the floor and the largest id
/// present. Send records a mail in the outbox and prints it.
/// </summary>
public record Mail(string To, string Subject, string Body);

public class DataStore
{
    public JsonArray Companies { get; }
    public JsonArray Users { get; }
    public JsonArray Courses { get; }
    public JsonArray Events { get; }
    public JsonArray LearningPlans { get; }
    public JsonArray Resources { get; }
    public JsonArray Announcements { get; }

    /// <summary>What the server "emails" (welcome letters, reset passwords), newest last.</summary>
    public List<Mail> Outbox { get; } = new();

    /// <summary>Logs the app posted (api/course/mobilelog).</summary>
    public List<string> MobileLogs { get; } = new();

    /// <summary>Media-record tokens: the token, what it allows (type, genericId, rosterId, courseId).</summary>
    public Dictionary<string, JsonObject> MediaTokens { get; } = new();

    public string DataFolder { get; }
    public string UploadFolder { get; }

    public DataStore(string dataFolder, string uploadFolder)
    {
        DataFolder = dataFolder;
        UploadFolder = uploadFolder;
        Directory.CreateDirectory(uploadFolder);
        Companies = Load("companies");
        Users = Load("users");
        Courses = Load("courses");
        Events = Load("events");
        LearningPlans = Load("learningplans");
        Resources = Load("resources");
        Announcements = Load("announcements");
        foreach (var company in Companies)
        {
            foreach (var token in company!["mediaTokens"]?.AsArray() ?? new JsonArray())
            {
                MediaTokens[Str(token, "token")] = token!.AsObject();
            }
        }
    }

    JsonArray Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, name + ".json")))!.AsArray();

    public static string Str(JsonNode? node, string key) => node?[key] is JsonValue value && value.TryGetValue(out string? text) ? text : "";

    public static int Int(JsonNode? node, string key) => node?[key] switch
    {
        JsonValue value when value.TryGetValue(out int number) => number,
        JsonValue value when value.TryGetValue(out double number) => (int)number,
        _ => 0,
    };

    public static bool Bool(JsonNode? node, string key) => node?[key] is JsonValue value && value.TryGetValue(out bool flag) && flag;

    public static JsonArray Array(JsonNode node, string key)
    {
        if (node[key] is not JsonArray array)
        {
            array = new JsonArray();
            node[key] = array;
        }
        return array;
    }

    public static IEnumerable<JsonObject> Objects(JsonNode? array) => (array as JsonArray ?? new JsonArray()).OfType<JsonObject>();

    public static JsonObject? Find(JsonArray array, string key, int id) => Objects(array).FirstOrDefault(item => Int(item, key) == id);

    /// <summary>The company whose host name the request came to (the first label is the company's name).</summary>
    public JsonObject? CompanyForHost(string host)
    {
        var name = host.Split(':')[0].Split('.')[0];
        return Objects(Companies).FirstOrDefault(company => string.Equals(Str(company, "name"), name, StringComparison.OrdinalIgnoreCase));
    }

    public static int CourseIdOf(JsonObject company) => Int(company["info"], "pkCourseID");

    public JsonObject? User(int rosterId) => Find(Users, "RosterID", rosterId);

    public IEnumerable<JsonObject> UsersOf(JsonObject company) => Objects(Users).Where(user => Int(user, "courseID") == CourseIdOf(company));

    public JsonObject? UserByName(JsonObject company, string userName) =>
        UsersOf(company).FirstOrDefault(user => string.Equals(Str(user["details"], "UserName"), userName.Trim(), StringComparison.OrdinalIgnoreCase));

    public JsonObject? UserByEmail(JsonObject company, string email) =>
        UsersOf(company).FirstOrDefault(user => string.Equals(Str(user["details"], "Email"), email.Trim(), StringComparison.OrdinalIgnoreCase));

    public int NextId(JsonArray array, string key, int floor) => Math.Max(floor, Objects(array).Select(item => Int(item, key)).DefaultIfEmpty(0).Max()) + 1;

    public int NextRosterEventId() =>
        Objects(Events).SelectMany(item => Objects(item["attendees"])).Select(attendee => Int(attendee, "pkRosterEventID")).DefaultIfEmpty(9000).Max() + 1;

    public static string NewPassword() => "Asp" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant() + "!";

    public void Send(string to, string subject, string body)
    {
        Outbox.Add(new Mail(to, subject, body));
        Console.WriteLine($"[mail to {to}] {subject}: {body}");
    }
}
