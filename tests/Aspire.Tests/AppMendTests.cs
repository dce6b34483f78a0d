// Jobs whose faults were mended in the app's own code (issues 11, 20, 21, 32 and 33), run through its pages against the server
// stand-in: fingerprint sign-in, the dashboard's pick-event and video-response links, the coaching settings' word lists, the video
// page turning with the screen, a superadmin's admin menu, the audio sheet's retake and dismissal, the desktop's media sheets,
// the landing, login and register pages shown again, a refused profile save, and a written speech's word count.
using System.Net.WebSockets;
using Android.Content;
using ActivityThread = Android.App.ActivityThread;
using Aspire.Common;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Xunit;
using static Aspire.Tests.ViewTests;

namespace Aspire.Tests;

/// <summary>
/// xUnit makes a new instance for each test, so the constructor readies the app before every test
/// and Dispose clears activities and fingerprint sign-in after it. Other values the tests set, such
/// as SessionService fields and MainThread.UiContext, are static and carry into later tests unless
/// a test resets them.
/// </summary>
public sealed class AppMendTests : IDisposable
{
    // the app with its colours before any page, as the pages look them up from the moment they are made (and after the
    // test, as their loads may end later)
    readonly Application app = new();

    public AppMendTests()
    {
        // The colours are merged before any page is made, because pages look their colours up as
        // soon as they are built.
        app.Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Colors());
        // Cleared so each test starts without the UI thread that the landing-page test installs
        // and later removes.
        MainThread.UiContext = null;
        // the person allows, accepts the finger, and answers yes
        Screen.Ask = (question, initial, choices) => Task.FromResult(choices.FirstOrDefault());
    }

    Window Show(Page page)
    {
        // The page becomes the main page before the window opens, so the window is created holding
        // it.
        app.MainPage = page;
        var window = app.OpenWindow(null);
        ((IWindow)window).Created();
        // The window is returned so tests can read its modal stack or raise its back button.
        return window;
    }

    public void Dispose()
    {
        // ToList takes a snapshot first, then every activity a test started, such as MainActivity,
        // is destroyed so none is left running for the next test.
        foreach (var activity in ActivityThread.Activities.ToList()) ActivityThread.Destroy(activity);
        // This flag is static, so fingerprint sign-in would otherwise stay on for later tests.
        SessionService.IsBiometricsEnabled = false;
    }

    /// <summary>The sign-ins the app announces ("login-success"), counted while it is registered.</summary>
    sealed class SignIns
    {
        public int Count;
        /// <summary>
        /// Only messages whose MessageType is "login-success" are counted. The instance stays
        /// registered until a test unregisters it, and an instance left registered would go on
        /// counting sign-ins in later tests.
        /// </summary>
        public SignIns() => AppMessagingService.Register(this, (_, message) => { if (message.Value.MessageType == "login-success") Count++; });
    }

    /// <summary>jsmith signed in before with fingerprint sign-in turned on, and the login page made.</summary>
    static async Task<LoginPage> FingerprintLogin()
    {
        await ServerTests.SignIn("jsmith", "Welcome1!");
        // This is set after signing in and before PageFactory.Login, so the login page is built
        // with fingerprint sign-in on.
        SessionService.IsBiometricsEnabled = true;
        return PageFactory.Login();
    }

    /// <summary>
    /// Returns null until the fingerprint button has been added. SingleOrDefault throws if two such
    /// buttons exist, so a doubled button also fails the test.
    /// </summary>
    static CommonButton Fingerprint(Page page) => Find<CommonButton>(page).SingleOrDefault(button => button.Icon == IconSet.far_Fingerprint);

    [Fact]
    public async Task WithFingerprintSignInTheLoginPageWaitsForTheFinger()
    {
        var page = await FingerprintLogin();
        var signIns = new SignIns();
        Show(new NavigationPage(page));

        await PageTests.Until(() => Fingerprint(page) != null);
        // With the button shown but not yet tapped, a count of zero proves the page did not sign
        // in on its own.
        Assert.Equal(0, signIns.Count);

        Tap(Fingerprint(page));
        await PageTests.Until(() => signIns.Count == 1);
        AppMessagingService.Unregister(signIns);
    }

    [Fact]
    public async Task TheLoginPageShownAgainHasOneLogoAndOneFingerprintTapSignsInOnce()
    {
        var page = await FingerprintLogin();
        var signIns = new SignIns();
        var navigation = new NavigationPage(page);
        Show(navigation);

        // its first refresh ends while another page hides it, a second when it is shown again (the CaldanexOne button set up last)
        await navigation.PushAsync(new ContentPage());
        await PageTests.Until(() => Fingerprint(page) != null);
        // The button is found by its translated text, so the lookup follows the current language.
        var y1 = Find<CommonButton>(page).Single(button => button.Text == LanguageService.Instance["Login with CaldanexOne"]);
        var setUpAgain = false;
        // With |=, the flag stays true once the button has been added to a parent again, even if
        // Parent changes afterwards. Combined with the PopAsync below, this marks the second
        // refresh as finished.
        y1.PropertyChanged += (_, e) => setUpAgain |= e.PropertyName == nameof(Element.Parent) && y1.Parent != null;
        await navigation.PopAsync();
        await PageTests.Until(() => setUpAgain);
        var logo = ((ImageSource)StringUtils.GetCompanyImageSource()).ToString();
        // Assert.Single fails if the refresh shown again added a second company-logo border.
        Assert.Single(Find<Border>(page), border => border.Content is Image image && image.Source?.ToString() == logo);

        Tap(Fingerprint(page));
        // The wait stops at the first sign-in, and the next line then requires exactly one, so two
        // sign-ins counted by that moment fail the test.
        await PageTests.Until(() => signIns.Count > 0);
        Assert.Equal(1, signIns.Count);
        AppMessagingService.Unregister(signIns);
    }

    [Fact]
    public async Task ThePickEventQuickLinkOpensItsPopupOverTheDashboardAndItsCloseButtonClosesIt()
    {
        await ServerTests.SignIn("jsmith", "Welcome1!");
        var dashboard = PageFactory.DashboardView(() => { });
        var window = Show(new NavigationPage(new ContentPage { Content = dashboard }));

        // The tile is matched by its model's TileType. It is null until the dashboard has loaded
        // that tile.
        DashboardTileView PickEvent() => Find<DashboardTileView>(dashboard).FirstOrDefault(tile => tile.Model?.TileType == "PickEvent");
        await PageTests.Until(() => PickEvent() != null);
        // The tap goes to the tile's first descendant that has a gesture recognizer, the same
        // element a finger would reach.
        Tap(Find<View>(PickEvent()).First(view => view.GestureRecognizers.Count > 0));

        // The popup must be the only modal page on the window.
        var popup = Assert.IsType<PickEventPopupPage>(Assert.Single(window.Navigation.ModalStack));
        await PageTests.Until(() => Find<PickEventCardView>(popup).Count > 0);
        // The close control is the Xmark icon inside the popup.
        Tap(Find<IconImage>(popup).First(icon => icon.Icon == IconSet.fas_Xmark));
        // The popup counts as closed only when the modal stack is empty again.
        await PageTests.Until(() => window.Navigation.ModalStack.Count == 0);
    }

    [Fact]
    public async Task TheVideoResponseQuickLinkShowsItsRecordAlertOverTheDashboard()
    {
        await ServerTests.SignIn("jsmith", "Welcome1!");
        var dashboard = PageFactory.DashboardView(() => { });
        Show(new NavigationPage(new ContentPage { Content = dashboard }));

        DashboardTileView VideoResponse() => Find<DashboardTileView>(dashboard).FirstOrDefault(tile => tile.Model?.TileType == "VideoResponse");
        await PageTests.Until(() => VideoResponse() != null);
        Tap(Find<View>(VideoResponse()).First(view => view.GestureRecognizers.Count > 0));

        // The alert is looked for inside the dashboard's own PageLayout, not on the modal stack.
        Assert.Contains(Find<Label>(dashboard.PageLayout), label => label.Text == LanguageService.Instance["Record Response"]);
    }

    [Fact]
    public async Task AnInclusionWordListClearedInTheCoachingSettingsIsSavedEmpty()
    {
        // Settings are read for the roster in SessionService.RosterID, so this chooses whose saved
        // settings the page shows.
        SessionService.RosterID = 16;
        var page = PageFactory.VideoCoachingSettings();
        Show(page);
        StyledEntry Field(string placeholder) => Find<StyledEntry>(page).Single(entry => entry.Placeholder == LanguageService.Instance[placeholder]);
        // Blocks on the query result and requires exactly one settings row for the roster.
        string Saved() => DatabaseService.Current.Get<Aspire.Common.Models.VideoCoachingSettings>().Result.Single().InclusionWords;
        // the saved settings are shown
        await PageTests.Until(() => Field("Expected WPM").Text == "150");
        var words = Find<Editor>(Field("Inclusion Words (Comma Seperated)")).Single();

        words.Text = "deal,close";
        await PageTests.Until(() => Saved() == "deal,close");
        // Clearing the field must store an empty string, not keep the previous value "deal,close".
        words.Text = "";
        await PageTests.Until(() => Saved() == "");

        // exclusion words typed at once after inclusion words: both lists are saved
        words.Text = "deal";
        Find<Editor>(Field("Exclusion Words (Comma Seperated)")).Single().Text = "um,uh";
        string Excluded() => DatabaseService.Current.Get<Aspire.Common.Models.VideoCoachingSettings>().Result.Single().ExclusionWords;
        await PageTests.Until(() => Saved() == "deal" && Excluded() == "um,uh");
    }

    [Fact]
    public async Task TheVideoPageHidesItsBackButtonWhenTheScreenIsTurnedUntilItIsClosed()
    {
        var root = new NavigationPage(new ContentPage());
        Show(root);
        var page = PageFactory.ViewVideo("https://demo.yardiaspire.com/video.mp4");
        var back = Find<CommonButton>(page).Single(button => button.Icon == IconSet.fas_Chevron_Left);
        var upright = DeviceDisplay.Current.MainDisplayInfo;
        // The copy swaps width and height and reports landscape, as a phone turned on its side
        // would.
        var turned = upright with { Width = upright.Height, Height = upright.Width, Orientation = DisplayOrientation.Landscape };
        try
        {
            await root.PushAsync(page);
            DeviceDisplay.Current.MainDisplayInfo = turned;
            // While the page is shown, turning the screen hides the back button by setting its
            // opacity to 0.
            Assert.Equal(0, back.Opacity);
            DeviceDisplay.Current.MainDisplayInfo = upright;

            // After the page is popped, turning the screen must no longer reach it, so the button
            // keeps opacity 1.
            await root.PopAsync();
            DeviceDisplay.Current.MainDisplayInfo = turned;
            Assert.Equal(1, back.Opacity);
        }
        finally { DeviceDisplay.Current.MainDisplayInfo = upright; }
    }

    [Fact]
    public async Task ASuperadminsAdminMenuItemOpensItsAngularPage()
    {
        // signed in as the app does it: the session with the user's Angular role, MainActivity running, the landing page shown
        await ServerTests.SignIn("admin", "Admin123!");
        // Only the first role returned is stored in the session.
        SessionService.AngularRoles = (await new ProfileService().GetAngularRoles())[0];
        // Reading a static field of MainActivity runs the class's static initialisation before the
        // activity is started.
        _ = MainActivity.NOTIFICATION_EXTRAKEY;
        // An activity started with the main action, as the launcher would start it.
        ActivityThread.StartActivity(new Intent(Intent.ActionMain));
        var landing = PageFactory.Landing();
        var navigation = new NavigationPage(landing);
        Show(navigation);

        SimpleFlyoutItemView Item(string name) => Find<SimpleFlyoutItemView>(landing).FirstOrDefault(item => item.FlyoutItem?.Name == name);
        // the menus and the dashboard (its last section holds the pick-event link) have loaded
        await PageTests.Until(() => Item("Admin") != null && Find<DashboardTileView>(landing).Any(tile => tile.Model?.TileType == "PickEvent"));
        Tap(Item("Admin"));
        Tap(Item("Users"));
        Tap(Item("Manage users"));

        await PageTests.Until(() => navigation.CurrentPage is AngularAdminViewingPage);
    }

    [Fact]
    public async Task TheLandingPageShownAgainBeforeItsMenusLoadHoldsEachMenuItemOnce()
    {
        await ServerTests.SignIn("jsmith", "Welcome1!");
        _ = MainActivity.NOTIFICATION_EXTRAKEY;
        ActivityThread.StartActivity(new Intent(Intent.ActionMain));
        // the app's one UI thread, as the phone runs it, so the loads' main-thread work runs in turn
        var ui = new Aspire.Host.UiThread();
        // The loop is a background thread, so it cannot keep the test process alive after the test
        // ends.
        new Thread(() => ui.Loop(_ => { }, () => { })) { IsBackground = true }.Start();
        MainThread.UiContext = ui;
        var shown = new TaskCompletionSource<List<string>>();
        // All page work runs inside this posted callback on that thread. The result comes back
        // through the TaskCompletionSource, and an exception is passed along so the test fails
        // instead of waiting forever.
        ui.Post(async _ =>
        {
            try
            {
                var landing = PageFactory.Landing();
                var navigation = new NavigationPage(landing);
                Show(navigation);
                // gone and back before the first load's items are added
                await navigation.PushAsync(new ContentPage());
                await navigation.PopAsync();
                await PageTests.Until(() => Find<SimpleFlyoutItemView>(landing).Count > 0 && Find<DashboardTileView>(landing).Any(tile => tile.Model?.TileType == "PickEvent"));
                // Gives a late second load time to add duplicate items before the routes are read.
                await Task.Delay(500);
                shown.SetResult(landing.MenuItems.Select(item => item.Route).ToList());
            }
            catch (Exception e) { shown.SetException(e); }
        }, null);

        var routes = await shown.Task;
        // The loop is stopped and the context cleared before the assert, so a failing assert
        // cannot leave them set for later tests.
        ui.Stop();
        MainThread.UiContext = null;
        // Distinct keeps the first occurrence of each route in order. The two sequences are
        // therefore equal only when no route repeats.
        Assert.Equal(routes.Distinct(), routes);
    }

    [Fact]
    public async Task ARetakeDuringPlaybackStopsThePlaybackSoTheNextRecordingKeepsItsTime()
    {
        var page = PageFactory.AudioRecording("");
        Show(page);
        FAB Button(IconSet icon) => Find<FAB>(page).Single(button => button.Icon == icon);

        Tap(Button(IconSet.fas_Microphone));
        // The first recording runs for about 1.2 s.
        await Task.Delay(1200);
        // The stop button is the same FAB with its icon changed, so record still refers to it
        // after it turns back into the microphone.
        var record = Button(IconSet.fas_Stop);
        Tap(record);
        await PageTests.Until(() => record.Icon == IconSet.fas_Microphone);
        Tap(Button(IconSet.fas_Play));
        Find<Button>(page).Single(button => button.Text == LanguageService.Instance["Retake"]).SendClicked();
        // Starts a new recording while the retaken playback would otherwise still be running.
        Tap(record);

        // the new recording's time goes on past the length of the one that was playing
        await PageTests.Until(() => Find<Label>(page).Any(label => label.Text == StringUtils.MillisToString(3000)));
    }

    [Fact]
    public async Task TheAudioSheetDismissedWhileRecordingStopsItsClock()
    {
        var page = PageFactory.AudioRecording("");
        Show(page);
        Tap(Find<FAB>(page).Single(button => button.Icon == IconSet.fas_Microphone));
        var second = StringUtils.MillisToString(1000);
        // Waits until the clock shows one second of recording.
        await PageTests.Until(() => Find<Label>(page).Any(label => label.Text == second));
        var time = Find<Label>(page).Single(label => label.Text == second);

        page.Dismiss();
        await Task.Delay(1500);
        // Had the clock kept running after Dismiss, the label would read two seconds by now, not
        // one.
        Assert.Equal(second, time.Text);
    }

    [Fact]
    public async Task AProfileSaveRefusedByTheServerIsToldAndKeepsTheEditsOpen()
    {
        await ServerTests.SignIn("jsmith", "Welcome1!");
        var profile = PageFactory.ProfileView();
        Show(new ContentPage { Content = profile });
        string asked = null;
        // Captures the question the page shows and answers it with the first choice, as the
        // constructor's default does.
        Screen.Ask = (question, initial, choices) => { asked = question; return Task.FromResult(choices.FirstOrDefault()); };
        StyledEntry City() => Find<StyledEntry>(profile).SingleOrDefault(entry => entry.Placeholder == LanguageService.Instance["City"]);
        // Waits until the profile has loaded and the city field holds a value.
        await PageTests.Until(() => !string.IsNullOrEmpty(City()?.Text));
        var edit = Find<FAB>(profile).Single(button => button.Icon == IconSet.fas_Pen);

        Tap(edit);
        // The pen becoming a check shows the profile is in edit mode.
        await PageTests.Until(() => edit.Icon == IconSet.fas_Check);
        City().Text = "Goleta";
        // the session ends before the save
        await SessionService.SaveAuth("", "");
        Tap(edit);

        await PageTests.Until(() => asked != null);
        Assert.Contains(LanguageService.Instance["ErrorSavingProfile"], asked);
        // After the refused save, the page is still in edit mode with the typed city kept.
        Assert.Equal((IconSet.fas_Check, "Goleta"), (edit.Icon, City().Text));

        // nothing answers at all
        asked = null;
        SessionService.CurrentClientDomain = "127.0.0.1:1";
        Tap(edit);
        await PageTests.Until(() => asked != null);
        // A failed connection is reported in the same way and also keeps the edits open.
        Assert.Equal((IconSet.fas_Check, "Goleta"), (edit.Icon, City().Text));
    }

    [Fact]
    public async Task TheRegisterPageShownAgainShowsItsCustomFieldsOnce()
    {
        await ServerTests.SignIn("", "");
        // the app's styles hold the radio fields' template
        app.Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Styles());
        var page = PageFactory.Register();
        var navigation = new NavigationPage(page);
        Show(navigation);
        // Counts the custom "Employee number" field, which is matched by its untranslated
        // placeholder.
        int EmployeeNumbers() => Find<StyledEntry>(page).Count(entry => entry.Placeholder == "Employee number");
        // Waits until the first fetch has added the custom fields.
        await PageTests.Until(() => EmployeeNumbers() > 0);

        await navigation.PushAsync(new ContentPage());
        await navigation.PopAsync();
        // time for a second fetch of the fields
        await Task.Delay(500);
        // Exactly one field after the page is shown again means the second fetch did not add its
        // fields a second time.
        Assert.Equal(1, EmployeeNumbers());
    }

    [Fact]
    public async Task ASpeechOpenedForEditingCountsItsWordsAcrossLinesFromTheStart()
    {
        var window = Show(new NavigationPage(new ContentPage()));
        // Each word is on its own line. For example, splitting only on spaces would find 1 word,
        // while counting across lines finds 120.
        var speech = new WrittenSpeech { Name = "Pitch", Content = string.Join("\n", Enumerable.Repeat("word", 120)) };

        Presenter.EditWrittenSpeech(new WrittenSpeechesViewModel(), speech);

        await PageTests.Until(() => window.Navigation.ModalStack.Count == 1);
        // The met message must already be shown when the editor opens, before anything is typed.
        Assert.Contains(LanguageService.Instance["Minimum word count met!"], Find<Label>(window.Navigation.ModalStack.Single()).Select(label => label.Text));
    }

    static async Task<ClientWebSocket> Desktop(string token)
    {
        await ServerTests.SignIn("", "");
        // Signs the session out after SignIn, so the pages under test run as they would without a
        // signed-in user.
        SessionService.IsLoggedIn = false;
        var desktop = new ClientWebSocket();
        // Connects as the desktop side of the media-record socket for this token. The caller owns
        // the socket and disposes it.
        await desktop.ConnectAsync(new Uri($"wss://{ServerFixture.Host}/WebServices/wssGenericMediaRecordMessenger.ashx?token={token}"), default);
        // The init message marks this socket as the desktop.
        await ServerTests.Send(desktop, """{"sender":"init","type":"desktop"}""");
        return desktop;
    }

    [Theory]
    [InlineData("profilepicture-1", typeof(VideoPhotoCapturePage))]
    [InlineData("courseaudio-1", typeof(AudioRecordingPage))]
    public async Task AMediaLinkOpensItsSheetPairedWithTheDesktopAndTheBackKeyTellsTheDesktopAndClosesIt(string token, Type sheet)
    {
        using var desktop = await Desktop(token);
        var window = Show(new NavigationPage(new ContentPage()));

        // The audio sheet and the photo/video sheet each have their own way in, and both take the
        // path "/mr/" plus the token.
        if (sheet == typeof(AudioRecordingPage)) NavUtils.NavigateToAudioRecording("/mr/" + token);
        else NavUtils.NavigateToPhotoVideo("/mr/" + token);

        // "10" must be the first message the desktop receives.
        Assert.Equal("10", await ServerTests.Receive(desktop));
        Assert.IsType(sheet, Assert.Single(window.Navigation.ModalStack));
        // The sheet shows "Connected" once it is paired with the desktop.
        await PageTests.Until(() => Find<Label>(window.Navigation.ModalStack.Single()).Any(label => label.Text == LanguageService.Instance["Connected"]));

        ((IWindow)window).BackButtonClicked();

        // The back key makes the sheet send CloseWss to the desktop before the sheet closes.
        Assert.Equal("""{"sender":"mobile","type":"CloseWss"}""", await ServerTests.Receive(desktop));
        await PageTests.Until(() => window.Navigation.ModalStack.Count == 0);
    }
}
