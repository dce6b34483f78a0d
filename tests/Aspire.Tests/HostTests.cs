// The app on the phone stand-in (stubs/Host), driven the way a person drives it: the Host is started as the
// README says, pointed at the server stand-in, and its screen is read and its numbered elements typed into
// and tapped.
using System.Diagnostics;
using System.Text.RegularExpressions;
using Aspire.Common;
using Aspire.Common.Models;
using AspireServer;
using Xunit;

namespace Aspire.Tests;

public class HostTests
{
    [Fact]
    public async Task A_person_types_the_company_signs_in_and_sees_the_landing_tabs()
    {
        var portal = await ServerFixture.Start();
        // The fixture's company always exists on the shared server, so the null-forgiving operator
        // holds here.
        var company = portal.Store.CompanyForHost(ServerFixture.Host)!;
        // the tab bar shows each bottom-nav menu item by its icon
        var tabs = DataStore.Objects(company["menus"]).Where(menu => DataStore.Bool(menu, "InBottomNav"))
            .Select(menu => $"<image {(IconSet)DataStore.Int(menu, "Icon")}>").ToList();
        // With no bottom-nav menus, the Shows below would check only the name and prove nothing
        // about the tabs.
        Assert.NotEmpty(tabs);
        var details = portal.Store.UserByName(company, "jsmith")!["details"];
        var name = $"{DataStore.Str(details, "FirstName")} {DataStore.Str(details, "LastName")}";
        await using var phone = Phone.Start(portal.ProxyUrl);

        await SignIn(phone);

        // the landing page: its tabs, and the user's dashboard
        var screen = await phone.Shows([.. tabs, name]);
        Assert.StartsWith("== LandingPage ==", screen);
    }

    [Fact]
    public async Task A_phone_started_again_with_its_company_saved_and_no_one_signed_in_signs_in_from_its_login()
    {
        var portal = await ServerFixture.Start();
        await using var phone = Phone.Start(portal.ProxyUrl);
        await phone.Type("Company address", ServerFixture.Company);
        await phone.Tap("Submit");
        await phone.Shows("== LoginPage ==", "Log In");
        await using var again = await phone.Restart();
        await again.Shows("== LoginPage ==", "Log In");
        await Task.Delay(3000); // the sign-out that starting with no one signed in sends has ended

        await again.Type("Username", "jsmith");
        await Task.Delay(3000); // and the name typed stays
        await again.Type("Password", "Welcome1!");
        await again.Tap("Log In");
        await again.Answer("Fingerprint reader", "no");

        await again.Shows("== LandingPage ==");
    }

    static async Task SignIn(Phone phone, string user = "jsmith", string password = "Welcome1!")
    {
        await phone.Type("Company address", ServerFixture.Company);
        await phone.Tap("Submit");
        await phone.Type("Username", user);
        await phone.Type("Password", password);
        await phone.Tap("Log In");
        await phone.Answer("Fingerprint reader", "no");
    }

    // ---- links: a magic link that starts the app, a company link while it runs, a link copied before it starts ----

    [Fact]
    public async Task A_magic_link_that_starts_the_app_validates_its_code_and_asks_for_a_new_password()
    {
        var portal = await ServerFixture.Start();
        // The app is started with the link as its argument, the way a tapped link starts it.
        await using var phone = Phone.Start(portal.ProxyUrl, "https://demo.learnportal.example/login?ocl=NEWHIRE-7Q2X");

        await phone.Shows("Validating Magic Link...");
        await phone.Shows("== PasswordResetPage ==");
    }

    [Fact]
    public async Task A_company_link_from_another_app_signs_out_to_the_handshake_and_the_login()
    {
        var portal = await ServerFixture.Start();
        await using var phone = Phone.Start(portal.ProxyUrl);
        await SignIn(phone);
        await phone.Shows("== LandingPage ==");

        // "link" hands the running app a link as if another app had opened it.
        phone.Send("link https://demo.learnportal.example/app");

        await phone.Shows("== HandshakePage ==");
        await phone.Shows("== LoginPage ==", "Log In");
    }

    [Fact]
    public async Task An_expired_token_is_renewed_when_the_app_comes_back_from_the_background()
    {
        // The shared server is started first, and its StateFolder is reused by this test's own
        // portal.
        await ServerFixture.Start();
        // A separate portal, because only this one issues tokens that last 20 seconds.
        await using var portal = await Portal.StartAsync(new PortalSettings { Port = 0, ProxyPort = 0, StateFolder = ServerFixture.StateFolder, TokenSeconds = 20 });
        var signedIn = DateTime.UtcNow;
        await using var phone = await SignedIn(portal, "jsmith", "Welcome1!");
        await phone.Shows("pts", "Quick Links");

        phone.Send("home");
        // Waits until 22 seconds after sign-in, 2 seconds past the 20-second token life. Math.Max
        // keeps the delay at zero or more if sign-in already took longer, because Task.Delay
        // rejects a negative span.
        await Task.Delay(TimeSpan.FromTicks(Math.Max(0, (signedIn.AddSeconds(22) - DateTime.UtcNow).Ticks)));
        phone.Send("open");
        await phone.Tap("Events");

        // with the token left expired, the events call would be refused and the app would sign out to the login page
        await phone.Shows("== TrainingSearchPage ==", "Leasing Workshop");
    }

    [Fact]
    public async Task A_company_link_copied_before_the_app_starts_is_offered_on_the_handshake_page()
    {
        var portal = await ServerFixture.Start();
        await using var phone = Phone.Start(portal.ProxyUrl);
        await phone.Shows("== HandshakePage ==");
        // "copy" puts the link on the clipboard. The restart matters because the handshake page
        // offers a copied link only when it starts.
        phone.Send("copy https://demo.learnportal.example/app");
        await using var again = await phone.Restart();

        await again.Tap("Use copied link");

        await again.Shows("== LoginPage ==", "Log In");
    }

    // ---- what a page's script and the system settings start ----

    [Fact]
    public async Task A_page_script_shows_the_angular_page_and_opens_a_course()
    {
        var portal = await ServerFixture.Start();
        await using var phone = Phone.Start(portal.ProxyUrl);
        await SignIn(phone);
        // The announcement's web view prints as "<web URL>", and the URL is taken from that line.
        var url = Regex.Match(await phone.Shows("== AnnouncementPage ==", "Loading...", "<web https"), @"<web (\S+)>").Groups[1].Value;

        // The page's ready message carries the URL it was loaded with.
        phone.Send($"page readyForOtherActions-{url}");
        phone.Send("page modal-ready");
        Assert.DoesNotContain("Loading", await phone.Shows("== AnnouncementPage =="));

        phone.Send("page course-101");
        await phone.Shows("== CoursePage ==");
    }

    [Fact]
    public async Task The_e_sign_page_shows_the_document_once_its_script_answers_that_the_signing_panel_is_there()
    {
        var portal = await ServerFixture.Start();
        await using var phone = await SignedIn(portal, "jsmith", "Welcome1!");
        await phone.Tap("Sign your offer letter");
        await phone.Shows("== SigningPage ==", "Loading...");

        phone.Send("script true");

        await phone.ShowsWithout("== SigningPage ==", "Loading");

        // covered by an announcement and shown again, it looks for the panel anew
        phone.Send("push " + System.Text.Json.JsonSerializer.Serialize(AndroidTests.AnnouncementPush("41", "Safety week")));
        await phone.Tap("Safety week");
        await phone.Tap("fas_Xmark");
        await phone.ShowsWithout("== SigningPage ==", "Loading");
    }

    [Fact]
    public async Task A_course_uploads_a_picked_video_with_the_media_token_its_page_holds()
    {
        var portal = await ServerFixture.Start();
        var video = Path.Combine(Path.GetTempPath(), $"aspire-clip-{Guid.NewGuid():N}.mp4");
        await File.WriteAllBytesAsync(video, new byte[2048]);
        await using var phone = await SignedIn(portal, "jsmith", "Welcome1!");
        await phone.Tap("Fair Housing Basics");
        await phone.Shows("== CoursePage ==", "<web https");

        // with no answer from the page's script the token is null, which the server refuses
        phone.Send("""script "coursevideoresponse101" """);
        phone.Send("page uploadfile");
        await phone.Answer("Pick a file", video);

        await phone.Shows("File uploaded successfully.");
        File.Delete(video);
    }

    [Fact]
    public async Task The_mentor_hub_saves_a_file_its_page_downloads_under_the_name_it_gave_and_refuses_a_web_address()
    {
        var portal = await ServerFixture.Start();
        var saved = Path.Combine(Path.GetTempPath(), $"aspire-report-{Guid.NewGuid():N}.pdf");
        var pdf = "%PDF-1.1\n%%EOF\n"u8.ToArray();
        await using var phone = await SignedIn(portal, "jsmith", "Welcome1!");
        await phone.Tap("Mentor Hub");
        await phone.Shows("== MentorHubPage ==", "mentorhub");

        phone.Send("page saving-file-report.pdf");
        phone.Send("download data:application/pdf;base64," + Convert.ToBase64String(pdf));
        await phone.Answer("Save report.pdf as", saved);
        // The file may still be open or half-written while it is saved, so an IOException counts
        // as not yet saved.
        await PageTests.Until(() => { try { return File.ReadAllBytes(saved).SequenceEqual(pdf); } catch (IOException) { return false; } });
        File.Delete(saved);

        phone.Send("download https://demo.yardiaspire.com/resources/safety-manual.pdf");
        await phone.Tells("File Download Failed");
    }

    [Fact]
    public async Task A_notification_tapped_after_the_app_closed_starts_it_on_that_announcement()
    {
        var portal = await ServerFixture.Start();
        await using var phone = await SignedIn(portal, "jsmith", "Welcome1!");
        phone.Send("push " + System.Text.Json.JsonSerializer.Serialize(AndroidTests.AnnouncementPush("41", "Safety week")));
        await phone.Shows("(notification) Announcement: Safety week");

        // Back from the landing page closes the app, so tapping the notification has to start it
        // again.
        phone.Back();
        await phone.Tap("Safety week");

        // the announcement is pushed onto the landing page, not the once-a-session check's modal over it
        Assert.DoesNotContain("below)", await phone.Shows("== AnnouncementPage =="));
    }

    [Fact]
    public async Task Closing_video_coaching_during_a_session_saves_it_and_closes_the_page()
    {
        await ServerFixture.Start();
        // a server of its own: the language test leaves cvega reading Español on the shared one
        await using var portal = await Portal.StartAsync(new PortalSettings { Port = 0, ProxyPort = 0, StateFolder = ServerFixture.StateFolder });
        await using var phone = await CoachingWithASpeech(portal);
        await phone.Tap("Start Session");
        await phone.Tap("Pitch");
        await phone.Shows("End Session");

        await phone.Tap("fas_Xmark");

        await phone.Shows("Recording Saved!");
        await phone.Shows("== LandingPage ==");
    }

    [Fact]
    public async Task A_discarded_coaching_session_leaves_none_of_its_counts_to_the_next_saved_one()
    {
        await ServerFixture.Start();
        await using var portal = await Portal.StartAsync(new PortalSettings { Port = 0, ProxyPort = 0, StateFolder = ServerFixture.StateFolder });
        // a low hum, which a running session counts as spoken too low every 1.6 seconds
        var hum = Path.Combine(Path.GetTempPath(), $"aspire-hum-{Guid.NewGuid():N}.wav");
        using (var writer = new BinaryWriter(File.Create(hum)))
        {
            // A 44-byte WAV header: the RIFF size is 36 plus the data size, then a 16-byte fmt
            // chunk for PCM (1) with 1 channel.
            writer.Write("RIFF"u8); writer.Write(36 + 120000); writer.Write("WAVEfmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
            // The sample rate is 1000 Hz, the byte rate 2000 (1000 samples × 2 bytes), the block
            // align 2 and the sample size 16 bits. The data is 120000 bytes.
            writer.Write(1000); writer.Write(2000); writer.Write((short)2); writer.Write((short)16); writer.Write("data"u8); writer.Write(120000);
            // 60000 samples of 2 bytes fill the 120000 bytes: 60 seconds at 1000 Hz, all at the
            // same low level.
            for (var sample = 0; sample < 60000; sample++) writer.Write((short)100);
        }
        await using var phone = await CoachingWithASpeech(portal, hum);
        await phone.Tap("Start Session");
        await phone.Tap("Pitch");
        // Three low counts at 1.6 seconds each, reached about 4.8 seconds into the session.
        await phone.Shows($"{1000 - 3 * VideoCoachingConsts.LOW_PENALTY} pts.");
        await phone.Tap("End Session");
        await phone.Tap("Discard");
        await phone.Shows("Discarded");

        await phone.Tap("Start Session");
        await phone.Tap("Pitch");
        await phone.Tap("End Session");
        await phone.Type("Speech Practice", "Second");
        await phone.Tap("Save");
        await phone.Shows("Recording Saved!");
        await phone.Tap("fas_List");

        // the second session, ended at once, counts none of the first one's three
        var tooLow = Regex.Match(await phone.Shows("Second", "Too Soft"), @"\((\d+) \* -\d+ Too Soft\)");
        // Up to two counts are allowed for the hum heard while the second session runs. Three or
        // more would mean the discarded session's counts carried over.
        Assert.InRange(int.Parse(tooLow.Groups[1].Value), 0, 2);
        File.Delete(hum);
    }

    [Fact]
    public async Task The_app_preferences_entry_shows_the_logs_and_shares_them()
    {
        var portal = await ServerFixture.Start();
        await using var phone = Phone.Start(portal.ProxyUrl);
        await phone.Shows("== HandshakePage ==");

        phone.Send("prefs");
        await phone.Tap("Share Logs");

        await phone.Tells("Shared Aspire Logs: ", "aspire.log");
    }

    [Fact]
    public async Task A_company_that_is_not_found_is_answered_with_the_cross_mark()
    {
        var portal = await ServerFixture.Start();
        await using var phone = Phone.Start(portal.ProxyUrl);

        await phone.Type("Company address", "nosuchcompany");
        await phone.Tap("Submit");

        await phone.Shows("<animation x_mark_animated.json>");
    }

    [Fact]
    public async Task The_superadmins_flyout_shows_its_hidden_parts_once_opened_and_its_Admin_header_opens()
    {
        var portal = await ServerFixture.Start();
        await using var phone = await SignedIn(portal, "admin", "Admin123!");
        // once the dashboard has loaded (its numbers move while it loads)
        Assert.DoesNotContain("fas_Gear", await phone.Shows("fas_Bars", "pts", "Quick Links"));

        await phone.Tap("fas_Bars");
        await phone.Shows("fas_Gear");
        await phone.Tap("Admin");

        await phone.Shows("fas_Chevron_Up", "Users");
    }

    [Fact]
    public async Task An_event_page_shows_its_description_with_no_modal_and_a_course_page_clears_its_loading()
    {
        var portal = await ServerFixture.Start();
        await using var phone = await SignedIn(portal, "jsmith", "Welcome1!");

        await phone.Tap("Leasing Workshop");
        // the page's parts fade in once its description has loaded
        Assert.StartsWith("== EventPage ==", await phone.Shows("Instructors"));
        phone.Back();
        await phone.Tap("Fair Housing Basics");

        await phone.ShowsWithout("content2/course/", "Loading");
    }

    /// <summary>A new phone signed in as the user, on the landing page; an announcement it pops up (one the user has not read) is put away with back, which leaves it unread.</summary>
    static async Task<Phone> SignedIn(Portal portal, string user, string password, string? microphone = null)
    {
        // The read list and the pop-up check are taken before sign-in, while the store still holds
        // what the user had read.
        var read = DataStore.Array(portal.Store.UserByName(portal.Store.CompanyForHost(ServerFixture.Host)!, user)!, "readAnnouncements").Select(id => (int)id!).ToList();
        var popsUp = DataStore.Objects(portal.Store.Announcements).Any(item => DataStore.Bool(item, "bitPopUp") && !read.Contains(DataStore.Int(item, "pkAnnounceID")));
        var phone = Phone.Start(portal.ProxyUrl, microphone: microphone);
        await SignIn(phone, user, password);
        // The menu icon appears once the landing page is drawn.
        await phone.Shows("fas_Bars");
        if (popsUp)
        {
            await phone.Shows("== AnnouncementPage ==");
            phone.Back();
        }
        return phone;
    }

    /// <summary>cvega's phone (its microphone hearing the WAV file) on the video-coaching page, with the written speech Pitch.</summary>
    static async Task<Phone> CoachingWithASpeech(Portal portal, string? microphone = null)
    {
        var phone = await SignedIn(portal, "cvega", "Coach123!", microphone);
        await phone.Tap("Video Coaching");
        await phone.Tap("Begin Coaching");
        await phone.Answer("camera", "1");
        await phone.Answer("microphone", "1");
        await phone.Tap("fas_Gear");
        await phone.Tap("New");
        await phone.Type("Name", "Pitch");
        // A speech of 120 words.
        await phone.Type("Speech Content", string.Join(' ', Enumerable.Repeat("word", 120)));
        await phone.Tap("Save");
        phone.Back();
        return phone;
    }

    /// <summary>The Host in its own process, as a person starts it; its screen read from what it prints.</summary>
    sealed class Phone : IAsyncDisposable
    {
        /// <summary>
        /// The process, and the start info and data folder that Restart reuses to start the same
        /// phone again.
        /// </summary>
        readonly Process _process;
        readonly ProcessStartInfo _start;
        readonly string _data;
        /// <summary>
        /// Every line printed, and the screens completed since the last input. Both are guarded by
        /// locking _lines, which Until also waits on.
        /// </summary>
        readonly List<string> _lines = new();
        readonly List<string> _screens = new();

        Phone(ProcessStartInfo start, string data)
        {
            // The output handler is attached after Process.Start. It only receives lines once
            // BeginOutputReadLine has run.
            _process = Process.Start(start)!;
            _start = start;
            _data = data;
            _process.OutputDataReceived += (_, e) =>
            {
                // A null line marks the end of the output stream.
                if (e.Data == null) return;
                lock (_lines)
                {
                    // The "> " prompt ends a screen. The screen is the block of lines back to the
                    // last blank line, recorded before the prompt itself is added.
                    if (e.Data == "> ") _screens.Add(string.Join("\n", _lines.AsEnumerable().Reverse().TakeWhile(line => line != "").Reverse()));
                    _lines.Add(e.Data);
                    // Wakes any Until waiting in Monitor.Wait so it can look again.
                    Monitor.PulseAll(_lines);
                }
            };
            _process.BeginOutputReadLine();
        }

        /// <summary>A new phone, the app started on it (with a deep link, as a link tapped elsewhere starts it; its microphone hearing a WAV file).</summary>
        public static Phone Start(string proxyUrl, string? link = null, string? microphone = null)
        {
            // The test runner's own dotnet is used when it is running under dotnet. Otherwise
            // "dotnet" is found on the PATH.
            var dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath! : "dotnet";
            var start = new ProcessStartInfo(dotnet, [Path.Combine(AppContext.BaseDirectory, "Host.dll"), .. link == null ? Array.Empty<string>() : [link]])
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["HTTPS_PROXY"] = proxyUrl;
            // Each phone gets a fresh data folder. Restart keeps it so what the app saved
            // survives, and DisposeAsync deletes it.
            var data = Path.Combine(Path.GetTempPath(), "aspire-host-test-" + Guid.NewGuid().ToString("N"));
            start.Environment["ASPIRE_DATA_DIR"] = data;
            if (microphone != null) start.Environment["ASPIRE_MICROPHONE_WAV"] = microphone;
            return new Phone(start, data);
        }

        /// <summary>The app ended and started again on the same phone.</summary>
        public async Task<Phone> Restart()
        {
            // The old process must exit before the new one starts, so two apps never share the
            // data folder. The link the phone was first started with is passed again.
            Send("quit");
            await _process.WaitForExitAsync();
            return new Phone(_start, _data);
        }

        /// <summary>Waits until a screen drawn since the last input shows every text, and gives that screen.</summary>
        public Task<string> Shows(params string[] texts) => Until(() => _screens.LastOrDefault(screen => texts.All(text => screen.Contains(text, StringComparison.OrdinalIgnoreCase))),
            $"a screen with {string.Join(", ", texts)}");

        /// <summary>Waits until the phone hands out (») what holds every text.</summary>
        public Task<string> Tells(params string[] texts) => Until(() => _lines.LastOrDefault(line => line.StartsWith("» ") && texts.All(line.Contains)), $"» {string.Join(", ", texts)}");
        /// <summary>Waits until a screen drawn since the last input shows the text and not the other.</summary>
        public Task<string> ShowsWithout(string text, string absent) => Until(() => _screens.LastOrDefault(screen => screen.Contains(text, StringComparison.OrdinalIgnoreCase)
            && !screen.Contains(absent, StringComparison.OrdinalIgnoreCase)), $"a screen with {text} and without {absent}");

        /// <summary>Waits for a question holding the text, and answers it.</summary>
        public async Task Answer(string question, string answer)
        {
            await Until(() => _lines.LastOrDefault(line => line.StartsWith("? ") && line.Contains(question)), $"the question {question}");
            Send(answer);
        }

        /// <summary>
        /// Runs on a pool thread, holding the lock except inside Monitor.Wait. The 500 ms wait lets
        /// the 60-second deadline and the process exit be checked even when nothing is printed.
        /// </summary>
        Task<string> Until(Func<string?> found, string what) => Task.Run(() =>
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            lock (_lines)
            {
                string? result;
                while ((result = found()) == null)
                {
                    if (DateTime.UtcNow > until || _process.HasExited)
                        throw new Xunit.Sdk.XunitException($"Never came: {what}:\n{string.Join("\n", _lines.TakeLast(80))}");
                    Monitor.Wait(_lines, 500);
                }
                return result;
            }
        });

        /// <summary>The number the screen gives the element whose line holds the text, once the screen has stopped changing (a page that loads in parts moves its numbers).</summary>
        async Task<int> Number(string text)
        {
            // The screen counts as settled when two reads 300 ms apart are the same.
            string screen, settled = await Shows(text);
            do
            {
                screen = settled;
                await Task.Delay(300);
                settled = await Shows(text);
            }
            while (settled != screen);
            var lines = settled.Split('\n');
            // Element lines begin "[n]". The first such line holding the text is the one tapped.
            return NumberOf(lines.First(line => line.StartsWith('[') && line.Contains(text, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Throws if the line does not begin with "[digits]".
        /// </summary>
        static int NumberOf(string line) => int.Parse(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);

        /// <summary>Types into the field that the label names: a field beside the label (the app's entries float their label over the field).</summary>
        public async Task Type(string label, string text)
        {
            var lines = (await Shows(label)).Split('\n');
            var at = Array.FindIndex(lines, line => line.Contains(label, StringComparison.OrdinalIgnoreCase));
            // A field is a numbered line whose element starts with "[", such as "[7] [". It is
            // looked for on the label's line, then the line above, then the line below.
            var field = new[] { at, at - 1, at + 1 }.Where(i => i >= 0 && i < lines.Length).Select(i => lines[i]).First(line => Regex.IsMatch(line, @"^\[\d+\] \["));
            Send($"type {NumberOf(field)} {text}");
        }

        public async Task Tap(string element) => Send($"tap {await Number(element)}");

        public void Back() => Send("back");

        public void Send(string line)
        {
            // Screens drawn before this input are dropped, so a later Shows waits for the app's
            // answer to it. _lines is kept, so Tells and Answer still see older lines.
            lock (_lines) _screens.Clear();
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        public async ValueTask DisposeAsync()
        {
            // The app is asked to quit, given 10 seconds, and otherwise killed together with its
            // child processes. Only then is the data folder removed, because the app could still
            // write to it.
            if (!_process.HasExited) Send("quit");
            using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try { await _process.WaitForExitAsync(wait.Token); }
            catch (OperationCanceledException) { _process.Kill(true); }
            _process.Dispose();
            if (Directory.Exists(_data)) Directory.Delete(_data, true);
        }
    }
}
