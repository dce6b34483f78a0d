// The app's remote jobs, driven through its own view models and services (MobileRequest with its
// strict HTTPS check) against the portal server stand-in that ServerFixture starts. Where a page
// calls the service itself (forgot password, announcements), the test calls it as that page does.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services.Device;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using AspireServer;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Xunit;

namespace Aspire.Tests;

public class ServerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test in the class.
    /// </summary>
    public ServerTests()
    {
        // the app's callbacks run where they are called
        MainThread.UiContext = null;
    }

    /// <summary>The company as the handshake page sets it, then the sign-in as the login page does it.</summary>
    internal static async Task<Portal> SignIn(string userName, string password)
    {
        // The handshake and login pages are bypassed by setting the domain and course id directly.
        var portal = await ServerFixture.Start();
        SessionService.CurrentClientDomain = ServerFixture.Host;
        SessionService.PKCourseID = 1001;
        // Tokens are cleared first, so SignIn("", "") leaves the app with no session. Several
        // tests rely on this starting state.
        await SessionService.SaveAuth("", "");
        if (userName != "")
        {
            var tokens = await new LoginViewModel(new DashboardService()).Login(userName, password);
            // A refused sign-in returns a dictionary without the access token. The message names
            // the user who failed.
            Assert.True(tokens.ContainsKey("product_accessToken"), $"{userName} could not sign in");
            await SessionService.SaveAuth(tokens["product_accessToken"], tokens["product_refreshToken"]);
        }
        return portal;
    }

    static string MailedPassword(Portal portal, string to, string label)
    {
        // The server's threads also write to Store, so it is read under its lock.
        lock (portal.Store)
        {
            // Takes the latest mail sent to that address and returns the text after the label. For
            // a body of "Password: Abc1" with the label "Password: ", Split gives ["", "Abc1"] and
            // [1] is "Abc1".
            return portal.Store.Outbox.Last(mail => mail.To == to).Body.Split(label)[1];
        }
    }

    static async Task<DomainInfo?> CheckCompany(string typed)
    {
        // ValidateClientURL reports through a callback, so a TaskCompletionSource turns the answer
        // into something the test can await.
        var answer = new TaskCompletionSource<DomainInfo?>();
        // The first callback is ignored. Only the answer with the domain info completes the task.
        new HandshakeViewModel(new DomainService()).ValidateClientURL(typed, () => { }, info => answer.SetResult(info));
        // Throws TimeoutException after 30 seconds if the callback never runs, rather than hanging
        // the test run.
        return await answer.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task TheCompanyTypedOnTheHandshakePageIsFoundOnItsPortal()
    {
        await ServerFixture.Start();

        // The mixed-case, dotted name is resolved to the company's host, and the test checks that
        // host ignoring case.
        var found = await CheckCompany("Demo.portal.example");

        Assert.Equal(ServerFixture.Host, SessionService.CurrentClientDomain, ignoreCase: true);
        Assert.Equal((1001, "Demo Company", 1), (found!.pkCourseID, found.strCourseName, found.intStatus));
        // An unknown company still gets an answer, but with pkCourseID -1 instead of null.
        Assert.Equal(-1, (await CheckCompany("nosuchcompany"))!.pkCourseID);
    }

    [Fact]
    public async Task SignInWithTheRightPasswordGivesASessionForThatUser()
    {
        await SignIn("jsmith", "Welcome1!");

        Assert.Equal(24001, SessionService.RosterID);
        // The token just saved is valid, and GetUser succeeds with it.
        Assert.False(await SessionService.IsAuthTokenExpired());
        Assert.Equal("Jane", (await new ProfileService().GetUser()).FirstName);
    }

    [Fact]
    public async Task SignInWithAWrongPasswordGivesNoTokens()
    {
        await SignIn("", "");

        // The password differs from jsmith's only in the case of its first letter, and it is
        // refused.
        var tokens = await new LoginViewModel(new DashboardService()).Login("jsmith", "welcome1!");

        Assert.False(tokens.ContainsKey("product_accessToken"));
    }

    [Fact]
    public async Task TheTrainingListsShowTheUsersCoursesPlansAndEvents()
    {
        await SignIn("jsmith", "Welcome1!");

        // The view model takes its training type from the query dictionary under kTrainingType.
        // GetMeta runs before FetchTraining, as the page does.
        async Task<TrainingSearchViewModel> InProgress(TrainingType type)
        {
            var list = new TrainingSearchViewModel(new TrainingService(), new Dictionary<string, object> { ["kTrainingType"] = type });
            await list.GetMeta();
            await list.FetchTraining();
            return list;
        }

        var courses = await InProgress(TrainingType.Course);
        Assert.Equal(new[] { "Fair Housing Basics", "Resident Communication" }, courses.Training.Select(item => item.Title));
        Assert.Equal(1, courses.PastDueCount);
        var plans = await InProgress(TrainingType.LearningPlan);
        Assert.Equal(new[] { "New Hire Onboarding", "Budgeting Path" }, plans.Training.Select(item => item.Title));
        Assert.Equal(1, plans.PastDueCount);
        var events = await InProgress(TrainingType.Event);
        Assert.Equal(new[] { "Leasing Workshop" }, events.Training.Select(item => item.Title));
    }

    [Fact]
    public async Task AnEventPickedByItsTagIsRegisteredThenUnregistered()
    {
        var portal = await SignIn("jsmith", "Welcome1!");
        var picker = new PickEventViewModel(new TrainingService(), 7);
        await picker.GetEvents();
        var picked = await picker.GetEventDetailsForEventID(picker.Events.First().EventID);

        // The second call returns false because the user is already registered for that event.
        Assert.True(await picker.RegisterForEvent(picked));
        Assert.False(await picker.RegisterForEvent(picked));

        // A separate view model for the same event reads the registration back, and RosterEventId
        // shows the server recorded it.
        var eventPage = new EventViewModel(new TrainingService(), new Dictionary<string, object?>()) { EventID = (int)picked.Id };
        await eventPage.FetchEventDetails();
        Assert.True(eventPage.EventDetails.RosterEventId > 0);
        Assert.True(await eventPage.UnregisterFromEvent(eventPage.EventDetails));
        lock (portal.Store)
        {
            // After unregistering, the store has no attendee 24001 for that event.
            Assert.Null(Progress.Attendee(DataStore.Find(portal.Store.Events, "pkeventID", (int)picked.Id), 24001));
        }
    }

    [Fact]
    public async Task AnExpiredSessionIsRefusedThenRenewedOnceWithItsRefreshToken()
    {
        var portal = await SignIn("", "");
        var refreshToken = portal.Tokens.IssueRefresh(24001);
        // The access token expired a minute ago while the refresh token is fresh, so the next
        // request has to renew the session.
        await SessionService.SaveAuth(portal.Tokens.Issue(24001, 1001, "jsmith", DateTimeOffset.UtcNow.AddMinutes(-1)), refreshToken);
        Assert.True(await SessionService.IsAuthTokenExpired());
        // A request sent with the expired token comes back with an empty user instead of throwing.
        Assert.Equal("", (await new ProfileService().GetUser()).UserName);

        // Trades the refresh token for a new access token.
        await MobileRequest.GetNewAccessToken();

        Assert.False(await SessionService.IsAuthTokenExpired());
        Assert.Equal("jsmith", (await new ProfileService().GetUser()).UserName);
        // The original refresh token is saved again, so the second renewal presents a token that
        // has already been used once.
        await SessionService.SaveAuth(await SessionService.GetCurrentAccessToken(), refreshToken);
        await MobileRequest.GetNewAccessToken();
        // That renewal is refused and the stored refresh token is emptied, so each refresh token
        // works only once.
        Assert.Equal("", await SessionService.GetCurrentRefreshToken());
    }

    [Fact]
    public async Task PendingTasksComeFromTheUsersAssignments()
    {
        await SignIn("jsmith", "Welcome1!");
        var tasks = new PendingTasksViewModel(new PendingTasksService());

        await tasks.GetPendingTasks();

        // Tasks keep the order the view model gives them, and tasks with no app action carry "".
        // The count comes from a separate call and is checked separately from the list's nine
        // entries.
        Assert.Equal(new[] { "", "lp-201", "c-101", "e-tag-7", "doc-55", "s-61", "e-302", "", "c-rec-103" }, tasks.PendingTasks.Select(task => task.app_action));
        Assert.Equal(7, await new PendingTasksService().GetCountOfPendingTasks());
    }

    [Fact]
    public async Task ANewUserSignsUpAndSignsInWithTheMailedPassword()
    {
        var portal = await SignIn("", "");
        var register = new RegisterViewModel(new SignupService(), new ProfileService());
        await register.GetCustomFields();
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 8 }, register.CustomUserFields.Select(field => field.intType));
        // The first custom field gets a control holding text, as the page would create it.
        // PopulateStrContentsOfCustomFields copies that text into the field, and it reaches the
        // server under key "1", as checked below.
        register.CustomUserFields[0].MAUIControl = new StyledEntry { Text = "E-1234" };
        register.PopulateStrContentsOfCustomFields();

        // Item3 is true only when the pair may be used. Here an address already in use is refused,
        // an address at another domain is refused, and only the third pair passes.
        Assert.False((await register.UniqueCheck("jane.smith@example.com", "newperson")).Item3);
        Assert.False((await register.UniqueCheck("new.person@other.example", "newperson")).Item3);
        Assert.True((await register.UniqueCheck("new.person@example.com", "newperson")).Item3);
        var (title, _, retry) = await register.RegisterActual("newperson", "New", "Person", "new.person@example.com");

        Assert.Equal((LanguageService.Instance["Success"], null), (title, retry));
        lock (portal.Store)
        {
            Assert.Equal("E-1234", DataStore.Str(portal.Store.UserByName(portal.Store.CompanyForHost(ServerFixture.Host)!, "newperson")!["customFields"], "1"));
        }
        // Signs in as the new user with the password taken from the sign-up mail.
        await SignIn("newperson", MailedPassword(portal, "new.person@example.com", "Password: "));
        Assert.Equal("newperson", (await new ProfileService().GetUser()).UserName);
        // Once "newperson" exists, "NewPerson" is refused, so names are compared without regard to
        // case.
        Assert.False((await register.UniqueCheck("someone@example.com", "NewPerson")).Item3);
    }

    [Fact]
    public async Task ForgotPasswordMailsANewPasswordThatSignsIn()
    {
        var portal = await SignIn("", "");
        var signup = new SignupService();

        var response = await signup.ForgotPassword(SessionService.PKCourseID, "bob.newman@example.com");

        Assert.Equal(ForgotPasswordResult.UpdatedPasswordEmailSent, response.Result);
        // A password other than the mailed one does not sign bnewman in.
        Assert.False((await new LoginViewModel(new DashboardService()).Login("bnewman", "Temp1234")).ContainsKey("product_accessToken"));
        await SignIn("bnewman", MailedPassword(portal, "bob.newman@example.com", "New password: "));
        // An address with no account gets AccountNotFound rather than an error.
        Assert.Equal(ForgotPasswordResult.AccountNotFound, (await signup.ForgotPassword(SessionService.PKCourseID, "nobody@example.com")).Result);
    }

    [Fact]
    public async Task AChosenLanguageIsReadAtOnceAndComesBackNextTime()
    {
        // a user the phone tests do not sign in as, since the choice is saved on the server they share
        await SignIn("cvega", "Coach123!");
        var settings = new SettingsViewModel(new ProfileService());
        await settings.GetPreferences();
        Assert.Equal(new[] { "English", "Español" }, settings.Preferences.Cultures);

        // SettingsPage: a language chosen and applied at once, dark mode turned on
        settings.Preferences.CurrentLanguage = "Español";
        // The culture is set and the strings reloaded at once, as SettingsPage does when a
        // language is chosen.
        SessionService.CurrentCulture = "es-ES";
        UIUtils.CheckAppLanguage();
        SessionService.IsDarkModeOn = true;
        await settings.SavePreferences();
        // Both a plain string and the DueBy format now come from the Spanish table.
        Assert.Equal(("Ajustes", "Vence el 15/03"), (LanguageService.Instance["Settings"], string.Format(LanguageService.Instance["DueBy"], "15/03")));

        // Dark mode is turned off only on the device. The next GetPreferences turning it back on
        // shows that the server saved it.
        SessionService.IsDarkModeOn = false;
        var again = new SettingsViewModel(new ProfileService());
        await again.GetPreferences();
        Assert.Equal(("Español", true), (again.Preferences.CurrentLanguage, SessionService.IsDarkModeOn));
        Assert.Equal("es-ES", SessionService.CurrentCulture);
        // English and light mode are restored, because these statics carry over into the tests
        // that run after this one.
        SessionService.CurrentCulture = "en-US";
        UIUtils.CheckAppLanguage();
        SessionService.IsDarkModeOn = false;
        Assert.Equal("Settings", LanguageService.Instance["Settings"]);
    }

    [Fact]
    public async Task SingleSignOnGivesASessionForTheCompanysUser()
    {
        await SignIn("", "");
        // A different company host, whose user is not jsmith.
        SessionService.CurrentClientDomain = "harbor.yardiaspire.com";
        var signInPage = "";
        // The app shows the sign-in address as text, and the prefix is removed to leave only the
        // URL.
        Screen.Tell = text => signInPage = text.Replace("Sign in: ", "");
        // the person opens the sign-in page, which sends the browser back to the app's address
        Screen.Ask = async (question, initial, choices) =>
            (await new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(signInPage)).Headers.Location?.ToString();
        // Screen.Ask and Screen.Tell are statics, so they are reset in finally even when an
        // assertion fails.
        try
        {
            // Returns true once the browser's redirect back to the app has produced a session.
            // RosterID 25001 confirms that session belongs to the other company's user.
            Assert.True(await NavUtils.TriggerCaldanexOneLogin());

            Assert.Equal((25001, "Sam"), (SessionService.RosterID, (await new ProfileService().GetUser()).FirstName));
        }
        finally
        {
            Screen.Ask = (question, initial, choices) => Task.FromResult<string?>(null);
            Screen.Tell = text => { };
        }
    }

    [Fact]
    public async Task TheMenuHoldsTheItemsOfTheUsersRole()
    {
        var inPlacePages = new[] { MenuItemNavType.InPlaceAngular, MenuItemNavType.InPlaceNETPage };
        await SignIn("jsmith", "Welcome1!");
        // A plain user's menu has no items of the two in-place page types.
        Assert.DoesNotContain(await new DashboardService().GetMenuItems(), item => inPlacePages.Contains(item.NavigationType));

        await SignIn("admin", "Admin123!");
        // Where keeps the menu's order, so the admin's menu must hold exactly one item of each
        // type, in that order.
        Assert.Equal(inPlacePages, (await new DashboardService().GetMenuItems()).Select(item => item.NavigationType).Where(inPlacePages.Contains));
    }

    [Fact]
    public async Task AnAnnouncementMarkedReadIsNotShownAgain()
    {
        await SignIn("admin", "Admin123!");
        var announcements = new AnnouncementService();
        // Announcements come back with id 2 before id 1.
        Assert.Equal(new[] { 2, 1 }, (await announcements.GetAnnouncementForModal(1, 0)).Select(item => item.pkAnnounceID));

        // AnnouncementPage marks id 0 read when it closes: the ones just shown
        Assert.True(await announcements.MarkAnnouncementAsRead(0));

        // After id 0 is marked read, the same query returns nothing. The query with other
        // arguments still returns its one announcement.
        Assert.Empty(await announcements.GetAnnouncementForModal(1, 0));
        Assert.Equal("New courses", (await announcements.GetAnnouncementForModal(0, 3)).Single().strTitle);
    }

    [Fact]
    public async Task AnAudioRecordingAskedForByADesktopPageIsUploadedAndItsResultRelayedToThatPage()
    {
        // the /mr/ link opened without signing in: the desktop page and the phone share the link's token
        var portal = await SignIn("", "");
        // The link is opened without a session, as the comment above describes.
        SessionService.IsLoggedIn = false;
        using var desktop = new ClientWebSocket();
        await desktop.ConnectAsync(new Uri($"wss://{ServerFixture.Host}/WebServices/wssGenericMediaRecordMessenger.ashx?token=courseaudio-1"), default);
        // The desktop side announces itself before the phone joins.
        await Send(desktop, """{"sender":"init","type":"desktop"}""");
        var connected = new TaskCompletionSource();
        var dismissed = new TaskCompletionSource<bool>();
        // The recorder and player here are fakes. The two callbacks complete tasks that the test
        // awaits.
        var recording = new AudioRecordingViewModel(new RecordedWav(), new Player(), new FileServices(), new VideoCoachingService())
        {
            WebSocketConnected = () => connected.TrySetResult(),
            DismissPage = uploaded => dismissed.TrySetResult(uploaded),
        };

        // The deep link makes the view model open its own socket. WebSocketConnected completes the
        // wait.
        recording.ApplyQueryAttributes(new Dictionary<string, object> { ["kDeepLinkQuery"] = "/mr/courseaudio-1" });
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // The first message the desktop receives must be exactly "10".
        Assert.Equal("10", await Receive(desktop));
        recording.StartRecording();
        // StopRecording makes the fake recorder write its WAV file, which Upload then sends.
        recording.StopRecording(_ => { });
        await recording.Upload();

        var results = JsonNode.Parse(await Receive(desktop))!["results"]!;
        Assert.Equal("success", results["Status"]!.ToString());
        // The transcription reports one second of speech, matching 16000 samples at 16 kHz.
        Assert.Contains("1.0 seconds of speech", results["Transcription"]!.ToString());
        lock (portal.Store)
        {
            // The uploaded file is stored in a folder named by the user's roster id.
            Assert.True(File.Exists(Path.Combine(portal.Store.UploadFolder, "24001", Path.GetFileName(results["AdditionalData"]!.ToString()))));
        }
        await Send(desktop, """{"sender":"desktop","type":"CloseWss"}""");
        // The desktop's CloseWss message makes the phone page dismiss itself, reporting that the
        // upload happened.
        Assert.True(await dismissed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    /// <summary>
    /// Sends the whole text as one frame, with end of message set.
    /// </summary>
    internal static Task Send(ClientWebSocket socket, string text) => socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);

    internal static async Task<string> Receive(ClientWebSocket socket)
    {
        var buffer = new byte[4096];
        // One receive into a 4096-byte buffer, cancelled after 30 seconds. Only the received bytes
        // are decoded.
        var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
        return Encoding.UTF8.GetString(buffer, 0, result.Count);
    }

    /// <summary>The microphone: one second of a 440 Hz tone, 16 kHz mono PCM16, as the recorder would leave it.</summary>
    sealed class RecordedWav : IRecordAudio
    {
        public double CurrentDecibelReading() => 0;

        public void StartRecord(string fileName = "") { }

        public string StopRecord()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("aspire-audio-").FullName, "AppRecord.wav");
            using var writer = new BinaryWriter(File.Create(path));
            // A standard 44-byte WAV header. The RIFF size is 36 plus 32000 data bytes, the byte
            // rate is 16000 × 2 = 32000, and the block align is 2 bytes for 16-bit mono.
            writer.Write("RIFF"u8); writer.Write(36 + 32000); writer.Write("WAVEfmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
            writer.Write(16000); writer.Write(32000); writer.Write((short)2); writer.Write((short)16); writer.Write("data"u8); writer.Write(32000);
            for (var sample = 0; sample < 16000; sample++)
            {
                // Amplitude 8000 stays well inside the 16-bit range, so no sample overflows.
                writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * sample / 16000)));
            }
            return path;
        }
    }

    sealed class Player : IAudioPlayer
    {
        /// <summary>
        /// Calls completion at once, so the view model goes on as if the file had loaded.
        /// TotalPlayTime reports the same one second the recording holds.
        /// </summary>
        public void InitFromPath(string path, Action completion) => completion();
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
        public int CurrentPlaytimeInMilliSeconds() => 0;
        public int TotalPlayTimeInMilliSeconds() => 1000;
        public bool IsFinished() => true;
        public void SeekToMillis(int msec) { }
    }

    [Fact]
    public async Task TheProfileIsSavedAndReadBack()
    {
        await SignIn("jsmith", "Welcome1!");
        var profile = await ProfileShown();
        // The second action button is the pen, which also acts as the check mark. The first click
        // starts editing and the second saves.
        var edit = ((List<FABModel>)profile.PageContent.Single(content => content.ContentType == ProfileContentType.Actions).ContentModel!)[1];
        var city = Entry(profile, "City");

        // the pen, the city typed over, the check mark
        edit.ClickedActual(edit, EventArgs.Empty);
        // Calls the change callback directly with the old and new text, as the entry's binding
        // would.
        city.TextHasChanged!(city.Text, "Goleta");
        edit.ClickedActual(edit, EventArgs.Empty);

        // The save runs in the background, so the server is polled for up to ten seconds until the
        // city reads Goleta.
        for (var wait = 0; wait < 100 && (await new ProfileService().GetUser()).City != "Goleta"; wait++)
        {
            await Task.Delay(100);
        }
        var shownAgain = await ProfileShown();
        Assert.Equal(("Goleta", "jsmith"), (Entry(shownAgain, "City").Text, Entry(shownAgain, "Username").Text));
    }

    [Fact]
    public async Task TheDeviceTokenRefusedWithNoSessionIsSentOnceSignedIn()
    {
        var portal = await SignIn("", "");
        // A fresh token for each run, so the check below cannot pass on a token saved by an
        // earlier run.
        var token = Guid.NewGuid().ToString("N");
        SessionService.UserHasGivenNotificationPermission = true;
        SessionService.CurrentNotificationToken = token;
        // With no session the server refuses the token and the service returns false.
        Assert.False(await new NotificationsService().UpdateDeviceToken());

        await SignIn("jsmith", "Welcome1!");
        Assert.True(await new NotificationsService().UpdateDeviceToken());

        var user = portal.Store.UserByName(portal.Store.CompanyForHost(ServerFixture.Host)!, "jsmith")!;
        // The token is now among the user's saved device tokens on the server.
        Assert.Contains(DataStore.Objects(user["deviceTokens"]), device => DataStore.Str(device, "NotificationToken") == token);
    }

    static async Task<ProfileViewModel> ProfileShown()
    {
        var profile = new ProfileViewModel(new ProfileService(), new PendingTasksService());
        // SetupContent fills the page in the background. The loop waits up to ten seconds for at
        // least 12 entries, then returns the view model either way.
        profile.SetupContent();
        for (var wait = 0; wait < 100 && profile.PageContent.Count(content => content.ContentType == ProfileContentType.Entry) < 12; wait++)
        {
            await Task.Delay(100);
        }
        return profile;
    }

    /// <summary>
    /// Matches the placeholder after translation into the current language. Single throws if there
    /// is no such entry or more than one.
    /// </summary>
    static AnnotatedLabelModel Entry(ProfileViewModel profile, string placeholder) => profile.PageContent
        .Where(content => content.ContentType == ProfileContentType.Entry)
        .Select(content => (AnnotatedLabelModel)content.ContentModel!)
        .Single(entry => entry.Placeholder == LanguageService.Instance[placeholder]);
}
