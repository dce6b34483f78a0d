/*
 * Shows a PDF through the client site's web-based viewer and puts a download button in the nav
 * bar. The viewer address is set each time the page appears, while the download fetches the raw
 * PDF URL directly and saves its bytes.
 */
using Aspire.Common.Components;
using CommunityToolkit.Maui.Alerts;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Graphics;
using System.Text.Json;
using Aspire.Plugin;
using Color = Microsoft.Maui.Graphics.Color;

namespace Aspire.Common.Pages
{
    public class AngularPDFViewerPage : BasePage
    {
        readonly IStatusIndicatorManager _status;
        HybridWebView _WebView = new();
        Grid _ContentLayout = new();
        IconImage _DownloadButton = new()
        {
            Icon = IconSet.fas_Download,
            IconColor = ColorUtils.AppColor("TextColor"),
            IconSize = 24
        };

        /// <summary>
        /// Raw PDF address given to the constructor; empty means no document. It is both embedded
        /// in the viewer URL and fetched directly for download.
        /// </summary>
        string PDFURL = string.Empty;
        
        public AngularPDFViewerPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announceService, string pdfURL, bool shouldDoSpecialHideOfNav = true) 
            : 
            base(statusIndicator, announceService, shouldDoSpecialHideOfNav)
        {
            _status = statusIndicator;  
            
            NavBar.IsBackEnabled = true; 
            
            NavBar.ActionsView = new Grid{ _DownloadButton.Center() }.CenterVertical().End();
            PageTitle.Text = LangService["View PDF"];
            
            PDFURL = pdfURL;
            
            _ContentLayout.Add(_WebView);
            
            Page.Content = _ContentLayout;
            
            _DownloadButton.TapGesture(DownloadPDF);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if (!string.IsNullOrEmpty(PDFURL))
            {
                var url = $"https://{SessionService.CurrentClientDomain}/";
                // The PDF address is escaped into the url query parameter so spaces, slashes and
                // ampersands survive; for example "a b.pdf" becomes "a%20b.pdf".
                _WebView.Source = url + "content2/access/pdfviewer?hfs=1&url=" + Uri.EscapeDataString(PDFURL);
            }
            else
            {
                _WebView.Source = "about:blank"; 
            }
        }

        async void DownloadPDF()
        {
            await _DownloadButton.ScaleTo (.95, 70);
            await _DownloadButton.ScaleTo (1, 70);

            // The loading indicator stays up until the fetch and save finish; an empty byte array
            // skips the save but still dismisses it.
            _status.ShowLoadingWithStatus(new (this), LanguageService.Instance["Downloading"]);

            byte[] fileBytes = await MobileRequest.GetFileFrom(PDFURL);

            if(fileBytes.Length > 0)
                await UIUtils.FileSave(_status, this, "download", "pdf", null, fileBytes);
            
            _status.Dismiss();
        }
    }   
}
