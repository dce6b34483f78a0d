/*
 * Signs the user in with typed credentials and applies the server's styles to the UI.
 */
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;

namespace Aspire.Common.ViewModels;

public class LoginViewModel : BaseViewModel
{
    private readonly IDashboardService _DashService;

    public LoginViewModel(IDashboardService dashService)
    {
        _DashService = dashService;
    }

    public async Task<Dictionary<string, string>> Login(string? username, string? password)
    {
        // An empty username or password returns an empty dictionary without calling the session
        // service.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            return new Dictionary<string, string>();

        // The session's PKCourseID is passed along with the credentials.
        return await SessionService.DoManualLogin(username, password, SessionService.PKCourseID);
    }

    public string GetCompanyLogoURL()
    {
        return StringUtils.GetCompanyImageSource();
    }

    public async Task SyncStyles()
    {
        var styles = await _DashService.GetStyles();
        // Styles are fetched off the UI thread and applied on the main thread.
        MainThread.BeginInvokeOnMainThread(() => { UIUtils.SyncStyles(styles); });
    }
}
