/*
 * Thin dashboard view model that exposes its services publicly, so the page can call them
 * directly, and forwards two fetches.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using Aspire.Common.Services;

namespace Aspire.Common.ViewModels;

public class DashboardViewModel : BaseViewModel
{
    public readonly IStatusIndicatorManager StatusIndicator;
    
    public readonly IDashboardService DashboardService;
    public readonly ITrainingService TrainingService;
    public readonly IPendingTasksService PendingTasksService;
    public readonly IProfileService ProfileService;

    public List<DashboardComponentModel> DashboardComponents { get; set; } = new();
    

    public DashboardViewModel(IStatusIndicatorManager statusIndicatorManager, IDashboardService dashboardService, ITrainingService trainingService, IPendingTasksService pendingTasksService, IProfileService profileService)
    {
        StatusIndicator = statusIndicatorManager;
        DashboardService = dashboardService;
        TrainingService = trainingService;
        PendingTasksService = pendingTasksService;
        ProfileService = profileService;
    }

    /// <summary>
    /// Returns the service's component list without storing it in DashboardComponents; callers
    /// assign it if they need it.
    /// </summary>
    public async Task<List<DashboardComponentModel>> FetchDashboard()
    {
        return await DashboardService.GetDashboard();
    }

    /// <summary>
    /// Passes the step ID and type straight to the training service, the same way
    /// LearningPlanViewModel does.
    /// </summary>
    public async Task<LPStepData> GetStepData(int stepID, int stepType)
    {
        return await TrainingService.GetLPStepData(stepID, stepType);
    }
}
