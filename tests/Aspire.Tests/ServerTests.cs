// The app's remote jobs, driven through its own services (MobileRequest with its strict HTTPS
// check) against the portal server stand-in that ServerFixture starts. Where the view model that
// calls a service is not in the build yet, the test calls the service as that view model does.
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;
using AspireServer;
using Microsoft.Maui.ApplicationModel;
using Xunit;

namespace Aspire.Tests;

public class ServerTests
{
    public ServerTests()
    {
        // the app's callbacks run where they are called
        MainThread.UiContext = null;
    }

    /// <summary>The company as the handshake page sets it, then the sign-in as the login page does it.</summary>
    static async Task<Portal> SignIn(string userName, string password)
    {
        var portal = await ServerFixture.Start();
        SessionService.CurrentClientDomain = ServerFixture.Host;
        SessionService.PKCourseID = 1001;
        await SessionService.SaveAuth("", "");
        if (userName != "")
        {
            var tokens = await SessionService.DoManualLogin(userName, password, SessionService.PKCourseID);
            Assert.True(tokens.ContainsKey("product_accessToken"), $"{userName} could not sign in");
            await SessionService.SaveAuth(tokens["product_accessToken"], tokens["product_refreshToken"]);
        }
        return portal;
    }

    static string MailedPassword(Portal portal, string to, string label)
    {
        lock (portal.Store)
        {
            return portal.Store.Outbox.Last(mail => mail.To == to).Body.Split(label)[1];
        }
    }

    static async Task<DomainInfo?> CheckCompany(string typed)
    {
        var answer = new TaskCompletionSource<DomainInfo?>();
        new HandshakeViewModel(new DomainService()).ValidateClientURL(typed, () => { }, info => answer.SetResult(info));
        return await answer.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task TheCompanyTypedOnTheHandshakePageIsFoundOnItsPortal()
    {
        await ServerFixture.Start();

        var found = await CheckCompany("Demo.portal.example");

        Assert.Equal(ServerFixture.Host, SessionService.CurrentClientDomain, ignoreCase: true);
        Assert.Equal((1001, "Demo Company", 1), (found!.pkCourseID, found.strCourseName, found.intStatus));
        Assert.Equal(-1, (await CheckCompany("nosuchcompany"))!.pkCourseID);
    }

    [Fact]
    public async Task SignInWithTheRightPasswordGivesASessionForThatUser()
    {
        await SignIn("jsmith", "Welcome1!");

        Assert.Equal(24001, SessionService.RosterID);
        Assert.False(await SessionService.IsAuthTokenExpired());
        Assert.Equal("Jane", (await new ProfileService().GetUser()).FirstName);
    }

    [Fact]
    public async Task SignInWithAWrongPasswordGivesNoTokens()
    {
        await SignIn("", "");

        var tokens = await SessionService.DoManualLogin("jsmith", "welcome1!", SessionService.PKCourseID);

        Assert.False(tokens.ContainsKey("product_accessToken"));
    }

    [Fact]
    public async Task AnExpiredSessionIsRefusedThenRenewedOnceWithItsRefreshToken()
    {
        var portal = await SignIn("", "");
        var refreshToken = portal.Tokens.IssueRefresh(24001);
        await SessionService.SaveAuth(portal.Tokens.Issue(24001, 1001, "jsmith", DateTimeOffset.UtcNow.AddMinutes(-1)), refreshToken);
        Assert.True(await SessionService.IsAuthTokenExpired());
        Assert.Equal("", (await new ProfileService().GetUser()).UserName);

        await MobileRequest.GetNewAccessToken();

        Assert.False(await SessionService.IsAuthTokenExpired());
        Assert.Equal("jsmith", (await new ProfileService().GetUser()).UserName);
        await SessionService.SaveAuth(await SessionService.GetCurrentAccessToken(), refreshToken);
        await MobileRequest.GetNewAccessToken();
        Assert.Equal("", await SessionService.GetCurrentRefreshToken());
    }

    [Fact]
    public async Task PendingTasksComeFromTheUsersAssignments()
    {
        await SignIn("jsmith", "Welcome1!");
        var tasks = new PendingTasksViewModel(new PendingTasksService());

        await tasks.GetPendingTasks();

        Assert.Equal(new[] { "", "lp-201", "c-101", "e-tag-7", "doc-55", "s-61", "e-302", "", "c-rec-103" }, tasks.PendingTasks.Select(task => task.app_action));
        Assert.Equal(7, await new PendingTasksService().GetCountOfPendingTasks());
    }

    [Fact]
    public async Task ANewUserSignsUpAndSignsInWithTheMailedPassword()
    {
        // as RegisterViewModel does: custom fields, uniqueness, the new roster, its fields, the welcome letter
        var portal = await SignIn("", "");
        var signup = new SignupService();
        var fields = await signup.GetCustomUserFields(SessionService.PKCourseID, 4, 0);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 8 }, fields.Select(field => field.intType));
        fields[0].strContents = "E-1234";

        Assert.True((await signup.CheckUniquenessOf("jane.smith@example.com", "newperson")).EmailRosterID > 0);
        var unique = await signup.CheckUniquenessOf("new.person@example.com", "newperson");
        Assert.Equal((0m, 0m, "example.com;demo.example"), (unique.EmailRosterID, unique.UserNameRosterID, unique.UniqueResult.strAllowDomains));
        var created = await signup.AddNewRoster("New", "Person", "newperson", "new.person@example.com");
        Assert.True(created.RosterID > 0);
        Assert.Equal(new[] { "Employee number" }, await signup.UpdateCustomFields(new() { RosterID = created.RosterID, FieldsBeingUpdated = fields.Take(1).ToList() }));
        Assert.True(await signup.SendWelcomeLetter(created.RosterID, created.nhp));

        await SignIn("newperson", MailedPassword(portal, "new.person@example.com", "Password: "));
        Assert.Equal("newperson", (await new ProfileService().GetUser()).UserName);
        Assert.True((await signup.AddNewRoster("Again", "Person", "newperson", "other@example.com")).isExists);
    }

    [Fact]
    public async Task ForgotPasswordMailsANewPasswordThatSignsIn()
    {
        var portal = await SignIn("", "");
        var signup = new SignupService();

        var response = await signup.ForgotPassword(SessionService.PKCourseID, "bob.newman@example.com");

        Assert.Equal(ForgotPasswordResult.UpdatedPasswordEmailSent, response.Result);
        Assert.False((await SessionService.DoManualLogin("bnewman", "Temp1234", SessionService.PKCourseID)).ContainsKey("product_accessToken"));
        await SignIn("bnewman", MailedPassword(portal, "bob.newman@example.com", "New password: "));
        Assert.Equal(ForgotPasswordResult.AccountNotFound, (await signup.ForgotPassword(SessionService.PKCourseID, "nobody@example.com")).Result);
    }

    [Fact]
    public async Task SavedPreferencesComeBackNextTime()
    {
        // as SettingsViewModel does: the language's Id and the dark mode flag, then the preferences read again
        await SignIn("jsmith", "Welcome1!");
        var profiles = new ProfileService();
        var preferences = await profiles.GetUserPreferences();
        Assert.Equal(new[] { "English", "Español", "Français" }, preferences.Cultures);

        Assert.True(await profiles.SaveUserPreferences(preferences.AvailableCultures.First(culture => culture.Description == "Français").Id, 1));

        var again = await profiles.GetUserPreferences();
        SessionService.SaveUserPreferences(again);
        Assert.Equal(("Français", true), (again.CurrentLanguage, again.IsDarkModeOn));
        Assert.Equal("fr-FR", SessionService.CurrentCulture);
    }

    [Fact]
    public async Task AnAnnouncementMarkedReadIsNotShownAgain()
    {
        await SignIn("admin", "Admin123!");
        var announcements = new AnnouncementService();
        Assert.Equal(new[] { 2, 1 }, (await announcements.GetAnnouncementForModal(1, 0)).Select(item => item.pkAnnounceID));

        // AnnouncementPage marks id 0 read when it closes: the ones just shown
        Assert.True(await announcements.MarkAnnouncementAsRead(0));

        Assert.Empty(await announcements.GetAnnouncementForModal(1, 0));
        Assert.Equal("New courses", (await announcements.GetAnnouncementForModal(0, 3)).Single().strTitle);
    }

    [Fact]
    public async Task TheProfileIsSavedAndReadBack()
    {
        await SignIn("jsmith", "Welcome1!");
        var profiles = new ProfileService();
        var user = await profiles.GetUser();
        user.City = "Goleta";
        user.PhoneNumber = "805-555-0142";

        Assert.True(await profiles.SaveUser(user));

        var saved = await profiles.GetUser();
        Assert.Equal(("Goleta", "805-555-0142", "jsmith"), (saved.City, saved.PhoneNumber, saved.UserName));
    }
}
