/*
 * Shows a test or survey in a modal of the hosted Angular web app, then stretches that modal to
 * fill the screen. The constructor picks a JavaScript loader call from the type string and embeds
 * it in a self-invoking script assigned to AngularScript. The script talks back through
 * invokeCSharpAction: it sends 'modal-ready' once an element with class 'modal' exists, and it
 * hands the loader a callback that sends 'close-modal'.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Microsoft.Maui.Controls;

namespace Aspire.Common.Pages
{
    public class LPTestPage : AngularWebviewPage
    {
        public LPTestPage(IStatusIndicatorManager indicatorManager, ITrainingService trainingService, IAnnouncementService announcementService,
            int testID, string type, int refType = 0, int refId = 0) : 
            base(indicatorManager, trainingService, announcementService, false, true, false, false, true)
        {
            // Back and flyout navigation are turned off while the test or survey is shown.
            NavBar.IsBackEnabled = false;
            NavBar.IsFlyoutEnabled = false;
            LoadFailMessage = LangService["Test Load Failed"];

            var loadFunc = string.Empty;
            // "test" gives LoadTestForModal(testID, callback) and "survey" gives
            // LoadSurveyForModal(testID, refType, refId, 0, 0, callback). For example, a survey
            // with testID 12, refType 3 and refId 7 yields LoadSurveyForModal(12, 3, 7, 0, 0,
            // ...). Any other type leaves loadFunc empty, so the script loads nothing and only
            // restyles a modal that is already there.
            switch (type)
            {
                case "test":
                    loadFunc = $@"LoadTestForModal({testID}, function() {{ invokeCSharpAction('close-modal'); }});";
                    break;
                case "survey":
                        loadFunc = $@"LoadSurveyForModal({testID}, {refType}, {refId}, 0, 0, function() {{ invokeCSharpAction('close-modal'); }});";
                    break;
                default:
                    loadFunc = string.Empty;
                    break;
            }

            // Doubled braces in this interpolated string become literal JavaScript braces. The
            // script returns 'success' only when a modal element is found, returns undefined when
            // none is found, and returns 'failure-' plus the error text on an exception. The added
            // viewport tag and style remove body margins and force the modal dialog and content to
            // full width and full viewport height.
            AngularScript = $@"
(function loadModal() {{
    try {{ 
        {loadFunc}
        var modalDiv = document.getElementsByClassName('modal');
        if (modalDiv && modalDiv.length > 0) {{
            var head = document.getElementsByTagName('head')[0];

            var meta = document.createElement('meta'); 
            meta.name = 'viewport'; 
            meta.content = 'width=device-width, height=device-height, maximum-scale=1.0, user-scalable=no, shrink-to-fit=no'; 
            head.appendChild(meta);

            var style = document.createElement('style');
            style.setAttribute('type', 'text/css');
            style.innerHTML += 'body {{ margin: 0rem !important; }} ';
            style.innerHTML += '.modal-dialog {{ height: 100% !important; width: 100% !important; margin: 0 !important; }}';
            style.innerHTML += '.modal-content {{ box-shadow: none !important; border-radius: 0rem !important; max-height: 100vh !important; height: 100vh !important; }}';
            head.appendChild(style);
                
            invokeCSharpAction('modal-ready');
            return 'success';
        }}
    }} catch (e) {{
        return `failure-${{e}}`;
    }}
}})()";
        }
    }
}
