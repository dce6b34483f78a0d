/*
 * Profile screen whose body is a ProfileView from PageFactory; it hides the nav bar and passes its
 * services to BasePage.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;

namespace Aspire.Common.Pages;

public class ProfilePage : BasePage
{
    private readonly ProfileView _profileView;

    public ProfilePage(
        IStatusIndicatorManager statusIndicator,
        IAnnouncementService announcementService) : base(statusIndicator, announcementService, true)
    {
        HideNavBar(true, true);

        _profileView = PageFactory.ProfileView();
        Page.Content = _profileView;
    }
}
