/*
 * Holds a learning plan ID from navigation parameters and, on request, loads the plan and rebuilds
 * Steps. FetchLearningPlanDetails is guarded by IsLoading and raises GotDetails. It then fills
 * Steps on the main thread with a header entry followed by the plan's steps.
 */
using System.Collections.ObjectModel;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public partial class LearningPlanViewModel : BaseViewModel
{
    public readonly ITrainingService TrainingService;
    public readonly IDomainService DomainService;
    public readonly IFileServices FileServices;

    public Action<LearningPlanDetails> GotDetails;

    public bool IsLoading { get; private set; }

    [ObservableProperty] public int lP_ID = -1;

    public ObservableCollection<LearningPlanStep> Steps { get; set; } = new();

    public LearningPlanViewModel(ITrainingService trainingService, IDomainService domainService,
        IFileServices fileServices,
        Dictionary<string, object?>?
            parameters)
    {
        TrainingService = trainingService;
        DomainService = domainService;
        FileServices = fileServices;
        ApplyQueryAttributes(parameters);
    }

    public void ApplyQueryAttributes(IDictionary<string, object?>? parameters)
    {
        if (parameters.ContainsKey("kTrainingItemID") && parameters["kTrainingItemID"] != null)
        {
            // Only stores the ID; FetchLearningPlanDetails must be called to load the plan.
            LP_ID = (int)parameters["kTrainingItemID"];
        }
    }

    public async Task FetchLearningPlanDetails()
    {
        // Returns without doing anything when there is no ID or a load is already running.
        if (LP_ID == -1 || IsLoading) return;
        IsLoading = true;
        
        var details = await TrainingService.GetLearningPlanWithID(LP_ID);
        
        MainThread.BeginInvokeOnMainThread(() =>
        {
            GotDetails?.Invoke(details);
            Steps.Clear();
            // The first entry wraps the first plan summary as a header, so a plan with 3 steps
            // gives 4 entries. LPShort is null if LP is empty.
            var lpInfo = new LearningPlanStep { LPShort = details.LP.FirstOrDefault() };
            Steps.Add(lpInfo);
            for (int i = 0; i < details.Steps.Count; i++)
            {
                Steps.Add(details.Steps[i]);
            }

            // IsLoading is cleared on the main thread only after the rebuild, so a second call
            // made before then is ignored.
            IsLoading = false;
        });
    }

    public async Task<LPStepData> GetStepData(int stepID, int stepType)
    {
        return await TrainingService.GetLPStepData(stepID, stepType);
    }
}
