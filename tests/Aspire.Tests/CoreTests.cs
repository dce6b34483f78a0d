/*
 * Runs the app's core services directly, with no pages: the saved sign-in token, an event's
 * completion in its own time zone, recording times, the per-roster and encrypted speech store,
 * deep-link sorting, app messages, the log file, announcement pushes, and a photo sent to a
 * desktop page over the media-record socket. The constructor points ASPIRE_DATA_DIR at a new
 * temporary folder before each test and Dispose restores the earlier value, so the log and
 * database files those services write land in that folder. The last test also needs the server
 * fixture started and SessionService.CurrentClientDomain pointed at its host.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Json;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Services.Remote;
using System.Net.WebSockets;
using System.Text;
using Aspire.Plugin.Utilities;
using Xunit;

namespace Aspire.Tests;

/// <summary>The app's core jobs through its own services, with its data in a fresh folder.</summary>
public class CoreTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    readonly string _dataFolder = Directory.CreateTempSubdirectory("aspire-core-").FullName;
    /// <summary>
    /// This may be null, and setting the variable back to null removes it.
    /// </summary>
    readonly string? _formerDataFolder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");

    public CoreTests() => Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", _dataFolder);

    public void Dispose() => Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", _formerDataFolder);

    /// <summary>
    /// The token carries the roster ID as its sid claim and has no signing credentials. notBefore
    /// is set two hours before expiry, so it stays earlier than expiry even for a token that has
    /// already expired. For example, an expiry five minutes ago gives a notBefore of two hours and
    /// five minutes ago.
    /// </summary>
    static string Token(int rosterId, DateTime expires) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
        claims: [new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid", rosterId.ToString())],
        notBefore: expires.AddHours(-2), expires: expires));

    [Fact]
    public async Task SessionReadsTheRosterIdAndExpiryOfTheSavedToken()
    {
        // With no token saved yet, the session counts as expired.
        Assert.True(await SessionService.IsAuthTokenExpired());

        // Saving the token must also set RosterID from the token's claim.
        await SessionService.SaveAuth(Token(4711, DateTime.UtcNow.AddHours(1)), "refresh-1");

        Assert.Equal(4711, SessionService.RosterID);
        Assert.Equal("refresh-1", await SessionService.GetCurrentRefreshToken());
        Assert.False(await SessionService.IsAuthTokenExpired());
        Assert.Equal(4711, await StringUtils.GetUserIDFromJWT());

        await SessionService.SaveAuth(Token(4711, DateTime.UtcNow.AddMinutes(-5)), "refresh-2");
        // A token that expired five minutes ago counts as expired.
        Assert.True(await SessionService.IsAuthTokenExpired());
    }

    [Theory]
    [InlineData("Asia/Tokyo")]
    [InlineData("America/Los_Angeles")]
    public void AnEventCountsAsDoneOnceItHasEndedInItsOwnTimeZone(string timeZone)
    {
        // The two zones are many hours apart, so reading the end time in the wrong zone would move
        // it far more than the 30 minutes the asserts allow.
        var zoneNow = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(timeZone));
        // The end time is written without an offset, so only strTZID tells which zone it is in.
        TrainingItem EndingAt(DateTime end) => new(new Event { pkeventID = 5, strEventName = "Kickoff", dtmEnd = end.ToString("yyyy-MM-ddTHH:mm:ss"), strTZID = timeZone, bitAttended = 1 });

        Assert.Equal(1, EndingAt(zoneNow.AddMinutes(-30)).CompletionProgress);
        Assert.Equal(0, EndingAt(zoneNow.AddMinutes(30)).CompletionProgress);
    }

    [Fact]
    public void ARecordingOfAnHourOrMoreShowsItsHours()
    {
        // 65 minutes is 3,900,000 ms, which shows as "01:05min".
        Assert.Equal("01:05min", StringUtils.MillisToString(65 * 60 * 1000));
        // 59 min 59 s is 3,599,000 ms, which still shows as minutes and seconds.
        Assert.Equal("59:59s", StringUtils.MillisToString((59 * 60 + 59) * 1000));
    }

    [Fact]
    public async Task DatabaseStoresAWrittenSpeechForTheSignedInRosterOnly()
    {
        SessionService.RosterID = 12;
        await DatabaseService.Current.Insert(new WrittenSpeech { Name = "Welcome", Content = "Good morning, team." });

        var mine = Assert.Single(await DatabaseService.Current.Get<WrittenSpeech>());
        // DecRosterID is filled from the session's RosterID when the speech is inserted.
        Assert.Equal(("Welcome", "Good morning, team.", 12), (mine.Name, mine.Content, mine.DecRosterID));

        SessionService.RosterID = 13;
        // Rows are filtered by the current roster, so roster 13 sees none of roster 12's speeches.
        Assert.Empty(await DatabaseService.Current.Get<WrittenSpeech>());

        var header = new byte[16];
        using (var file = new FileStream(DatabaseService.Current.DBPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            file.ReadExactly(header);
        // A plain SQLite file begins with this 16-byte header, so its absence shows the file is
        // stored encrypted.
        Assert.NotEqual("SQLite format 3\0", System.Text.Encoding.ASCII.GetString(header));
        // Opens the same file with a fixed key string and cipher compatibility 3. Reading a table
        // through this connection must fail.
        var withConstantKey = new SQLite.SQLiteConnection(new SQLite.SQLiteConnectionString(DatabaseService.Current.DBPath, true, "_##System.Byte[]##_", null, connection => connection.Execute("PRAGMA cipher_compatibility = 3"), null));
        Assert.ThrowsAny<Exception>(() => withConstantKey.Table<WrittenSpeech>().ToList());
        withConstantKey.Close();
    }

    [Theory]
    [InlineData("/mr/profilepicture-1", "photo", "profilepicture", -1)]
    [InlineData("/mr/learningplanvideoresponse42", "video", "learningplanvideoresponse", 42)]
    [InlineData("/mr/coursevideoresponse7?x=1", "video", "coursevideoresponse", 7)]
    [InlineData("/mr/8f2c1d", "audio", "", -1)]
    [InlineData("/Course/7/33", "course", "", -1)]
    [InlineData("/l-15", "learningplan", "", -1)]
    [InlineData("/e-9", "event", "", -1)]
    [InlineData("/3/4/resource", "resource", "", -1)]
    [InlineData("/resource/5", "resource", "", -1)]
    [InlineData("/12/survey", "survey", "", -1)]
    [InlineData("/survey/12", "survey", "", -1)]
    [InlineData("/abc/survey/def", "anonymoussurvey", "", -1)]
    [InlineData("/77/eSign", "esign", "", -1)]
    [InlineData("/content2/course/aspirecatalog/item/3", "catalog", "", -1)]
    [InlineData("/login", "", "", -1)]
    public void DeepLinksAreToldApartAndMediaRecordPathsGiveTheirUpload(string path, string kind, string method, int genericId)
    {
        var kinds = new Dictionary<string, bool>
        {
            ["photo"] = DeepLinkUtil.isPhotoResponse(path),
            ["video"] = DeepLinkUtil.isVideoResponse(path),
            ["audio"] = DeepLinkUtil.isAudioRecording(path),
            ["course"] = DeepLinkUtil.isCourseDeepLink(path),
            ["learningplan"] = DeepLinkUtil.isLearningPlanDeepLink(path),
            ["event"] = DeepLinkUtil.isEventDeepLink(path),
            ["resource"] = DeepLinkUtil.isResourceDeepLink(path),
            ["survey"] = DeepLinkUtil.isSurvey(path),
            ["anonymoussurvey"] = DeepLinkUtil.isAnonymousSurvey(path),
            ["esign"] = DeepLinkUtil.isESign(path),
            ["catalog"] = DeepLinkUtil.isAspireCatalogLink(path),
        };
        // Each path must match exactly the one predicate for its kind, and "/login" must match
        // none.
        Assert.Equal(kind == "" ? [] : [kind], kinds.Where(k => k.Value).Select(k => k.Key));
        // The combined predicate is true only for photo and video links.
        Assert.Equal(kind is "photo" or "video", DeepLinkUtil.isVideoPhotoResponse(path));

        // For example, "/mr/coursevideoresponse7?x=1" gives the method "coursevideoresponse" and
        // the ID 7. -1 means the piece has no ID.
        var lastPiece = path.GetLastURLPathFrom();
        Assert.Equal(method, StringUtils.GetUploadMethodFrom(lastPiece));
        Assert.Equal(genericId, StringUtils.GetGenericIdFrom(lastPiece));
    }

    [Fact]
    public void AMessageSentWithoutDataReachesItsListeners()
    {
        var recipient = new object();
        TalrarelMessage? received = null;
        AppMessagingService.Register(recipient, (_, message) => received = message.Value);

        // The first argument lands in ControlId and the second in MessageType, as the assert below
        // shows.
        AppMessagingService.Send("deep-link-received", "https://demo.learnportal.example/l-15");
        AppMessagingService.Unregister(recipient);
        // After Unregister, the listener must not run, so received keeps the first message.
        AppMessagingService.Send("deep-link-received", "ignored");

        Assert.Equal(("deep-link-received", "https://demo.learnportal.example/l-15"), (received?.ControlId, received?.MessageType));
    }

    [Fact]
    public async Task TheLogKeepsWhatWasLoggedAndSharesItsFile()
    {
        string? shared = null;
        // Captures the text the app shares, instead of showing it on a screen.
        Microsoft.Maui.Screen.Tell = text => shared = text;

        AppLogger.LogError("MobileRequest", "GET", "https://demo.yardiaspire.com/api/x, ERROR MSG: refused");
        AppLogger.LogInformation("LogToCloud", "AngularRoles", "stored", new { role = "superadmin" });
        await AppLogger.ShareLogs(false);

        var logs = await AppLogger.GetLogs();
        Assert.Contains("MobileRequest.GET: https://demo.yardiaspire.com/api/x, ERROR MSG: refused", logs);
        Assert.Contains("{\"role\":\"superadmin\"}", logs);
        // The shared text names the log file under the test's data folder.
        Assert.Contains(Path.Combine(_dataFolder, "logs", "aspire.log"), shared);
    }

    /// <summary>
    /// Builds a push whose extra data is a JSON list holding one announcement notification. That
    /// notification's own extra data is the serialised package, so the title is nested two
    /// serialisations deep.
    /// </summary>
    static string AnnouncementPush(int announcementId, string title, string immediate = "0") => JsonSerializer.Serialize(new RemoteNotification
    {
        Title = "New", Body = "You have announcements", Type = "3", TypeID = "0",
        JSONStringExtraData = JsonSerializer.Serialize(new List<RemoteNotification>
        {
            new() { Type = "3", TypeID = announcementId.ToString(), JSONStringExtraData = JsonSerializer.Serialize(new AnnouncementPackage { title = title, immediate = immediate }) },
        }),
    });

    [Fact]
    public void AnAnnouncementPushIsShownOnceUnlessImmediate()
    {
        NotificationHistoryService.History = new();

        var first = NotificationHistoryService.CheckAnnouncements(AnnouncementPush(31, "Office closed Friday"));
        // The first push comes back with the title "Announcement" and the package title as its
        // body.
        Assert.Equal(("Announcement", "Office closed Friday"), (first?.Title, first?.Body));

        NotificationHistoryService.History = new();
        // The history is reloaded from storage, so the next check proves the seen ID was saved.
        NotificationHistoryService.LoadHistory();
        // The same announcement ID is not shown a second time.
        Assert.Null(NotificationHistoryService.CheckAnnouncements(AnnouncementPush(31, "Office closed Friday")));
        Assert.NotNull(NotificationHistoryService.CheckAnnouncements(AnnouncementPush(32, "New policy")));
        // immediate "1" shows the announcement again even though its ID was already seen.
        Assert.NotNull(NotificationHistoryService.CheckAnnouncements(AnnouncementPush(31, "Office closed Friday", immediate: "1")));
    }

    static async Task<string> Receive(ClientWebSocket socket)
    {
        // Each message is read with a single ReceiveAsync into a 16 KB buffer.
        var buffer = new byte[16 * 1024];
        while (true)
        {
            // Each read gets its own 30-second timeout, after which the read is cancelled and
            // throws.
            var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
            var text = Encoding.UTF8.GetString(buffer, 0, result.Count);
            // Messages whose text is "9" or "10" are skipped, and the first other message is
            // returned.
            if (text != "9" && text != "10")
                return text;
        }
    }

    static Task Send(ClientWebSocket socket, object message) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message)), WebSocketMessageType.Text, true, CancellationToken.None);

    [Fact]
    public async Task APhotoTakenForADesktopPageReachesTheDesktopThroughTheMediaRecordSocket()
    {
        await ServerFixture.Start();
        Microsoft.Maui.ApplicationModel.MainThread.UiContext = null;
        SessionService.CurrentClientDomain = ServerFixture.Host;
        SessionService.IsLoggedIn = false;
        var desktop = new ClientWebSocket();
        await desktop.ConnectAsync(new Uri($"wss://{ServerFixture.Host}/WebServices/wssGenericMediaRecordMessenger.ashx?token=profilepicture-1"), CancellationToken.None);
        await Send(desktop, new { sender = "init", type = "desktop" });

        var capture = new VideoPhotoCaptureViewModel(new FileServices(), new() { ["kDeepLinkQuery"] = "/mr/profilepicture-1" });
        var connected = new TaskCompletionSource();
        var dismissed = new TaskCompletionSource<bool>();
        // Both callbacks are set before StartWebSocket, so neither event can happen before a
        // handler exists.
        capture.WebSocketConnected = () => connected.TrySetResult();
        capture.DismissPage = uploaded => dismissed.TrySetResult(uploaded);
        capture.StartWebSocket();
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));

        var photo = Path.Combine(_dataFolder, "photo.jpeg");
        // A small file written in the test's data folder to serve as the photo.
        File.WriteAllBytes(photo, [0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9]);
        var uploaded = new TaskCompletionSource();
        capture.Upload(photo, () => uploaded.TrySetResult());
        await uploaded.Task.WaitAsync(TimeSpan.FromSeconds(30));

        var result = JsonNode(await Receive(desktop));
        // The desktop receives a message from "mobile" whose results report Status "success".
        Assert.Equal(("mobile", "success"), (result["sender"]?.ToString(), result["results"]?["Status"]?.ToString()));

        await Send(desktop, new { sender = "desktop", type = "CloseWss" });
        // The desktop's CloseWss dismisses the page, and the page reports that an upload was made.
        Assert.True(await dismissed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        // The mobile side answers the desktop's CloseWss with its own CloseWss.
        Assert.Equal("{\"sender\":\"mobile\",\"type\":\"CloseWss\"}", await Receive(desktop));
    }

    /// <summary>
    /// The null-forgiving operator covers Parse's nullable result, since these messages are JSON
    /// objects.
    /// </summary>
    static System.Text.Json.Nodes.JsonNode JsonNode(string text) => System.Text.Json.Nodes.JsonNode.Parse(text)!;
}
