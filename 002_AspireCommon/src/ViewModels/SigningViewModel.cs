/*
 * Finds the web view address for the e-signature page of a training item. The constructor passes
 * the navigation parameters to ApplyQueryAttributes. That method stores the item and roster ids
 * and starts FetchTestRedirect, which asks the domain service for the "esign" redirect URL.
 */
using System;
using System.Collections.Generic;
using Aspire.Common.Services;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;

namespace Aspire.Common.ViewModels;

public partial class SigningViewModel : BaseViewModel
{
    private readonly IDomainService _domainService;

    [ObservableProperty]
    public int id = -1;

    [ObservableProperty]
    public string esignRosId = String.Empty;

    [ObservableProperty]
    public string redirectUrl = "";

    public SigningViewModel(IDomainService domainService, Dictionary<string, object> parameters)
    : base()
    {
        _domainService = domainService;
        ApplyQueryAttributes(parameters);
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Both keys must be present. The values are cast directly, so kTrainingItemID must hold an
        // int and esign.rosterId a string.
        if (query.ContainsKey("kTrainingItemID") && query.ContainsKey("esign.rosterId"))
        {
            Id = (int)query["kTrainingItemID"];
            EsignRosId = (string)query["esign.rosterId"];
            FetchTestRedirect();
        }
    }

    private async void FetchTestRedirect()
    {
        // Id starts at -1, so no request is made until a positive item id has been applied.
        if (Id <= 0) return;
        // Id 42 with roster id "7" gives "42_7"; an empty roster id gives "42".
        var kTrainingItemId = String.IsNullOrEmpty(EsignRosId) ? $"{Id}" : $"{Id}_{EsignRosId}";
        RedirectUrl = await _domainService.GetWebViewRedirect("esign", kTrainingItemId);
    }
}
