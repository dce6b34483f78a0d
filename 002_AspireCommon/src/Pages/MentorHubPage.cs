/*
 * Hosts the mentor hub web app in an Angular web view page and routes its actions to native code.
 * The injected script replaces several page functions with stubs: the course, test, survey,
 * reference, video-response and e-sign openers. Each stub sends a prefixed string through
 * invokeCSharpAction instead of opening web content. The script also listens for window messages
 * from the hub, which hide or show the native nav bar or announce a file name. RunCSharp is
 * attached only while the page is visible; it stores that file name, which DownloadedFile then
 * uses when saving a base64 data URL through the system file saver.
 */
using System;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Aspire.Common.Pages
{
    public class MentorHubPage : AngularWebviewPage
    {
        private readonly IStatusIndicatorManager _statusIndicatorManager;

        public MentorHubPage(IStatusIndicatorManager statusIndicator, ITrainingService trainingService, IAnnouncementService announcementService, bool isCustomPlacement = false,
            bool canAutoPlayVideo = true, bool isFromModal = false) : 
            base(statusIndicator, trainingService, announcementService, isCustomPlacement, canAutoPlayVideo, isFromModal, false, true)
        {
            _statusIndicatorManager = statusIndicator;

            ShowNavBar(true);
            PageTitle.Text = LanguageService.Instance["Mentor Hub"];
            NavBar.IsBackEnabled = true;
            LoadFailMessage = LanguageService.Instance["Mentor Hub Load Failed"];
            // The path is relative; its nonav=1 query is passed to the web app as is.
            RedirectPath = "/mentorhub?nonav=1";

            // The PagePreviewModal wrapper keeps the original opener and, 500 ms after it runs,
            // disables jQuery UI dragging on the dialog; errors are swallowed in case the dialog
            // is absent. The other overrides send 'course-<id>', 'test-<id>', 'survey-<id>',
            // 'reference-<id>', 'videoresponse||<stepId>||<src>' or 'esign-<id>' and drop any
            // extra arguments. This text is later placed inside a JavaScript template literal, so
            // it must not contain backticks or '${'.
            const string handleModal = @"
var openPagePreviewModal = PagePreviewModal;
PagePreviewModal = function (pageID, sType, sender, templateHtml) {
    openPagePreviewModal(pageID, sType, sender, templateHtml);
    setTimeout(() => {
        try {
            $(document.getElementById('PagePreviewModal').getElementsByClassName('modal-dialog')[0]).draggable('disable');
        } catch { }
    }, 500);
}

RedirectToCourse = function (id, arg2) {
    invokeCSharpAction('course-' + id);
}

LoadTestForModal = function (id) {
    invokeCSharpAction('test-' + id);
}

LoadSurveyForModal = function (id, arg2, arg3) {
    invokeCSharpAction('survey-' + id);
}

OpenReferenceStep = function (id, arg2) {
    invokeCSharpAction('reference-' + id);
}

OpenVideoResponseLPRosterStep = function (stepId, stepType, src) {
    invokeCSharpAction('videoresponse||' + stepId + '||' + src);
}

ySignatureViewer.initSignModal = function (thingy, id, via, arg4, arg5) {
    invokeCSharpAction('esign-' + id);
}";
            // The handleModal text is added as an inline script element, so its overrides replace
            // the page's global functions. Only messages whose data.origin is 'mentorhub' are
            // used. The open-mentee and open-mentorship-chart triggers send 'hide-nav', their
            // close counterparts send 'show-nav', and any trigger containing 'saving-file-' is
            // forwarded unchanged so RunCSharp can record the file name.
            AngularScript = $@"
(function loadMentorHub() {{
    try {{
        document.body.classList.add('from-mobile-app');

        var head = document.getElementsByTagName('head')[0];

        var meta = document.createElement('meta'); 
        meta.name = 'viewport'; 
        meta.content = 'width=device-width, maximum-scale=1.0, user-scalable=yes'; 
        head.appendChild(meta);

        var script = document.createElement('script');
        script.type = 'text/javascript';
        script.innerHTML = `{handleModal}`;
        head.appendChild(script);

        window.addEventListener('message', (event) => {{
            if (!event.data) {{
                return;
            }}

            if (event.data.origin == 'mentorhub') {{
                if (event.data.triggered == 'open-mentee') {{
                    invokeCSharpAction('hide-nav');
                }} else if (event.data.triggered == 'open-mentorship-chart') {{
                    invokeCSharpAction('hide-nav');
                }} else if (event.data.triggered == 'close-mentee') {{
                    invokeCSharpAction('show-nav');
                }} else if (event.data.triggered == 'close-mentorship-chart') {{
                    invokeCSharpAction('show-nav');
                }} else if (event.data.triggered.includes('saving-file-')) {{
                    invokeCSharpAction(event.data.triggered);
                }}
            }}
        }});

        return 'success';
    }} catch (e) {{
        return `failure-${{e}}`
    }}
}})()";

            // The data URL prefix decides the extension: octet-stream and vnd.ms-excel both become
            // xlsx, pdf becomes pdf, and png becomes png. For example,
            // "data:application/pdf;base64,JVBE..." is reduced to its payload with the default
            // name "download.pdf". Any other prefix is left in place with an empty extension, so
            // FromBase64String throws on the header and the catch block logs it.
            WebView.DownloadedFile = new Action<string>(async (base64) => {
                try
                {
                    var extension = "";
                    if (base64.StartsWith("data:application/octet-stream"))
                    {
                        base64 = base64.Replace("data:application/octet-stream;base64,", "");
                        extension = "xlsx";
                    }
                    else if (base64.StartsWith("data:application/pdf"))
                    {
                        base64 = base64.Replace("data:application/pdf;base64,", "");
                        extension = "pdf";
                    }
                    else if (base64.StartsWith("data:image/png"))
                    {
                        base64 = base64.Replace("data:image/png;base64,", "");
                        extension = "png";
                    }
                    else if (base64.StartsWith("data:application/vnd.ms-excel"))
                    {
                        base64 = base64.Replace("data:application/vnd.ms-excel;base64,", "");
                        extension = "xlsx";
                    }

                    // A name announced earlier through a 'saving-file-' message replaces the
                    // default. It is then cleared, so it applies to one download only.
                    var fileName = "download." + extension;
                    if (!string.IsNullOrEmpty(_WebViewRequestedFileName))
                    {
                        fileName = _WebViewRequestedFileName;
                        _WebViewRequestedFileName = "";
                    }
                    var fileBytes = Convert.FromBase64String(base64);
                    using (var stream = new System.IO.MemoryStream(fileBytes))
                    {
                        // The save result is not inspected; the stream is disposed once the user
                        // finishes with the saver.
                        var saveResult = await CommunityToolkit.Maui.Storage.FileSaver.Default.SaveAsync(fileName, stream);
                    }
                }
                catch (Exception ex)
                {
                    // Only the header before the first comma is logged, never the payload. Headers
                    // longer than 40 characters are cut to their first 39; for
                    // "data:image/png;base64,..." the logged part is "data:image/png;base64".
                    string fileDataStart = "";
                    if (!string.IsNullOrEmpty(base64))
                    {
                        try
                        {
                            fileDataStart = base64.Split(",")[0];
                            fileDataStart = fileDataStart.Length > 40 ? fileDataStart.Substring(0, 39) : fileDataStart;
                        }
                        catch { }
                    }
                    AppLogger.LogInformation("LogToCloud", "MentorHubPage|DownloadedFile|" + fileDataStart, ex.ToString());
                }
            });

            // Shows a short localized toast with font size 14 when the web view reports that a
            // download failed.
            WebView.FileDownloadFailed = new Action(() =>
            {
                var toast = CommunityToolkit.Maui.Alerts.Toast.Make(Services.LanguageService.Instance["File Download Failed"],
                    CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                toast.Show();
            });
        }

        /// <summary>
        /// The handler is added here and removed in OnDisappearing. This keeps repeated appearances
        /// from stacking handlers, and messages sent while the page is hidden are not handled.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            WebView.JSInvokedCSharp += RunCSharp;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            WebView.JSInvokedCSharp -= RunCSharp;
        }

        private string _WebViewRequestedFileName = "";
        /// <summary>
        /// Work is marshalled to the main thread because it changes the nav bar. For example,
        /// 'saving-file-Report.xlsx' stores "Report.xlsx" for the next download. Other messages,
        /// such as 'course-5', are ignored by this handler.
        /// </summary>
        private void RunCSharp(object sender, Plugin.JSInvokeCSharpEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (e.Data == "show-nav")
                {
                    ShowNavBar(true);
                }
                else if (e.Data == "hide-nav")
                {
                    HideNavBar(true, true);
                }
                else if (e.Data.StartsWith("saving-file-"))
                {
                    _WebViewRequestedFileName = e.Data.Replace("saving-file-", "");
                }
            });
        }
    }
}
