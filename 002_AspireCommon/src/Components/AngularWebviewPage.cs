/*
 * Hosts an AngularWebviewView inside a BasePage and exposes the view's settings as pass-through
 * properties, so the configuration state lives in the view rather than on the page. The
 * constructor builds the view with this page as its owner, and each appearance triggers the view's
 * cleanup.
 */
using Aspire.Common.Services.Remote;

namespace Aspire.Common.Components;

public class AngularWebviewPage : BasePage
{
    #region Properties
    public readonly AngularWebviewView AngView;
    public ITrainingService TrainingService { get=> AngView.TrainingService; }

    /// <summary>
    /// Each of these properties reads and writes straight through to AngView, so setting one on the
    /// page changes the view's value.
    /// </summary>
    public string LoadFailMessage { get=> AngView.LoadFailMessage;set => AngView.LoadFailMessage=value; }
    public string RedirectPath { get => AngView.RedirectPath; set => AngView.RedirectPath=value; }
    public string AngularScript { get => AngView.AngularScript; set => AngView.AngularScript = value; }
    public string OnNavigatedRunScript { get => AngView.OnNavigatedRunScript;set=> AngView.OnNavigatedRunScript=value; }
    public Action<string> OnNavigatedRunScriptResultCompletion { get => AngView.OnNavigatedRunScriptResultCompletion; set => AngView.OnNavigatedRunScriptResultCompletion=value; }
    public Plugin.HybridWebView WebView { get=>AngView.WebView; }

    #endregion

    public AngularWebviewPage(
        IStatusIndicatorManager statusIndicator, 
        ITrainingService trainingService,
        IAnnouncementService announceService,
        bool isCustomPlacement = false,
        bool canAutoPlayVideo = true,
        bool isFromModal = false, 
        bool isOnDashboardInPlace = false,
        bool shouldDoSpecialHideOfNav= true) 
        : base(statusIndicator, announceService, shouldDoSpecialHideOfNav)
    {
        HideNavBar(true,true);

        // AngView is assigned only here, and the forwarding properties dereference it.
        AngView = new AngularWebviewView(statusIndicator, trainingService, this, canAutoPlayVideo, isFromModal, isOnDashboardInPlace, "");
        // When isCustomPlacement is true, the view is created but not set as content, so the
        // caller must place AngView in its own layout.
        if (!isCustomPlacement)
            Page.Content = AngView;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs after base.OnAppearing, so the base page's appearance handling comes before the
        // view's cleanup.
        AngView.CleanUpOnAppearing();
    }
}
