/*
 * Finds the web view address for a survey tied to a training item. The constructor applies the
 * navigation parameters. A kTrainingItemID entry sets Id and starts FetchTestRedirect, which asks
 * the domain service for the "survey" redirect URL.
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

public partial class SurveyViewModel : BaseViewModel
{
    private readonly IDomainService _domainService;

    [ObservableProperty]
    public int id = -1;

    [ObservableProperty]
    public string redirectUrl = "";

    public SurveyViewModel(IDomainService domainService, Dictionary<string, object> parameters)
    : base()
    {
        _domainService = domainService;
        ApplyQueryAttributes(parameters);
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.ContainsKey("kTrainingItemID"))
        {
            // The value is cast directly, so the entry must hold an int.
            Id = (int)query["kTrainingItemID"];
            FetchTestRedirect();
        }
    }

    private async void FetchTestRedirect()
    {
        // Id stays -1 unless a positive id arrives, so no request is made for zero or negative
        // ids.
        if (Id <= 0) return;
        RedirectUrl = await _domainService.GetWebViewRedirect("survey", Id.ToString());
    }
}
