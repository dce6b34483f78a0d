/*
 * Hosts the course catalog web page and bridges it to native code. After navigation it injects
 * JavaScript that replaces several of the page's global functions, so that opening a course, test,
 * survey, reference, video response or signature sends a string message through
 * invokeCSharpAction. Opening or closing the detail and learning-plan modals sends hidenav and
 * shownav. It also injects CSS that hides the edit and duplicate links, and adds a floating back
 * button that pops the navigation stack.
 */
using Aspire.Common.Services.Remote;
using Aspire.Common.Components;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Pages;

public class CatalogPage : AngularWebviewPage
{
    /// <summary>
    /// Placed bottom-left with ZIndex 10 so it draws above its siblings in PageLayout row 1.
    /// </summary>
    public readonly FAB _goBack = new FAB
    {
        VerticalOptions = LayoutOptions.End,
        HorizontalOptions = LayoutOptions.Start,
        BackgroundColor = Colors.DarkGray,
        ForegroundColor = Colors.White,
        Icon = IconSet.fas_Arrow_Left,
        ButtonType = FABType.Small,
        Margin = new Thickness(12, 0, 0, 12),
        ZIndex = 10
    };

    public CatalogPage(IStatusIndicatorManager statusIndicator, ITrainingService trainingService, IAnnouncementService announcementService) : base(statusIndicator, trainingService, announcementService, false, true, false, false, true)
    {
        LoadFailMessage = LangService["Catalog Load Failed"];
        RedirectPath = "/course/catalog?nonav=1";
        // Nothing is interpolated; $@ is used only so doubled braces become literal JS braces.
        // Messages are a prefix plus an id, so course 42 sends 'course-42', while video responses
        // use '||' separators. The wrapped modal functions call the original, send 'hidenav', and
        // 250 ms later attach a 'shownav' handler to the modal's close button.
        var template = $@"
RedirectToCourse = function (id, arg2) {{
    invokeCSharpAction('course-' + id);
}}

LoadTestForModal = function (id) {{
    invokeCSharpAction('test-' + id);
}}

LoadSurveyForModal = function (id, arg2, arg3) {{
    invokeCSharpAction('survey-' + id);
}}

OpenReferenceStep = function (id, arg2) {{
    invokeCSharpAction('reference-' + id);
}}

OpenVideoResponseLPRosterStep = function (stepId, stepType, src) {{
    invokeCSharpAction('videoresponse||' + stepId + '||' + src);
}}

ySignatureViewer.initSignModal = function (thingy, id, via, arg4, arg5) {{
    invokeCSharpAction('esign-' + id);
}}

var detailModalOriginal = SetCatalogDetailModal;
SetCatalogDetailModal = function (type, id, arg3, r, u, f, e) {{
    detailModalOriginal(type,id,arg3,r,u,f,e);
    invokeCSharpAction('hidenav');

    var t = setInterval(function () {{
        clearInterval(t);
                
        var detailModal = document.getElementById(""CatalogDetailModal"");
        detailModal.getElementsByClassName('close')[0].onclick = function () {{ invokeCSharpAction('shownav') }};
    }}, 250);
}}

var lpModalOriginal = LearningPlanModal;
LearningPlanModal = function(id) {{
    lpModalOriginal(id);
    invokeCSharpAction('hidenav');

    var t = setInterval(function () {{
        clearInterval(t);
                
        var detailModal = document.getElementById(""LearningPlanModal"");
        detailModal.getElementsByClassName('close')[0].onclick = function () {{ invokeCSharpAction('shownav') }};
    }}, 250);
}}";

        // The template is embedded in a JS template literal and appended as a script element; the
        // function returns 'success' to the completion handler.
        OnNavigatedRunScript = @"
(function addOverloads() {
    var styleStr = 'body { overflow-x: hidden !important; overflow-y: scroll !important; }';
    styleStr += ' #CatalogDetailModal .courseModalEditLink { display: none; }';
    styleStr += ' #CatalogDetailModal #lblEditEvent { display: none; }';
    styleStr += ' #CatalogDetailModal #lblDuplicateEvent { display: none; }';

    var head = document.getElementsByTagName('head')[0];
    var script = document.createElement('script');
    script.type = 'text/javascript';
    script.innerHTML = `" + template + @"`;
    head.appendChild(script);

    var style = document.createElement('style');
    style.setAttribute('type', 'text/css');
    style.innerHTML = styleStr;
    head.appendChild(style);

    return 'success';
})()";

        // Removes double quotes from the script result before logging it.
        OnNavigatedRunScriptResultCompletion = (result) =>
        {
            result = result.Replace("\"", "");
            AppLogger.LogInformation("CatalogPage", "OnNavigatedRunScriptResultCompletion", $">>> {result} <<<");
        };

        // Injects the same styles and template as above, plus a viewport meta tag that disables
        // zooming. Errors are caught and returned as 'failure-' followed by the error text.
        AngularScript = @"
(function loadModal() {
    try {
        var styleStr = 'body { overflow-x: hidden !important; overflow-y: scroll !important; }';
        styleStr += ' #CatalogDetailModal .courseModalEditLink { display: none; }';
        styleStr += ' #CatalogDetailModal #lblEditEvent { display: none; }';
        styleStr += ' #CatalogDetailModal #lblDuplicateEvent { display: none; }';

        var head = document.getElementsByTagName('head')[0];
        var style = document.createElement('style');
        style.setAttribute('type', 'text/css');
        style.innerHTML = styleStr;
        head.appendChild(style);

        var meta = document.createElement('meta'); 
        meta.name = 'viewport'; 
        meta.content = 'width=device-width, maximum-scale=1.0, user-scalable=no'; 
        head.appendChild(meta);

        var script = document.createElement('script');
        script.type = 'text/javascript';
        script.innerHTML = `" + template + @"`;
        head.appendChild(script);

        return 'success';
    } catch (e) {
        return `failure-${e}`
    }
})()";

        PageLayout.Children.Add(_goBack.Row(1));

        _goBack.Clicked += GoBack;
    }

    ~CatalogPage()
    {
        _goBack.Clicked -= GoBack;
    }

    private void GoBack(object? sender, EventArgs e)
    {
        this.Navigation.PopAsync();
    }
}
