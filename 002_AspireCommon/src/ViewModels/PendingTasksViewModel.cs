/*
 * Loads pending tasks into an observable collection for the page and sets a localized page title.
 */
using System.Collections.ObjectModel;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public partial class PendingTasksViewModel : BaseViewModel
{
    [ObservableProperty] private string title;

    private readonly IPendingTasksService _pendingTasksService;
    [ObservableProperty] private bool isRefreshing;

    public ObservableCollection<PendingTask> PendingTasks { get; set; }
    
    public PendingTasksViewModel(IPendingTasksService pendingTasksService)
    {
        _pendingTasksService = pendingTasksService;
        PendingTasks = new ObservableCollection<PendingTask>();
        Title = LangService["PendingTasksPageTitle"].ToString();
    }

    public async Task GetPendingTasks()
    {
            // The list is cleared before the fetch, so it stays empty while the request runs.
            PendingTasks.Clear();
            var taskArray = await _pendingTasksService.GetPendingTasks();
            taskArray.ForEach(task =>
            {
                PendingTasks.Add(task);
            });
            // IsRefreshing is cleared only after every task has been added.
            IsRefreshing = false;
    }
}
