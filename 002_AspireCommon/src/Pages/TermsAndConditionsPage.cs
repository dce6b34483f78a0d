/*
 * Shows a fixed legal page in a web view with an Accept button below it. Pressing the button posts
 * acceptance to the server, records in SessionService whether terms still need accepting, and
 * closes this modal page. The loading indicator is shown for the length of the request.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Plugin;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class TermsAndConditionsPage : BasePage
{
    readonly IStatusIndicatorManager _statusIndicator;

    readonly HybridWebView _Webview = new HybridWebView
    {
        Source = "https://resources.example/legal/terms-of-use-privacy-statement",
    };

    readonly CommonButton _AcceptButton = new()
    {
        Text = LanguageService.Instance["Accept"],
        ButtonType = CommonButtonType.Outlined,
        ForegroundColor = ColorUtils.AppColor("TextColor")
    };
    
    public TermsAndConditionsPage(IStatusIndicatorManager statusIndicator,
                                  IAnnouncementService announceService,
                                  bool shouldDoSpecialHideOfNav = true)
        : base(statusIndicator, announceService, shouldDoSpecialHideOfNav)
    {
        TermsApplicablePage = false;
        _statusIndicator = statusIndicator;

        NavBar.IsBackEnabled = false;
        NavBar.IsFlyoutEnabled = false;

        PageTitle.Text = LanguageService.Instance["Terms and Conditions"];

        Page.Content = new Grid
        {
            Padding = 0,
            Margin = 0,

            RowDefinitions = Rows.Define(
                Star, 50
                ),

            Children =
            {
                _Webview.Row(0),

                _AcceptButton.Row(1).Center(),
            }
        };

        _AcceptButton.Clicked += async (s, e) =>
        {
            _statusIndicator.ShowLoadingWithStatus(new(this), LanguageService.Instance["Loading"]);

            // Negates the server's answer: true clears the flag and false leaves it set. The page
            // is popped in both cases.
            SessionService.NeedsToAcceptTermsAndConditions = !await AcceptTermsAndConditions();

            _statusIndicator.Dismiss();

            // Assumes this page was pushed modally.
            await Navigation.PopModalAsync();
        };
    }

    async Task<bool> AcceptTermsAndConditions()
    {
        // Posts an empty object body and returns the bool the server sends back.
        return await MobileRequest.PostRequest<bool>("api/signup/acceptTerms", new { }, true);
    }
}
