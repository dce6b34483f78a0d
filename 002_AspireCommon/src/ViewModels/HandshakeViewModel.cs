/*
 * Validates a client domain the user typed and returns its DomainInfo, or null, through a
 * callback. ValidateClientURL cuts the input down to its first dot-separated label.
 * ValidateClientURLDirect then strips whitespace, appends the platform domain when no dot remains
 * and fetches the domain info. A _validating flag drops overlapping requests. A cancellation
 * source, replaced for each attempt, lets Cancel make the running attempt return null.
 */
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;

namespace Aspire.Common.ViewModels;

public class HandshakeViewModel : BaseViewModel
{
    private readonly IDomainService _domainService;
    private bool _validating = false;
    public DomainInfo ValidDomainInfo;
    public bool ShouldNavOnSuccess = false;

    private CancellationTokenSource _CTSource;
    private CancellationToken _CToken;

    public bool CompanyLogoIsDefault = true;
    public string DeepLinkURL = string.Empty;
    public string MagicLink = string.Empty;

    public HandshakeViewModel(IDomainService domainService)
    {
        _domainService = domainService;
        _CTSource = new CancellationTokenSource();
        _CToken = _CTSource.Token;
    }

    public void ValidateClientURL(string? url, Action validationBegan, Action<DomainInfo> callback)
    {
        // Calls made while another validation is running are dropped, and their callback is never
        // invoked.
        if (_validating) return;
        if (!url.Contains("."))
        {
            url += ".";
        }

        _validating = true;
        MainThread.BeginInvokeOnMainThread(() => { validationBegan?.Invoke(); });
        // Examples: "acme.example.com" gives "acme"; "acme" becomes "acme." and then "acme";
        // ".com" gives an empty label, so the callback gets null.
        var subdomain = url.Split(".")[0];
        if (string.IsNullOrEmpty(subdomain))
        {
            _validating = false;
            callback?.Invoke(null);
            return;
        }

        ValidateClientURLDirect(subdomain, callback);
    }

    public async void ValidateClientURLDirect(string url, Action<DomainInfo> callback)
    {
        // Splitting on a null separator removes all whitespace, so "ac me" becomes "acme".
        var fixedURL = string.Join("", url.Split((string[]?)null, StringSplitOptions.RemoveEmptyEntries));
        if (string.IsNullOrEmpty(fixedURL))
        {
            _validating = false;
            callback.Invoke(null);
            return;
        }

        _CTSource = new CancellationTokenSource();
        _CToken = _CTSource.Token;

        DomainInfo info;
        // A name without a dot gets the platform suffix appended. Labels coming from
        // ValidateClientURL never contain a dot.
        if (!fixedURL.Contains("."))
        {
            fixedURL += ".yardiaspire.com";
            info = await TryValidateUrl(fixedURL);
        }
        else
        {
            info = await TryValidateUrl(fixedURL);
        }

        _validating = false;
        callback.Invoke(info);
    }

    private async Task<DomainInfo> TryValidateUrl(string url)
    {
        try
        {
            _CToken.ThrowIfCancellationRequested();
            var baseUrl = $"https://{url}/";
            // The domain is stored in the session before GetDomainInfo, which takes no arguments.
            // It stays set even when validation fails.
            SessionService.CurrentClientDomain = url;
            var uri = new Uri(baseUrl);
            var info = await _domainService.GetDomainInfo();
            _CToken.ThrowIfCancellationRequested();
            return info;
        }
        catch (Exception e)
        {
            AppLogger.LogError("HandshakeViewModel", $"TryValidateUrl({url})", e);
            return null;
        }
    }

    public void Cancel()
    {
        _CTSource.Cancel();
        _validating = false;
    }
}
