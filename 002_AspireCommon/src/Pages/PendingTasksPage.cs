/*
 * Hosts the pending tasks view from PageFactory in a base page with its nav bar hidden. The page
 * asks that view to fetch its data each time it appears.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.Controls;

namespace Aspire.Common.Pages
{
    public class PendingTasksPage : BasePage
    {
        private readonly PendingTasksView _Content;

        public PendingTasksPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService) : 
            base(statusIndicator, announcementService, showNavBar: true)
        {
            HideNavBar(true, true);

            _Content = PageFactory.PendingTasksView();
            Page.Content = _Content;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Fetch runs on every appearance, not only the first, so the view's data is requested
            // again on each return to the page.
            _Content.Fetch();
        }
    }
}
