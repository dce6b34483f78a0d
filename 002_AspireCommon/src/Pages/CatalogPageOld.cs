/*
 * Older catalog page: it matches the status bar to the card color, picks status bar text for dark
 * or light mode, hides the navigation bar, and shows the catalog view with back enabled and the
 * given extra parameters.
 */
using CommunityToolkit.Maui.Core;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;

namespace Aspire.Common.Pages;

public class CatalogPageOld : BasePage
{
    public CatalogPageOld(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, String extraParams) : base(statusIndicator: statusIndicator, announcementService: announcementService)
    {
        StatusBarColor = ColorUtils.AppColor("CardColor");
        StatusStyle = SessionService.IsDarkModeOn ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent;

        HideNavBar();
        Page.Content = PageFactory.CatalogView(isBackEnabled: true, extraParams: extraParams);
    }
}
