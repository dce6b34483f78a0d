/*
 * Loads an event by the training item ID from navigation parameters, fills in missing instructor
 * images and raises GotDetails on the main thread. It also unregisters the user from an event and
 * reports whether that worked.
 */
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;

namespace Aspire.Common.ViewModels;

public class EventViewModel : BaseViewModel
{
    private readonly ITrainingService _trainingService;

    public int EventID { get; set; }
    public EventDetails EventDetails { get; set; }

    public Action GotDetails { get; set; }

    public EventViewModel(ITrainingService trainingService, Dictionary<string, object?>? parameters)
    {
        _trainingService = trainingService;
        this.ApplyQueryAttributes(parameters);
    }

    public void ApplyQueryAttributes(IDictionary<string, object?>? parameters)
    {
        // Each call that carries an ID starts a new fetch, even for the same ID, and that fetch is
        // not awaited here.
        if (parameters.ContainsKey("kTrainingItemID") && parameters["kTrainingItemID"] != null)
        {
            this.EventID = (int)parameters["kTrainingItemID"];
            FetchEventDetails();
        }
    }

    public async Task FetchEventDetails()
    {
        EventDetails = await _trainingService.GetEventWithID(EventID);
        foreach (var instructor in EventDetails.Instructors)
        {
            // Instructors with a blank image get a bundled placeholder image so the list always
            // has something to show.
            if (string.IsNullOrEmpty(instructor.Image))
            {
                instructor.Image = "account_circle_outline.png";
            }
        }

        MainThread.BeginInvokeOnMainThread(() => { GotDetails?.Invoke(); });
    }

    public async Task<bool> UnregisterFromEvent(EventDetails evnt)
    {
        var response = await _trainingService.UnregisterForEventById(evnt.Id, evnt.RosterEventId);
        // Success is read from the response text. An empty response is false; otherwise the result
        // is true only if the text contains "removed 1 attendee", ignoring case.
        if (string.IsNullOrEmpty(response)) return false;
        return response.ToLower().Contains("removed 1 attendee");
    }
}
