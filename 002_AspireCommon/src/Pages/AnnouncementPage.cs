/*
 * Shows one announcement inside an Angular web page by injecting a script that opens the page's
 * announcement modal. A floating close button sits over the web view. Pressing it blanks the web
 * view, calls the announcement service's mark-as-read method, then pops the page from the modal or
 * the regular stack.
 */
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;

namespace Aspire.Common.Pages;

public class AnnouncementPage : AngularWebviewPage
{
    private readonly IAnnouncementService _announcementService;
    private readonly int _pkAnnouceID;
    private readonly bool _isFromModal;

    public readonly FAB _goBack = new FAB
    {
        VerticalOptions = LayoutOptions.Start,
        HorizontalOptions = LayoutOptions.End,
        BackgroundColor = Colors.DarkGray,
        ForegroundColor = Colors.White,
        Icon = IconSet.fas_Xmark,
        ButtonType = FABType.Small,
        Margin = 12,
        ZIndex = 10
    };

    public AnnouncementPage(
        IStatusIndicatorManager statusIndicator,
        ITrainingService trainingService,
        IAnnouncementService announcementService,
        
        int pkAnnounceId = 0,
        bool isCustomPlacement = false,
        bool canAutoPlayVideo = true,
        bool isFromModal = false)
        : base(statusIndicator, trainingService, announcementService, isCustomPlacement, canAutoPlayVideo, isFromModal, false, true)
    {
        this._announcementService = announcementService;
        this._pkAnnouceID = pkAnnounceId;
        this._isFromModal = isFromModal;

        // With no id, the script calls AnnounceModal(false). A positive id is appended, e.g. 7
        // gives "AnnounceModal(false, 7)". Zero or negative ids fall back to the plain call.
        var openModalStr = "AnnounceModal(false)";
        if (pkAnnounceId > 0)
        {
            openModalStr = $"AnnounceModal(false, {pkAnnounceId})";
        }

        // Sets a fixed 700-wide viewport, forces vertical scrolling, and hides the modal's own
        // close button so only the native one is used. The script returns 'success', or 'failure-'
        // followed by the caught error.
        AngularScript = @"
(function loadModal() {
    try {
        var styleStr = 'body { overflow-x: hidden !important; overflow-y: scroll !important; }';
        styleStr += ' #AnnouncementModal .close { display: none; }';

        var head = document.getElementsByTagName('head')[0];

        var meta = document.createElement('meta'); 
        meta.name = 'viewport'; 
        meta.content = 'width=700, maximum-scale=1.0, user-scalable=no'; 
        head.appendChild(meta);

        var style = document.createElement('style');
        style.setAttribute('type', 'text/css');
        style.innerHTML = styleStr;
        head.appendChild(style);

        " + openModalStr + @"
        return 'success';
    } catch (e) {
        return `failure-${e}`
    }
})()";
        // Spans both layout rows with ZIndex 10 so the button stays above the web view.
        PageLayout.Children.Add(_goBack.Row(0).RowSpan(2));
        _goBack.Clicked += this.GoBack;
    }

    /// <summary>
    /// The finalizer detaches the handler attached in the constructor.
    /// </summary>
    ~AnnouncementPage()
    {
        _goBack.Clicked -= this.GoBack;
    }

    private async void GoBack(object? sender, EventArgs e)
    {
        // Navigating to about:blank unloads the announcement content before the page is dismissed.
        this.WebView.Source = "about:blank";
        await this._announcementService.MarkAnnouncementAsRead(0, 0);

        // Must match how the page was shown; popping the wrong stack would remove a different
        // page.
        if (_isFromModal)
        {
            await Navigation.PopModalAsync();
        }
        else
        {
            await Navigation.PopAsync();
        }
    }
}
