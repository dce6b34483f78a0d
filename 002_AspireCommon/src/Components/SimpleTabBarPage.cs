/*
 * Hosts a content view inside a page that offers a bottom tab bar, a slide-out flyout menu, or a
 * single floating menu button, depending on how each menu item is flagged. A pick from the tab bar
 * or the flyout goes through DeselectIrrelevant, FinishNav and SaveRoute: other items are
 * deselected, NavigateFromMenuItem is raised unless the route equals the saved current one, and
 * URL or in-place routes are remembered in _CurrentItemModel. OnAppearing attaches the messenger
 * listener, the status bar behavior and the sign-out handler, and OnDisappearing detaches them.
 * SetupMenus must run after MenuItems is filled, because it copies the items into the bars once.
 * The flyout opens by shifting and shrinking the main content to reveal the menu behind it, and
 * closes by reversing that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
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
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

namespace Aspire.Common.Components;

public class SimpleTabBarPage : ContentPage, IStatusReadyPage {
    public event EventHandler<ReceivedMessage> ReceivedMessage;
    public event EventHandler<MenuItemEventArgs> NavigateFromMenuItem;

    /// <summary>
    /// Holds the page's real content; it spans both rows of the main grid when no tab bar is shown
    /// and only the top row otherwise.
    /// </summary>
    public readonly ContentView Page;
    private readonly IAnnouncementService _annouceService;
    private readonly IStatusIndicatorManager _statusIndicator;
    private readonly IDomainService _DomainService;
    private readonly SimpleTabBar _TabBar;
    private readonly SimpleFlyout _Flyout;
    private readonly Grid _FlyoutContainer;
    private Border _BrandImageBG;
    private Image _BrandImage;
    private readonly FAB _Logout;
    private readonly BoxView _HideFlyoutView;
    private readonly Border _MainContentBorder;
    private readonly Grid _MainContentLayout;
    private StatusBarBehavior _statusBarBehavior;
    private readonly Label _VersionLabel;
    private readonly FAB _MoreMenuSoloButton;
    private readonly IconImage _SettingsIcon;
    /// <summary>
    /// Set only by SaveRoute; FinishNav compares against it to skip navigating to the same route
    /// again, and SelectDefault uses it to restore the selection.
    /// </summary>
    private MenuItemModel _CurrentItemModel;
    public Grid PageLayout { get; private set; }
    public ObservableCollection<MenuItemModel> MenuItems { get; set; }

    /// <summary>
    /// True by default; when a page sets it false, a pending terms acceptance does not push the
    /// terms modal from OnAppearing.
    /// </summary>
    public bool TermsApplicablePage { get; set; }

    public SimpleTabBarPage(IStatusIndicatorManager statusIndicator, IDomainService domainService, IAnnouncementService announcementService) {
        _statusIndicator = statusIndicator;
        _DomainService = domainService;
        _annouceService = announcementService;
        TermsApplicablePage = true;
        MenuItems = new ObservableCollection<MenuItemModel>();
        // Chosen here and attached in OnAppearing; StatusBarStyle later swaps in a freshly
        // determined behavior.
        _statusBarBehavior = UIUtils.DetermineStatusBarBehavior();

        Page = new ContentView();

        _TabBar = new SimpleTabBar();
        _TabBar.RequestedTab += NavFromTabBar;

        _Flyout = new SimpleFlyout();
        _Flyout.RequestedFlyoutItem += NavFromFlyout;

        _BrandImage = new Image { HeightRequest = 60, Aspect = Aspect.AspectFit };
        _BrandImageBG = new Border {
            Padding = 12,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = Common.Utilities.RUtils.GetInt("BrandImageCornerRadius") },
            Content = _BrandImage
        };

        // The settings icon and the sign-out button start invisible and disabled; ShowFlyout fades
        // them in and enables them, and HideFlyout reverses both.
        _SettingsIcon = new IconImage { Icon = IconSet.fas_Gear, IconSize = 25, Opacity = 0, IsEnabled = false };
        _SettingsIcon.SetDynamicResource(IconImage.IconColorProperty, "TextColor");
        _SettingsIcon.TapGesture(OpenSettings);

        _VersionLabel = new Label { FontSize = 12 };
        _VersionLabel.SetDynamicResource(Label.TextColorProperty, "TextColor");

        _Logout = new FAB {
            ButtonType = FABType.Extended,
            Icon = IconSet.fas_Right_From_Bracket,
            Text = LanguageService.Instance["SignOut"].ToString(),
            Opacity = 0,
            IsEnabled = false
        };

        // Row 0 holds the brand image and settings icon, row 1 is the star-sized menu list taking
        // the leftover height, and rows 2 and 3 keep the version label and sign-out button at the
        // bottom.
        _FlyoutContainer = new Grid {
            Padding = new Thickness(16, 48, 16, 24),
            RowSpacing = 16,
            RowDefinitions = Rows.Define(Auto, Star, Auto, Auto),
            ColumnDefinitions = Columns.Define(Star, Auto),
            Children = {
                _BrandImageBG.Row(0).Column(0),
                _SettingsIcon.Row(0).Column(1).CenterVertical(),
                _Flyout.Row(1).ColumnSpan(2),
                _VersionLabel.Row(2).ColumnSpan(2),
                _Logout.Row(3).ColumnSpan(2).Start()
            }
        };
        _FlyoutContainer.SetDynamicResource(BackgroundColorProperty, "SlideOutColor");

        // Page starts spanning both rows; the Auto row 1 is filled only when the tab bar is added,
        // which shrinks Page to row 0.
        _MainContentLayout = new Grid {
            RowDefinitions = Rows.Define(Star, Auto),
            Children = { Page.Row(0).RowSpan(2) }
        };
        _MainContentBorder = new Border {
            StrokeThickness = 0,
            Stroke = Microsoft.Maui.Graphics.Colors.Transparent,
            Content = _MainContentLayout
        };
        _MainContentBorder.SetDynamicResource(BackgroundColorProperty, "PageColor");

        _HideFlyoutView = new BoxView { Color = Microsoft.Maui.Graphics.Colors.Transparent };
        _HideFlyoutView.TapGesture(CloseFlyout);

        _MoreMenuSoloButton = new FAB { ButtonType = FABType.Regular, Icon = IconSet.fas_Bars, Margin = 16 };
        _MoreMenuSoloButton.Clicked += OpenFlyout;

        // Both children share one cell and the content border is added last, so it covers the
        // flyout container until ShowFlyout moves it aside.
        PageLayout = new Grid {
            Children = { _FlyoutContainer, _MainContentBorder }
        };
        Content = PageLayout;
    }

    protected override void OnAppearing() {
        base.OnAppearing();
        RegisterListeners();
        
        // Added on each appearance and removed in OnDisappearing, so only one instance stays
        // attached.
        Behaviors.Add(_statusBarBehavior);
        StatusBarStyle();
        // Paired with the removal in OnDisappearing so repeated appearances do not stack Logout
        // handlers.
        _Logout.Clicked += Logout;
        _BrandImageBG.BackgroundColor = ColorUtils.AppColor("Primary");
        _BrandImage.Source = GetCompanyLogoURL();

        // When an update is required, only the alert runs: no deep link check, no terms modal, no
        // default selection and no theme-change subscription.
        if (SessionService.NeedsToUpdateApp) {
            UIUtils.UpdateAppAlert();
            return;
        }
        else {
            // Initial deep link parsing from app launch
            if (!SessionService.NeedsToAcceptTermsAndConditions) {
                CheckDeepLink();
            }
            else {
                if (TermsApplicablePage) {
                    // The modal is pushed after a 2 second delay on a background task, then
                    // marshalled back to the main thread because navigation must run on the UI
                    // thread.
                    _ = Task.Run(async () => {
                        await Task.Delay(2000);
                        MainThread.BeginInvokeOnMainThread(() => {
                            Navigation.PushModalAsync(PageFactory.TermsPage());
                        });
                    });
                }
            }
        }

        // After global load + deep link checks, start page
        SelectDefault();

        // Subscribed last so the status bar follows system theme switches while visible;
        // OnDisappearing unsubscribes.
        Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += SystemThemeChanged;
    }

    protected override void OnDisappearing() {
        Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged -= SystemThemeChanged;
        
        Behaviors.Remove(_statusBarBehavior);
        AppMessagingService.Unregister(this);
        _Logout.Clicked -= Logout;
        base.OnDisappearing();
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "") {
        base.OnPropertyChanged(propertyName);
    }

    private void RegisterListeners() {
        // OnAppearing calls this on every appearance, so an existing registration for this page on
        // the default messenger ends it early instead of adding a second one.
        if (WeakReferenceMessenger.Default.IsRegistered<TalrarelAppMessage>(this)) {
            return;
        }

        AppMessagingService.Register(this, (_, message) => {
            TalrarelMessage msg = message.Value;
            if (msg != null) {
                // Because && binds tighter than ||, theme-changed only counts when it comes from
                // UIUtils, while check-status-bar-style matches from any sender.
                if (msg.ControlId == "UIUtils" && msg.MessageType == "theme-changed" || msg.MessageType == "check-status-bar-style") {
                    StatusBarStyle();
                }
                else if (msg.MessageType == "deep-link-saved" && !SessionService.NeedsToAcceptTermsAndConditions && !SessionService.NeedsToUpdateApp) {
                    // Uses the same gate as OnAppearing, so a saved deep link waits while terms or
                    // an update are pending.
                    CheckDeepLink();
                }
                else if (msg.ControlId == "LanguageService" && msg.MessageType == "language-changed") {
                    // Refresh sign out button text
                    _Logout.Text = LanguageService.Instance["SignOut"].ToString();
                }
                else if (msg.MessageType == "sli") { // Start Loading Indicator
                    _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LanguageService.Instance["Loading"]);
                }
                else if (msg.MessageType == "dli") { // Dismiss Loading Indicator
                    _statusIndicator.Dismiss();
                }

		// Every non-null message, handled above or not, is forwarded to ReceivedMessage
		// subscribers with a null sender.
		ReceivedMessage?.Invoke(null, new ReceivedMessage {
			Message = msg,
		});
            }
        });
    }

    private void CheckDeepLink() {
        // While the main navigation page still shows HandshakePage, any pending deep link is
        // handed off for URL parsing and nothing else runs.
        if (NavUtils.ThereIsLogInRequiredDeepLink() || NavUtils.ThereIsNonAuthDeepLink()) {
            if (Microsoft.Maui.Controls.Application.Current.MainPage is Microsoft.Maui.Controls.NavigationPage mainPage && mainPage.CurrentPage is HandshakePage) {
                // Deep link needs to be parsed
                AppMessagingService.Send("BasePage", "parse-url", SessionService.CurrentDeepLinkURL);
                return;
            }
        }

        // Non-auth links are served first; a login-required link is served only when logged in,
        // and when logged out it falls through to the announcement check, which also needs a
        // login, so nothing happens.
        if (NavUtils.ThereIsNonAuthDeepLink()) {
            NavUtils.ServeNonAuthDeepLink();
            return;
        }

        if (NavUtils.ThereIsLogInRequiredDeepLink() && SessionService.IsLoggedIn) {
            NavUtils.ServeAuthDeepLink(this);
            return;
        }

        // ** Announcements

        if (!SessionService.HasCheckedAnnouncementThisSession && SessionService.IsLoggedIn) {
            // Runs at most once per session while logged in; the flag is set only after the fetch
            // returns, and only the first returned announcement is shown, after a 1.2 second
            // pause.
            _ = Task.Run(async () => {
                List<Announcement> announcement = await _annouceService.GetAnnouncementForModal(1, 0);
                SessionService.HasCheckedAnnouncementThisSession = true;
                if (announcement.Count > 0) {
                    await Task.Delay(1200);
                    MainThread.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(PageFactory.Announcement(announcement[0].pkAnnounceID, false));
                    });
                }
            });
            return;
        }
    }

    /// <summary>
    /// Applies platform specific changes to the Status Bar to make icons and text
    /// light or dark depending on the theme
    /// </summary>
    private void StatusBarStyle() {
        // The old behavior is removed before a new one for the current theme is added, so one
        // stays attached; any exception is logged and swallowed.
        try {
            Behaviors.Remove(_statusBarBehavior);
            _statusBarBehavior = UIUtils.DetermineStatusBarBehavior();
            Behaviors.Add(_statusBarBehavior);
        }
        catch (Exception ex) {
            AppLogger.LogInformation("LogToCloud", "StatusBarStyle", $"INFORMATIONAL CAUGHT EXCEPTION >>> {ex} <<<");
        }
    }

    public async void ShowFlyout() {
        var displayInfo = DeviceDisplay.Current.MainDisplayInfo;
        // Converts pixels to device-independent units; for example 1080 px at density 3 gives 360,
        // so the content shifts right by 252.
        double displayWidth = displayInfo.Width / displayInfo.Density;
        // STEP 2. ZOOM OUT ANIMATION FOR PAGE (MAIN HOME PAGE)
        _MainContentBorder.TranslateTo(_MainContentLayout.X + displayWidth * 0.70, _MainContentLayout.Y, 250, Easing.CubicOut);
        // The translation is not awaited and runs alongside the scale; both take 250 ms, and the
        // rounded corner and gray stroke are applied once the scale ends.
        await _MainContentBorder.ScaleTo(0.8, 250, Easing.CubicOut);
        _MainContentBorder.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle {
            CornerRadius = Common.Utilities.RUtils.GetInt("MoreMenuZoomedOutCornerRadius")
        };
        _MainContentBorder.Stroke = Microsoft.Maui.Graphics.Colors.DarkGray;
        _MainContentBorder.StrokeThickness = 0.5;
        // BOX OVER MAIN PAGE TO HIDE IT
        if (!_MainContentLayout.Contains(_HideFlyoutView)) {
            _MainContentLayout.Children.Add(_HideFlyoutView.ZIndex(3).Row(0).RowSpan(2));
        }

        // Show settings and sign out buttons
        _SettingsIcon.FadeTo(1, 250);
        _Logout.FadeTo(1, 250);
        _Logout.IsEnabled = true;
        _SettingsIcon.IsEnabled = true;
        // Refreshed on every open from the app's version and build strings.
        _VersionLabel.Text = $"v.{AppInfo.Current.VersionString} ({AppInfo.Current.BuildString})";

        _MoreMenuSoloButton.FadeTo(0, 125);
    }

    public async Task HideFlyout() {
        // Buttons are disabled at once rather than after the fade, so they cannot be tapped while
        // disappearing; callers await this method so navigation or logout follows the finished
        // animation.
        _Logout.FadeTo(0, 250);
        _SettingsIcon.FadeTo(0, 250);
        _Logout.IsEnabled = false;
        _SettingsIcon.IsEnabled = false;

        // STEP 2. ZOOM BACK IN ANIMATION FOR PAGE (MAIN HOME PAGE)
        _MainContentBorder.TranslateTo(0, 0, 250, Easing.CubicIn);
        await _MainContentBorder.ScaleTo(1, 250, Easing.CubicIn);
        _MainContentBorder.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle {
            CornerRadius = 0,
        };
        _MainContentBorder.Stroke = Microsoft.Maui.Graphics.Colors.Transparent;
        _MainContentBorder.StrokeThickness = 0;
        // Removing the overlay lets taps reach the main content again.
        _MainContentLayout.Children.Remove(_HideFlyoutView);

        _MoreMenuSoloButton.FadeTo(1, 125);
    }

    public void ShowTabBar() {
        // The Contains check makes repeated calls safe to add the tab bar only once.
        if (!_MainContentLayout.Contains(_TabBar)) {
            _MainContentLayout.Add(_TabBar.Row(1));
        }

        Page.RowSpan(1);
    }

    public void HideTabBar() {
        // Page takes both rows again so the content fills the space left by the tab bar.
        _MainContentLayout.Remove(_TabBar);
        Page.RowSpan(2);
    }

    /// <summary>
    /// The flyout is fully closed before the user-logout message is sent.
    /// </summary>
    private async void Logout(object sender, EventArgs e) {
        await HideFlyout();
        AppMessagingService.Send(nameof(SimpleTabBarPage), "user-logout", new { });
    }

    public string GetCompanyLogoURL() {
        return StringUtils.GetCompanyImageSource();
    }
    /// <summary>
    /// Unlike NavFromTabBar, this waits for the flyout to close before selection and navigation
    /// change.
    /// </summary>
    private async void NavFromFlyout(object sender, MenuItemEventArgs e) {
        await HideFlyout();
        DeselectIrrelevant(e.NavTo);
        FinishNav(sender, e.NavTo);
        SaveRoute(e.NavTo);
    }

    private void NavFromTabBar(object sender, MenuItemEventArgs e) {
        DeselectIrrelevant(e.NavTo);
        FinishNav(sender, e.NavTo);
        SaveRoute(e.NavTo);
    }

    /// <summary>
    /// Items sharing the selected route keep their state and all others are cleared; a null
    /// selection leaves every item unchanged.
    /// </summary>
    private void DeselectIrrelevant(MenuItemModel selected) {
        if (selected == null) {
            return;
        }

        for (int i = 0; i < MenuItems.Count; i++) {
            if (MenuItems[i].Route != selected.Route) {
                MenuItems[i].IsSelected = false;
            }
        }
    }

    /// <summary>
    /// For example, with the current route Home, picking Home again is logged and no event is
    /// raised; with no current item the event is always raised, even for a null target.
    /// </summary>
    private void FinishNav(object sender, MenuItemModel to) {
        if (_CurrentItemModel != null) {
            if (_CurrentItemModel.Route == to?.Route) {
                AppLogger.LogInformation(nameof(SimpleTabBarPage), "FinishNav", $"Requested same route >>> {to?.Route} <<<");
                return;
            }
        }

        AppLogger.LogInformation(nameof(SimpleTabBarPage), "FinishNav", to?.Route ?? "no route");
        NavigateFromMenuItem?.Invoke(sender, new MenuItemEventArgs { NavTo = to });
    }

    private void SaveRoute(MenuItemModel navTo) {
        if (navTo == null) {
            return;
        }

        AppLogger.LogInformation(nameof(SimpleTabBarPage), "SaveRoute", $"{navTo.Route} - {navTo.NavigationType}");
        // Only URL, in-place Angular and in-place .NET page items become current, and never the
        // MoreMenu route; other picks navigate without changing what SelectDefault restores.
        if (navTo.Route != "MoreMenu") { // Don't set more menu button to current item
            if (navTo.NavigationType == MenuItemNavType.Url || navTo.NavigationType == MenuItemNavType.InPlaceAngular || navTo.NavigationType == MenuItemNavType.InPlaceNETPage) {
                AppLogger.LogInformation(nameof(SimpleTabBarPage), "SaveRoute", $"Saving >>> {navTo.Route} - {navTo.NavigationType}");
                _CurrentItemModel = navTo;
            }
        }
    }

    /// <summary>
    /// Matches on both route and navigation type; every other item is deselected, so with no match
    /// nothing stays selected.
    /// </summary>
    public void GoToTabFor(string route, MenuItemNavType navType) {
        for (int i = 0; i < MenuItems.Count; i++) {
            if (MenuItems[i].Route == route && MenuItems[i].NavigationType == navType) {
                MenuItems[i].IsSelected = true;
            }
            else {
                MenuItems[i].IsSelected = false;
            }
        }
    }

    /// <summary>
    /// An item can land in both lists; for example A in the bottom nav, B in the more menu and C in
    /// both gives a tab bar of A and C and a flyout of B and C.
    /// </summary>
    public void SetupMenus() {
        List<MenuItemModel> tabItems = new();
        List<MenuItemModel> moreItems = new();
        int bottomNavCount = 0;
        int moreMenuCount = 0;
        foreach (MenuItemModel item in MenuItems) {
            bottomNavCount = item.InBottomNav ? ++bottomNavCount : bottomNavCount;
            moreMenuCount = item.InMoreMenu ? ++moreMenuCount : moreMenuCount;
            if (item.InMoreMenu) {
                moreItems.Add(item);
            }

            if (item.InBottomNav) {
                tabItems.Add(item);
            }
        }

        _Flyout.FlyoutCollection.ItemsSource = moreItems;
        _TabBar.TabCollection.ItemsSource = tabItems;

        // Removed first so repeated calls never add the button twice and it vanishes once tab
        // items exist.
        _MainContentLayout.Remove(_MoreMenuSoloButton);

        // With no tab items the tab bar goes and Page takes both rows; the floating button sits
        // bottom-left only if flyout items exist, otherwise no menu is reachable.
        if (bottomNavCount == 0) { // SHOW NEITHER BAR
            _MainContentLayout.Remove(_TabBar);
            Page.RowSpan(2);
            if (moreMenuCount > 0) { // SHOW FAB
                _MainContentLayout.Add(_MoreMenuSoloButton
                    .Start()
                    .Row(0).RowSpan(2)
                    .Bottom()
                );
            }
        }
        else { // SHOW BAR
            // The row span changes only when the tab bar is newly added, avoiding a duplicate
            // child.
            if (!_MainContentLayout.Children.Contains(_TabBar)) {
                Page.RowSpan(1);
                _MainContentLayout.Add(_TabBar.Row(1));
            }
        }
    }

    /// <summary>
    /// Prefers the saved current route and otherwise selects the first menu item; an empty menu is
    /// left alone.
    /// </summary>
    private void SelectDefault() {
        if (MenuItems.Count == 0) {
            return;
        }

        if (_CurrentItemModel != null) {
            GoToTabFor(_CurrentItemModel.Route, _CurrentItemModel.NavigationType);
        }
        else {
            GoToTabFor(MenuItems.First().Route, MenuItems.First().NavigationType);
        }
    }

    private void SystemThemeChanged(object sender, Microsoft.Maui.Controls.AppThemeChangedEventArgs e) {
        StatusBarStyle();
    }

    private void OpenFlyout(object sender, EventArgs e) {
        ShowFlyout();
    }

    /// <summary>
    /// Triggered by tapping the overlay; the selection is reset to the saved item before the
    /// closing animation runs.
    /// </summary>
    private async void CloseFlyout() {
        AppMessagingService.Send(nameof(SimpleTabBarPage), "close-flyout-expand", new { });
        SelectDefault();
        await HideFlyout();
    }

    /// <summary>
    /// Two 70 ms scale steps give press feedback before the settings page is pushed.
    /// </summary>
    private async void OpenSettings() {
        await _SettingsIcon.ScaleTo(0.95, 70);
        await _SettingsIcon.ScaleTo(1, 70);
        await Navigation.PushAsync(PageFactory.Settings());
    }
}

