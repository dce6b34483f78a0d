/*
 * Full-screen page hosting a TrainingSearchView for one training type, with the nav bar hidden and
 * the status bar matched to the card color and theme. The view fetches on every appearing. Its
 * FetchedOnceThisAppearance flag is cleared on disappearing so the next appearance fetches again.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Core;

namespace Aspire.Common.Pages;

public class TrainingSearchPage : BasePage
{
    readonly TrainingSearchView _Content;
    
    public TrainingSearchPage(IStatusIndicatorManager statusIndicator,
                              TrainingType type,
                              IAnnouncementService announcementService)
        : base(statusIndicator, announcementService, true)
    {
        HideNavBar(true, true);

        StatusBarColor = ColorUtils.AppColor("CardColor");

        // Light status text in dark mode and dark text otherwise, so it contrasts with the card
        // color.
        StatusStyle = SessionService.IsDarkModeOn ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent;

        _Content = PageFactory.TrainingSearchView(type, true);

        Page.Content = _Content;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _Content.Fetch();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Cleared so the next OnAppearing's Fetch is not treated as already done.
        _Content.FetchedOnceThisAppearance = false;
    }
}
