/*
 * Backs the pick-event popup. It keeps the tag ID given at construction, loads that tag's events
 * into an observable collection, fetches one event's details and registers the current user. The
 * generated `IsRefreshing` property drives the page's refresh binding.
 */
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Aspire.Common.Pages;

public partial class PickEventViewModel : BaseViewModel
{
    public ObservableCollection<PickEvent> Events { get; set; } = new ObservableCollection<PickEvent>();

    [ObservableProperty]
    public bool isRefreshing;

    public int TagID;
    private readonly ITrainingService _trainingService;

    public PickEventViewModel(ITrainingService trainingService, int tagID)
    {
        _trainingService = trainingService;
        TagID = tagID;
    }

    public async Task GetEvents()
    {
        // Clearing before the await empties the list while loading; each Add then raises a change
        // notification.
        Events.Clear();

        var trainings = await _trainingService.GetEventsByTag(TagID);

        foreach (var training in trainings)
        {
            Events.Add(training);
        }

        // Ends the refresh spinner, but only if the service call returns without throwing.
        IsRefreshing = false;
    }

    public async Task<EventDetails> GetEventDetailsForEventID(int id)
    {
        return await _trainingService.GetEventWithID(id);
    }

    public async Task<bool> RegisterForEvent(EventDetails evnt)
    {
        var userID = await StringUtils.GetUserIDFromJWT();

        var result = await _trainingService.RegisterForEventById(evnt.Id, userID);

        // A null or empty reply counts as failure; otherwise success means the lowercased reply
        // contains "added 1 attendee".
        if (string.IsNullOrEmpty(result))
        {
            return false;
        }

        return result.ToLower().Contains("added 1 attendee");
    }
}
