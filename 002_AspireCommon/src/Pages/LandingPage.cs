/*
 * Hosts the landing screen, a tab-bar page whose body is either swapped for another view or
 * covered by a pushed page when the user picks a menu entry. On appearing it requests storage
 * permissions on Android, loads the menu in the background if it is still empty, and refreshes
 * whichever view is currently shown. Menu choices arrive through the NavigateFromMenuItem event,
 * which is subscribed on appearing and removed on disappearing. NavFromMenuItem maps each entry's
 * navigation type and route to in-place content, a pushed page, the flyout or a help screen.
 */
using System.Diagnostics.CodeAnalysis;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Plugin.Models;
using Aspire.Plugin.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using SkiaSharp;

namespace Aspire.Common.Pages;

public class LandingPage : SimpleTabBarPage
{
    private readonly IDashboardService _dashService;
    private readonly IStatusIndicatorManager _statusIndicator;

    public LandingPage(IStatusIndicatorManager statusIndicatorManager,
        IAnnouncementService announcementService,
        IDomainService domainService,
        IDashboardService dashService) : base(statusIndicatorManager, domainService, announcementService)
    {
        _statusIndicator = statusIndicatorManager;
        _dashService = dashService;
    }
    /// <summary>
    /// Being async void, this returns to the framework at the first await, so the menu load and the
    /// view refresh below run only after the permission checks finish.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Platform.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);

        if (OperatingSystem.IsAndroid())
        {
            // Both statuses are read before either request is made. A request is made only for a
            // permission that was Denied at that moment; other statuses are not requested here.
            var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            var readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            if (writeStatus == PermissionStatus.Denied)
            {
                await Permissions.RequestAsync<Permissions.StorageWrite>();
            }

            if (readStatus == PermissionStatus.Denied)
            {
                await Permissions.RequestAsync<Permissions.StorageRead>();
            }
        }

        // The menu is loaded in the background without being awaited. Every UI change is sent back
        // to the main thread through BeginInvokeOnMainThread.
        Task.Run(async () =>
        {
            // The menu is fetched only while it is empty, so a page that appears again reuses the
            // items from its first load.
            if (MenuItems.Count > 0)
            {
                return;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this),
                    LanguageService.Instance["Loading"]);
            });
            var menu = await _dashService.GetMenuItems();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // cleared and filled in one go on the main thread: a load that ran beside this one is replaced, not added to
                MenuItems.Clear();
                menu.ForEach(item => MenuItems.Add(item));
            });
            // This is queued after the fill above, so SetupMenus sees the filled MenuItems as the
            // loading indicator is dismissed.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _statusIndicator.Dismiss();
                SetupMenus();
            });
        });
        // The handler is added on each appearance and removed in OnDisappearing, so it is attached
        // once while the page is visible.
        NavigateFromMenuItem += NavFromMenuItem;
        
        // This reloads the view left in place from the last visit. Only these three view types are
        // refreshed.
        if (Page.Content is TrainingSearchView tsv)
        {
            tsv.Fetch();
        } else if (Page.Content is PendingTasksView ptv)
        {
            ptv.Fetch();
        } else if (Page.Content is DashboardView dv)
        {
            dv.InitialSetup();
            dv.IsRefreshing = true;
        }
    }

    protected override void OnDisappearing()
    {
        // This mirrors the InitialSetup call in OnAppearing, so the dashboard is cleaned up each
        // time the page is hidden.
        if (Page.Content is DashboardView dashboardView)
        {
            dashboardView.CleanUp();
        }
        NavigateFromMenuItem -= NavFromMenuItem;
        base.OnDisappearing();
    }

    /// <summary>
    /// A missing NavTo falls back to the Unset type and the Dashboard route. With Unset, no case in
    /// the first switch and no inner Dashboard case matches, so such an event only shows the tab
    /// bar and cleans up a shown dashboard.
    /// </summary>
    private void NavFromMenuItem(object sender, MenuItemEventArgs e)
    {
        var navType = e.NavTo?.NavigationType ?? MenuItemNavType.Unset;
        // The tab bar is shown by default, and the in-place admin cases hide it again.
        ShowTabBar();
        switch (navType)
        {
            // Angular entries are handled entirely here and return before the route switch runs.
            case MenuItemNavType.PushAngular:
            case MenuItemNavType.AngularAdminItem:
                Navigation.PushAsync(PageFactory.AdminPage(e.NavTo?.Name ?? "", e.NavTo?.Route ?? ""));
                return;
            case MenuItemNavType.InPlaceAngular:
                Page.Content = PageFactory.AdminView(this, e.NavTo?.Name ?? "", e.NavTo?.Route ?? "", ShowFlyout);
                HideTabBar();
                return;
            // This case breaks instead of returning, so the route switch below still runs for the
            // same entry. Routes whose inner switch checks the type do nothing more, but MoreMenu,
            // CaldanexHelp, MentorHub and Video Coaching still act.
            case MenuItemNavType.InPlaceNETPage:
                Page.Content = PageFactory.NetAdminView(e.NavTo?.Name ?? "", e.NavTo?.Route ?? "", ShowFlyout);
                HideTabBar();
                break;
        }

        var dest = e.NavTo?.Route ?? "Dashboard";
        // The dashboard is cleaned up before it is replaced. MoreMenu is the exception, because it
        // only opens the flyout and leaves the dashboard in place.
        if (Page.Content is DashboardView dashboardView && dest != "MoreMenu")
        {
            dashboardView.CleanUp();
        }
        // Most routes create an in-place view for InPlace or push a page for Push. Any other type
        // does nothing for those routes.
        switch (dest)
        {
            case "Dashboard":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        // The dashboard is given a callback that opens Profile in place through
                        // GoToTabFor.
                        var dashboard = PageFactory.DashboardView(() => GoToTabFor("Profile", MenuItemNavType.InPlace));
                        Page.Content = dashboard;
                        dashboard.InitialSetup();
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.DashboardPage());
                        break;
                }
                break;
            case "Profile":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        Page.Content = PageFactory.ProfileView();
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.Profile());
                        break;
                }
                break;
            case "MoreMenu":
                ShowFlyout();
                break;
            case "Catalog":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        Page.Content = PageFactory.CatalogView(false);
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.Catalog(""));
                        break;
                }
                break;
            case "PendingTasks":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        var tasksView = PageFactory.PendingTasksView(false);
                        Page.Content = tasksView;
                        // In-place list views are fetched as soon as they become content, because
                        // the refresh in OnAppearing runs only when the page appears again.
                        tasksView.Fetch();
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.PendingTasks());
                        break;
                }
                break;
            case "CaldanexHelp":
                // This opens help for the landing page whatever the navigation type, and leaves
                // the content and the tab bar unchanged.
                AspireServices.OpenCaldanexHelp(this, new CaldanexHelpOptions
                {
                    ContextKeyword = "https://help.example/MobileLandingPage",
                    Token = "YOUR_HELP_TOKEN",
                    ClientPin = ""
                });

                break;
            
            case "EventSearch":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        var eventView = PageFactory.TrainingSearchView(TrainingType.Event, false);
                        Page.Content = eventView;
                        eventView.Fetch();
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.TrainingSearch(TrainingType.Event));
                        break;
                }
                break;
            
            case "LearningPlanSearch":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        var lpSearchView = PageFactory.TrainingSearchView(TrainingType.LearningPlan, false);
                        Page.Content = lpSearchView;
                        lpSearchView.Fetch();
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.TrainingSearch(TrainingType.LearningPlan));
                        break;
                }
                break;
            
            case "CourseSearch":
                switch (navType)
                {
                    case MenuItemNavType.InPlace:
                        var courseSearchView = PageFactory.TrainingSearchView(TrainingType.Course, false);
                        Page.Content = courseSearchView;
                        courseSearchView.Fetch();
                        break;
                    case MenuItemNavType.Push:
                        Navigation.PushAsync(PageFactory.TrainingSearch(TrainingType.Course));
                        break;
                }
                break;
            
            case "MentorHub":
                {
                    // MentorHub and Video Coaching ignore the navigation type, and Video Coaching
                    // is shown modally.
                    Navigation.PushAsync(PageFactory.MentorHub());
                }
                break;
            case "Video Coaching":
                Navigation.PushModalAsync(PageFactory.VideoCoaching(true));
                break;
        }
    }
}
