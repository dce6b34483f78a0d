/*
 * Shows one reference item, chosen by referenceId, inside the shared web view page by supplying a
 * script that opens it as a modal. The page enables back navigation, shows the navigation bar and
 * sets localized title and load-failure texts.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Aspire.Common.Components;
using Aspire.Common.Utilities;
using Aspire.Common.Services.Remote;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Maui.Markup;
using System.Text.Json;
using Aspire.Common.Services;

namespace Aspire.Common.Pages
{
    public class ReferencePage : AngularWebviewPage
    {
        public ReferencePage(IStatusIndicatorManager indicatorManager, ITrainingService trainingService, IAnnouncementService announcementService, int referenceId) : base(indicatorManager, trainingService, announcementService, shouldDoSpecialHideOfNav: false)
        {
            PageTitle.Text = LangService[LanguageServiceTags.Reference].ToString();
            NavBar.IsBackEnabled = true;
            NavBar.IsFlyoutEnabled = false;
            ShowNavBar(true);
            // The failure text is looked up using its literal English phrase as the key.
            LoadFailMessage = LangService["Reference Load Failed"];
            // In this interpolated verbatim string, doubled braces produce literal JavaScript
            // braces and only referenceId is inserted. The script opens the step, sends
            // 'modal-closing' to C# when the modal closes, and adds a viewport meta tag and style
            // overrides. It returns 'success', or 'failure-' followed by the error.
            AngularScript =
            $@"
(function loadModal() {{ 
    try {{
        OpenReferenceStep({referenceId}, false, true, function() {{  }}, function() {{ invokeCSharpAction('modal-closing'); }});

        var meta = document.createElement('meta'); 
        meta.name = 'viewport'; 
        meta.content = 'width=device-width, maximum-scale=1.0, user-scalable=yes'; 

        var head = document.getElementsByTagName('head')[0];
        var style = document.createElement('style');
        style.setAttribute('type', 'text/css');
        style.innerHTML = '#lpRefModal .modal-dialog .GenericContainer {{ padding-top: 0px !important; }} body {{ margin: 0rem !important; }} #lpRefModal .modal-dialog {{ overflow-x: auto; }}';
        
        head.appendChild(style);
        head.appendChild(meta);
        
        return 'success';
    }} catch (e) {{
        return `failure-${{e}}`;
    }}
}})()";
        }
    }
}
