/*
 * Shows a dashboard view as full-page content with the nav bar hidden; its callback pushes the
 * profile page. The view's setup runs on each appearance, and its cleanup runs on each
 * disappearance before the base handler.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using static Aspire.Common.Utilities.PageFactory;
using Aspire.Common.Utilities;

namespace Aspire.Common.Pages;

public class DashboardPage : BasePage
{
    readonly DashboardView _dashboard;
    public DashboardPage(IStatusIndicatorManager statusIndicator, IAnnouncementService annoucementService) : base(statusIndicator, annoucementService, true) 
    {
        HideNavBar(pageContentFills: true);
        _dashboard = PageFactory.DashboardView(() => Navigation.PushAsync(Profile()));
        Page.Content = _dashboard;
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _dashboard.InitialSetup();
    }
    protected override void OnDisappearing()
    {
        _dashboard.CleanUp();
        base.OnDisappearing();
    }
}
