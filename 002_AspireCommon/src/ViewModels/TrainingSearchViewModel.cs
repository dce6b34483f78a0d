/*
 * Lists training items of one type (events, learning plans or courses), with status filters and a
 * title search. ApplyQueryAttributes sets TType from navigation. GetMeta then builds the filter
 * options, the title and the past-due count for that type. FetchTraining loads the items into
 * _TrainingCache and calls Filter. Filter rebuilds the bound Training collection from the cache
 * without reloading, so it can run again whenever CurrentFilter or SearchText changes. Because
 * CurrentFilter is compared with localized labels, the labels added in GetMeta must match the ones
 * looked up in Filter.
 */
using System.Collections.ObjectModel;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public partial class TrainingSearchViewModel : BaseViewModel
{
    private readonly ITrainingService _TrainingService;
    public int PastDueCount { get; set; } = 0;
    [ObservableProperty]
    public string searchText = string.Empty;
    [ObservableProperty]
    public string currentFilter = LanguageService.Instance["InProgress"].ToString();

    /// <summary>
    /// Holds the unfiltered items for the current type. Filter reads only this list, so
    /// FetchTraining must run before filtering can show anything.
    /// </summary>
    readonly List<TrainingItem> _TrainingCache = [];

    public ObservableCollection<TrainingItem> Training { get; set; } = [];
    public ObservableCollection<string> Filters { get; set; } = [LanguageService.Instance["InProgress"]];
    public string Title { get; set; } = string.Empty;
    public TrainingType TType { get; set; } = TrainingType.Unknown;
    public TrainingSearchViewModel(ITrainingService trainingService, Dictionary<string, object> parameters) : base()
    {
        _TrainingService = trainingService;
        ApplyQueryAttributes(parameters);
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // TType is set only when the value really is a TrainingType. Otherwise it stays Unknown,
        // and GetMeta and FetchTraining load nothing type-specific.
        if (query.TryGetValue("kTrainingType", out var type) && type is TrainingType item)
        {
            TType = item;
        }
    }

    public async Task GetMeta()
    {
        // Resets the options to InProgress. PastDue is added only for learning plans and courses,
        // and Completed always comes last. Events therefore get two options and the other types
        // three.
        Filters.Clear();
        Filters.Add(LanguageService.Instance["InProgress"]);
        CurrentFilter = LanguageService.Instance["InProgress"];
        switch (TType)
        {
            case TrainingType.Unknown:
                break;
            case TrainingType.Event:
                Title = LangService["Events"];
                // Each branch awaits a different metadata call, and only its PastDueCount is kept.
                PastDueCount = (await _TrainingService.GetEventsMetadata()).PastDueCount;
                break;
            case TrainingType.LearningPlan:
                Filters.Add(LanguageService.Instance["PastDue"]);
                Title = LangService["LearningPlans"];
                PastDueCount = (await _TrainingService.GetLearningPlansMetadata()).PastDueCount;
                break;
            case TrainingType.Course:
                Filters.Add(LanguageService.Instance["PastDue"]);
                Title = LangService["Courses"];
                PastDueCount = (await _TrainingService.GetCoursesMetadata()).PastDueCount;
                break;
        }
        Filters.Add(LanguageService.Instance["Completed"]);
    }


    public async Task FetchTraining()
    {
        _TrainingCache.Clear();
        // For Unknown the cache is left empty and Filter is skipped, so Training keeps whatever it
        // held before.
        if (TType == TrainingType.Unknown)
            return;
        switch (TType)
        {
            case TrainingType.Event:
                _TrainingCache.AddRange(await _TrainingService.GetEvents());
                break;
            case TrainingType.LearningPlan:
                _TrainingCache.AddRange(await _TrainingService.GetLearningPlans());
                break;
            case TrainingType.Course:
                _TrainingCache.AddRange(await _TrainingService.GetCourses());
                break;
        }

        Filter(false);
    }

    public void Filter(bool isTextSearching)
    {
        Training.Clear();
        string pastDueFilter = LangService["PastDue"].ToString();
        string inProgressFilter = LangService["InProgress"].ToString();
        string completedFilter = LangService["Completed"].ToString();

        var trainingFilteredByCurrentFilter = new List<TrainingItem>();

        // During a text search the status filter is ignored and every cached item is searched.
        if (!isTextSearching)
        {
            foreach (var training in _TrainingCache)
            {
                // Progress is compared with 1. An item at 0.5 counts as in progress, and only
                // exactly 1 counts as completed. IsPastDue is a separate flag, so an item can
                // appear under both PastDue and InProgress.
                if (CurrentFilter == pastDueFilter && training.IsPastDue)
                    trainingFilteredByCurrentFilter.Add(training);
                else if (CurrentFilter == inProgressFilter && training.CompletionProgress < 1)
                    trainingFilteredByCurrentFilter.Add(training);
                else if (CurrentFilter == completedFilter && training.CompletionProgress == 1)
                    trainingFilteredByCurrentFilter.Add(training);
            }
        }
        else
            trainingFilteredByCurrentFilter.AddRange(_TrainingCache);

        if (!String.IsNullOrEmpty(SearchText))
        {
            var filteredTrainings = new List<TrainingItem>();
            foreach (var training in trainingFilteredByCurrentFilter)
            {
                // Case-insensitive substring match on the title, applied after the status filter.
                // For example, "safe" matches "Fire Safety".
                if (training.Title.ToLower().Contains(SearchText.ToLower()))
                    filteredTrainings.Add(training);
            }
            foreach (var item in filteredTrainings)
                Training.Add(item);
        }
        else
        {
            foreach (var training in trainingFilteredByCurrentFilter)
                Training.Add(training);
        }
    }
}
