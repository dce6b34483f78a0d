/*
 * Provides a base content page that stacks a navigation bar above a content view in a two-row grid
 * and reacts to app-wide messages. When the page appears, it rebuilds the status bar behavior
 * after a short delay and registers a message listener. A background task then checks whether an
 * app update, terms acceptance or a pending deep link needs handling. When the page disappears, it
 * removes the theme handler, the status bar behavior and the message registration. Incoming
 * messages restyle the status bar, serve deep links or toggle the loading indicator, and are then
 * re-raised through the ReceivedMessage event.
 */
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

/// <summary>
/// Event data wrapping the message that BasePage re-raises through its ReceivedMessage event.
/// </summary>
public class ReceivedMessage : EventArgs {
    public TalrarelMessage? Message { get; set; }
}

public class BasePage : ContentPage, IStatusReadyPage {
    /// <summary>
    /// Color and style passed to UIUtils.DetermineStatusBarBehavior when the status bar behavior is
    /// rebuilt; neither property has a change callback, so setting one takes effect only at the
    /// next SetStatusBarStyle call.
    /// </summary>
    public static readonly BindableProperty StatusBarColorProperty =
    BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(BasePage), null, BindingMode.OneWay);
    public static readonly BindableProperty StatusStyleProperty =
        BindableProperty.Create(nameof(StatusStyle), typeof(StatusBarStyle), typeof(BasePage), StatusBarStyle.Default, BindingMode.OneWay);

    private readonly IAnnouncementService _annouceService;
    private readonly IStatusIndicatorManager _statusIndicator;

    public Color StatusBarColor { get => (Color)GetValue(StatusBarColorProperty); set => SetValue(StatusBarColorProperty, value); }
    public StatusBarStyle StatusStyle { get => (StatusBarStyle)GetValue(StatusStyleProperty); set => SetValue(StatusStyleProperty, value); }

    public LanguageService LangService {
        get {
            return LanguageService.Instance;
        }
    }
    public Grid PageLayout { get; private set; }

    public event EventHandler<ReceivedMessage> ReceivedMessage;
    public readonly NavBar NavBar;
    public readonly ContentView Page;
    public readonly Label PageTitle;

    private StatusBarBehavior _statusBarBehavior;

    /// <summary>
    /// When true and terms still need acceptance, appearing pushes the terms page modally instead
    /// of checking deep links.
    /// </summary>
    public bool TermsApplicablePage { get; set; }


    private readonly Grid _titleView;

    /// <summary>
    /// Sets up the nav bar before the layout uses it; passing showNavBar false hides the bar
    /// without animation and leaves the content view in its own row.
    /// </summary>
    public BasePage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, bool showNavBar = true, bool termsApplicable = true)
    {
        _statusIndicator = statusIndicator;
        _annouceService = announcementService;
        TermsApplicablePage = termsApplicable;

        NavBar = new NavBar();
        Page = new ContentView();
        PageTitle = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        PageTitle.SetDynamicResource(Label.TextColorProperty, "TextColor");
        _titleView = new Grid();
        SetupNavBar();

        // Row 0 sizes to the nav bar (Auto) and row 1 gives the remaining height to the content
        // view (Star).
        PageLayout = new Grid
        {
            RowDefinitions = Rows.Define(Auto, Star),
            Children = { NavBar.Row(0), Page.Row(1) }
        };
        Content = PageLayout;

        if (!showNavBar)
        {
            HideNavBar(true, false);
        }
    }

    protected override void OnAppearing() {
        base.OnAppearing();

        // destroy and rebuild StatusBarBehavior
        MainThread.BeginInvokeOnMainThread(async () => {
            // Runs on the main thread after a 150 ms wait, so the restyle happens after
            // OnAppearing has already returned.
            await Task.Delay(150);
            SetStatusBarStyle();
        });

        // register listener
        RegisterListener();

        // run on a background thread due to not being high-importance
        Task.Run(async () => {
            // check for app update (pop modal if so)
            if (SessionService.NeedsToUpdateApp) {
                // A pending update wins: the alert is shown and neither terms nor deep links are
                // checked on this appearance.
                UIUtils.UpdateAppAlert();
                return;
            }
            // After 1200 ms, deep link handling is marshalled to the main thread because it may
            // navigate.
            await Task.Delay(1200);

            // if we don't need to do terms and conditions, check for a deep link
            if (!SessionService.NeedsToAcceptTermsAndConditions) {
                MainThread.BeginInvokeOnMainThread(CheckDeepLink);
            } else if (this.TermsApplicablePage) {
                // The terms page is pushed after a further 2000 ms, about 3.2 s after appearing,
                // and always from the main thread.
                Task.Run(async () => {
                    await Task.Delay(2000);
                    MainThread.BeginInvokeOnMainThread(() => {
                        Navigation.PushModalAsync(PageFactory.TermsPage());
                    });
                });
            }
        });

        // Paired with the unsubscribe in OnDisappearing; each appearance adds one handler, so
        // without the removal the handlers would stack.
        Application.Current.RequestedThemeChanged += SystemThemeChanged;
    }

    protected override void OnDisappearing()
    {
        Application.Current.RequestedThemeChanged -= SystemThemeChanged;

        Behaviors.Remove(_statusBarBehavior);
        AppMessagingService.Unregister(this);
        base.OnDisappearing();
    }

    private void RegisterListener() {
        // Returns early when WeakReferenceMessenger.Default already has this page registered for
        // TalrarelAppMessage, so repeated appearances do not register twice.
        if (WeakReferenceMessenger.Default.IsRegistered<TalrarelAppMessage>(this)) {
            return;
        }
        AppMessagingService.Register(this, (_, message) => {
            TalrarelMessage? msg = message.Value;
            if (msg is null) { return; }
            // At most one branch runs per message, but every non-null message is still forwarded
            // to ReceivedMessage at the end.
            if (msg.MessageType == "theme-changed" || msg.MessageType == "check-status-bar-style") {
                SetStatusBarStyle();
            } else if (msg.MessageType == "deep-link-saved" && !SessionService.NeedsToAcceptTermsAndConditions &&
                !SessionService.NeedsToUpdateApp) {
                // A saved deep link is served only when no update and no terms acceptance is
                // pending; otherwise the message is just forwarded.
                CheckDeepLink();
            } else if (msg.MessageType == "sli") {
                _statusIndicator.ShowLoadingWithStatus(new(this), LangService["Loading"]);
            } else if (msg.MessageType == "dli") {
                _statusIndicator.Dismiss();
            }
            ReceivedMessage?.Invoke(this, new() { Message = msg });
        });
    }

    private void CheckDeepLink() {
        // While the handshake page is current, any deep link is handed to it as a parse-url
        // message carrying the saved URL rather than being served here.
        if (NavUtils.ThereIsLogInRequiredDeepLink() || NavUtils.ThereIsNonAuthDeepLink()) {
            if(Application.Current.MainPage is NavigationPage navPage &&
                navPage.CurrentPage is HandshakePage) {
                AppMessagingService.Send("BasePage", "parse-url", SessionService.CurrentDeepLinkURL);
                return;
            }
        }
        // Order of precedence: a non-auth link first, then a login-required link when logged in,
        // and only if neither applies the once-per-session announcement check.
        if (NavUtils.ThereIsNonAuthDeepLink()) {
            NavUtils.ServeNonAuthDeepLink();
        }
        // this avoids the chicken-and-the-egg scenario where, while the user is at his landing screen, app recognizes a deep link
        // and by virtue of needing to log in first, needs to go through the front door and then bypass accessible/denied roles
        else if (NavUtils.ThereIsLogInRequiredDeepLink() && SessionService.IsLoggedIn) {
            NavUtils.ServeAuthDeepLink(this);
        }
        else if (SessionService.HasCheckedAnnouncementThisSession == false && SessionService.IsLoggedIn) {
            Task.Run(async () => {
                // Requests announcements with arguments 1 and 0 and shows only the first one; the
                // session flag is set once the call completes, whether or not any were found, so
                // later appearances skip the request.
                List<Models.Announcement> announcement = await _annouceService.GetAnnouncementForModal(1, 0);
                SessionService.HasCheckedAnnouncementThisSession = true;
                if (announcement.Count > 0) {
                    MainThread.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(PageFactory.Announcement(announcement[0].pkAnnounceID, false));
                    });
                }
            });
        }
    }

    private void SetStatusBarStyle() {
        try {
            // The previous behavior is removed before a fresh one is added, so it is replaced
            // rather than accumulated; any exception is logged and ignored.
            Behaviors.Remove(_statusBarBehavior);
            _statusBarBehavior = UIUtils.DetermineStatusBarBehavior(StatusBarColor, StatusStyle);
            Behaviors.Add(_statusBarBehavior);
        }
        catch (Exception ex) {
            AppLogger.LogInformation("LogToCloud", "SetStatusBarStyle", $"INFORMATIONAL CAUGHT EXCEPTION >>> {ex} <<<", null);
        }
    }

    private void SetupNavBar()
    {
        _titleView.Children.Add(PageTitle.Center());
        NavBar.BackIcon = IconSet.fas_Chevron_Left;
        NavBar.BackIconSize = 25;
        NavBar.SetDynamicResource(NavBar.BackIconColorProperty, "TextColor");
        NavBar.FlyoutIcon = IconSet.fas_Bars;
        NavBar.FlyoutIconSize = 25;
        NavBar.SetDynamicResource(NavBar.FlyoutIconColorProperty, "TextColor");
        NavBar.TitleView = _titleView;
        // Back and flyout buttons start disabled; the back action pops the navigation stack and
        // the flyout toggle does nothing.
        NavBar.IsBackEnabled = false;
        NavBar.IsFlyoutEnabled = false;
        NavBar.BackgroundColor = Colors.Transparent;

        NavBar.BackAction = async () => await Navigation.PopAsync();
        NavBar.ToggleFlyout = () => { return; };

    }

    /// <summary>
    /// Moves the bar up by its own height (over 125 ms when animated) and makes it invisible; with
    /// pageContentFills the content view moves to row 0 and spans both rows to take the bar's
    /// space.
    /// </summary>
    public void HideNavBar(bool pageContentFills = true, bool animated = true)
    {
        if (animated)
        {
            NavBar.TranslateTo(NavBar.X, -NavBar.Height, 125);
        }
        else
        {
            NavBar.TranslationY = -NavBar.Height;
        }
        NavBar.Opacity = 0;
        if (pageContentFills)
        {
            Page.Row(0).RowSpan(2);
        }
    }

    /// <summary>
    /// Reverses HideNavBar, always animating: restores opacity, slides back to offset 0 over 125
    /// ms, and with pageContentFilled puts the content back in row 1 alone.
    /// </summary>
    public void ShowNavBar(bool pageContentFilled = true)
    {
        NavBar.Opacity = 1;
        NavBar.TranslateTo(NavBar.X, 0, 125);
        if (pageContentFilled)
        {
            Page.Row(1).RowSpan(1);
        }
    }

    /// <summary>
    /// Rebuilds the status bar behavior whenever the system theme changes while the page is shown.
    /// </summary>
    private void SystemThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        SetStatusBarStyle();
    }

}
