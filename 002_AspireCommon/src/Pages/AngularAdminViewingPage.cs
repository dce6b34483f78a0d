/*
 * Hosts an AngularAdminViewingView as a full page: the base page is built with its nav-hiding flag
 * set to true, the base nav bar is hidden, and the view supplies its own title bar.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Color = Microsoft.Maui.Graphics.Color;

namespace Aspire.Common.Pages
{
    public class AngularAdminViewingPage : BasePage
    {
        public AngularAdminViewingPage(IStatusIndicatorManager statusIndicator, ITrainingService trainingService, IAnnouncementService announcementService, string previewingEndpoint, string pageTitle, bool isModal=false, bool canAutoPlayVideo = true, bool isFromModal = false, bool isOnDashboardInPlace = false) 
            : 
            base(statusIndicator, announcementService, true)
        {
            HideNavBar(true, true);
            
            // Passing null as the flyout action makes the view's back button navigate back instead
            // of opening a flyout.
            Page.Content = new AngularAdminViewingView(statusIndicator, trainingService, this, previewingEndpoint, pageTitle, null, canAutoPlayVideo, isFromModal, isOnDashboardInPlace);
        }
    }
}
