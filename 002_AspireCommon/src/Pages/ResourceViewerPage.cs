/*
 * Shows one training resource in a web view inside a page with its own top bar, where a back
 * button, the resource icon and the title sit over the web content. The constructor builds the
 * layout and wires the back and close-modal taps and the JavaScript-to-C# channel. SetupMetadata
 * fetches the resource, fills the bar and only then assigns AngularScript, which opens the
 * resource's FAQ modal and injects styles, a viewport tag and replacement page functions. Messages
 * from the page come back through JSInvokedUS on the main thread, and DealWithJSEvent turns them
 * into a PDF viewer push or a visible close button.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using Aspire.Common.Models;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics.Text;
using CommunityToolkit.Maui.Converters;
using Colors = Microsoft.Maui.Graphics.Colors;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using Aspire.Plugin;


namespace Aspire.Common.Pages;

public class ResourceViewerPage : AngularWebviewPage
{
	/// <summary>
	/// The negative top margin pulls the bar up by 12, so with a height of 120 its visible bottom
	/// sits near 108. ZIndex 1 keeps it drawn above the web view at ZIndex 0.
	/// </summary>
	Border _SimpleNav = new()
	{
		HeightRequest = 120,
        Stroke = Colors.Transparent,
        StrokeThickness = 0,
        Margin = new Thickness(-1, -12, -1, 0),
        StrokeShape = new RoundRectangle
        {
            CornerRadius = new(0,0,16,16),
        },
        Padding = 8,
	    ZIndex = 1
    };

	Label _Title = new()
	{
		FontSize = 24,
		FontAttributes = FontAttributes.None,
		HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.Center,
		
	};
	IconImage _ResourceIcon = new()
	{
		HeightRequest = 30,
		WidthRequest = 30,
    };
    Border _BackButtonContainer = new()
    {
		Stroke = Colors.Transparent,
        BackgroundColor = Colors.Transparent,
        WidthRequest = 30,
        HeightRequest = 30,
	};

    IconImage _BackButton = new()
	{
		Icon = IconSet.fas_Chevron_Left,
		IconSize = 30,
		HeightRequest = 30,
		WidthRequest = 30,
		VerticalOptions = LayoutOptions.Center,
		HorizontalOptions = LayoutOptions.Center,
	};

    Grid _ContentLayout = new()
    {
		Margin = 0,
		IgnoreSafeArea = true,
        BackgroundColor = Colors.Transparent
    };

    /// <summary>
    /// Stays hidden until the page reports, through 'show-close-modal-button', that an FAQ modal is
    /// stacked on another one.
    /// </summary>
    Grid _CloseExtraModal = new Grid {
		IsVisible = false,
		Padding = 12,
		Margin = new(0),

        Children = { new IconImage { Icon = IconSet.fas_Xmark, IconSize = 32, IconColor = Colors.DarkGray }.Center() },

    }.Top().End().ZIndex(10);

    /// <summary>
    /// Passed into the injected script as the second FAQModal argument.
    /// </summary>
    private int _targetID = 0;
    /// <summary>
    /// Set when the PDF viewer is pushed and cleared each time this page appears again.
    /// </summary>
    private bool _viewingPDF = false;

    public ResourceViewerPage(
		IStatusIndicatorManager indicatorManager,
		ITrainingService trainingService,
        IAnnouncementService announcementService,
        int resourceId,
		int targetId) 
		: base(indicatorManager, trainingService, announcementService, true, false, false, false, true)
    {
		HideNavBar(true, true);
        _targetID = targetId;
		StatusBarColor = ColorUtils.AppColor("CardColor");
		StatusStyle = SessionService.IsDarkModeOn ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent;

		// Column widths 30 and 40 match the 30-wide back button and the 30-wide icon with some
		// space. The title takes the rest.
		_SimpleNav.Content = new Grid
		{
			VerticalOptions = LayoutOptions.Center,
            ColumnDefinitions = Columns.Define(30, 40, Star),
            ColumnSpacing = 8,

			Children = { _BackButtonContainer.Column(0), _ResourceIcon.Column(1), _Title.Column(2) }
        };

        _BackButtonContainer.Content = _BackButton;

		var colorResource = Application.Current.Resources["TextColor"] as Color;

		_BackButton.IconColor = colorResource;
		_Title.TextColor = colorResource;
		_SimpleNav.BackgroundColor = Application.Current.Resources["CardColor"] as Color;

        // The tap shrinks to 0.95 and back over two 70 ms steps, then pops this page off the
        // navigation stack.
        _BackButtonContainer.TapGesture(async () =>
        {
			await _BackButtonContainer.ScaleTo(0.95, 70);
            await _BackButtonContainer.ScaleTo(1, 70);

            await Navigation.PopAsync();
        });

        _ContentLayout.Children.Add(_SimpleNav.Top());
        _ContentLayout.Children.Add(_CloseExtraModal);
        Page.Content = _ContentLayout;

		// With the bar ending near 108, the close button sits just below it at 110. The web view
		// starts at 105 and slips slightly under the bar.
		_CloseExtraModal.Margin = new Thickness(0, 110, 0, 0);
		WebView.Margin = new Thickness(0, 105, 0, 0);
		WebView.ZIndex = 0;
		_ContentLayout.Children.Add(AngView);

		LoadFailMessage = LangService["Resource Load Failed"];
		// Not awaited, so the constructor finishes before the resource data and script are ready.
		SetupMetadata(resourceId);

		WebView.JSInvokedCSharp += JSInvokedUS;
        _CloseExtraModal.TapGesture(async () => {
            await _CloseExtraModal.ScaleTo(0.95, 70);
            await _CloseExtraModal.ScaleTo(1, 70);

			_CloseExtraModal.IsVisible = false;

			// Closes only the top-most #FAQModal. After 250 ms, if more than one FAQ modal still
			// exists, it calls back so the close button shows again. The callback ignores the
			// result.
			WebView.EvaluteJavascript(@"
(function() {
    const nodeList = document.querySelectorAll('#FAQModal');
    const lastOne = nodeList[nodeList.length - 1];
    $(lastOne).genericModal().hideModal();
    
    setTimeout(() => {
        const nodeList = document.querySelectorAll('#FAQModal');
        if (nodeList && nodeList.length > 1) {
            invokeCSharpAction('show-close-modal-button');
        }
    }, 250);
})()", (x) =>
			{
            });
        });
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();

		// Reset here so that returning from the PDF viewer clears the flag.
		_viewingPDF = false;
    }

    private void JSInvokedUS(object sender, JSInvokeCSharpEventArgs e)
	{
        // JavaScript callbacks may arrive off the UI thread, and the handlers below change views
        // and navigation, so the work is marshalled to the main thread. Empty payloads are
        // dropped.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (!string.IsNullOrEmpty(e.Data))
			{
				DealWithJSEvent(e.Data);
            }
        });
    }

	/// <summary>
	/// This handler acts only on these two messages. Other strings the injected functions send,
	/// such as 'course-5' or 'hidenav', fall through both branches here.
	/// </summary>
	private void DealWithJSEvent(string data)
    {
        if (data.StartsWith("open-pdf-fullscreen-"))
        {
			_viewingPDF = true;

			// The prefix is cut away and the rest goes to the viewer. For example,
			// 'open-pdf-fullscreen-abc' becomes 'abc'.
			Navigation.PushAsync(PageFactory.PDFViewerPage(data.Replace("open-pdf-fullscreen-", "")));
        }
        else if (data == "show-close-modal-button")
        {
            _CloseExtraModal.IsVisible = true;
        }
    }

    private async void SetupMetadata(int resourceId) {
		var selectedResource = await TrainingService.GetResourceByID(resourceId);
		_ResourceIcon.Source = selectedResource.ResourceIconUrl;
		_Title.Text = selectedResource.ResourceTitle;

		// The script is set only after the resource lookup completes, because it needs
		// ResourceLocationID.
		AngularScript = GetAngularScriptForResource(selectedResource);
	}

    private string GetAngularScriptForResource(AspireResource resource)
	{
        // Replaces page functions so that course, test, survey, reference, video response and
        // e-sign actions are sent to C# as prefixed strings. It also wraps the catalog detail,
        // learning plan, page preview and FAQ modals to send 'hidenav' and 'shownav', turn off
        // preview dragging and force the FAQ mobile flag to true. This text goes inside a
        // JavaScript template literal, so it must contain no backtick or '${'. The doubled quotes
        // become single quotes in the output.
        var specialOverwritesScript = @"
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
}

var detailModalOriginal = SetCatalogDetailModal;
SetCatalogDetailModal = function (type, id, arg3, r, u, f, e) {
    detailModalOriginal(type,id,arg3,r,u,f,e);
    invokeCSharpAction('hidenav');

    var t = setInterval(function () {
        clearInterval(t);
                
        var detailModal = document.getElementById(""CatalogDetailModal"");
        detailModal.getElementsByClassName('close')[0].onclick = function () { invokeCSharpAction('shownav') };
    }, 250);
}

var openPagePreviewModal = PagePreviewModal;
PagePreviewModal = function (pageID, sType, sender, templateHtml) {
    openPagePreviewModal(pageID, sType, sender, templateHtml);
    setTimeout(() => {
        try {
            $(document.getElementById('PagePreviewModal').getElementsByClassName('modal-dialog')[0]).draggable('disable');
        } catch { }
    }, 500);
}

var lpModalOriginal = LearningPlanModal;
LearningPlanModal = function(id) {
    lpModalOriginal(id);
    invokeCSharpAction('hidenav');

    var t = setInterval(function () {
        clearInterval(t);
                
        var detailModal = document.getElementById(""LearningPlanModal"");
        detailModal.getElementsByClassName('close')[0].onclick = function () { invokeCSharpAction('shownav') };
    }, 250);
}

var faqModalOriginal = FAQModal;
FAQModal = function(location, resourceId, onPageTarget, isMobile) {
    invokeCSharpAction('show-close-modal-button');
    faqModalOriginal(location, resourceId, onPageTarget, true);
}";

        // Doubled braces produce single braces in the interpolated output. FAQModal is called
        // before the replacement script is added to the head, so the first modal opens through the
        // page's own function and shows no close button. Later FAQ modals go through the
        // replacement and show the button.
        return $@"
(function loadModal(){{
    try {{ 
        FAQModal({resource.ResourceLocationID}, {_targetID}, '', true);
        
        var styleStr = 'body {{ overflow-x: hidden !important; overflow-y: scroll !important; }}';
        styleStr += ' #CatalogDetailModal .courseModalEditLink {{ display: none; }}';
        styleStr += ' #CatalogDetailModal #lblEditEvent {{ display: none; }}';
        styleStr += ' #CatalogDetailModal #lblDuplicateEvent {{ display: none; }}';
        styleStr += ' #FAQModal .modal-dialog .GenericContainer {{ padding-top: 0px !important; }} body {{ margin: 0rem !important; }}';        
        styleStr += ' #PagePreviewModal .Coursecontent {{ overflow: scroll; }}';
        styleStr += '.course-detail-header-title {{ font-size: 16px !important; }}';
        styleStr += '.contactMessage {{ max-width: 100% !important; width: 100% !important; }}';
        styleStr += '.contactMessage textarea {{ max-width: 100% !important; width: 100% !important; }}';

        var meta = document.createElement('meta'); 
        meta.name = 'viewport'; 
        meta.content = 'width=device-width, maximum-scale=1.0, user-scalable=no'; 

        var script = document.createElement('script');
        script.type = 'text/javascript';
        script.innerHTML = `{specialOverwritesScript}`;

        var head = document.getElementsByTagName('head')[0];
        var style = document.createElement('style');
        style.setAttribute('type', 'text/css');
        style.innerHTML = styleStr;
        head.appendChild(style);
        head.appendChild(meta);
        head.appendChild(script);

        window.addEventListener('message', (event) => {{
            if (!event.data) {{
                return;
            }}

            if (event.data.origin == 'pdfviewer') {{
                if (event.data.triggered.includes('open-pdf-fullscreen-')) {{
                    invokeCSharpAction(event.data.triggered);
                }}
            }}
        }});

        return `success`;
    }} catch (e) {{ 
        return `failure-${{e}}`
    }}
}})()";
    }
}
