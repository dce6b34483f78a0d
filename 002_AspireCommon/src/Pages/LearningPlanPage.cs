/*
 * Shows the steps of one learning plan in a pull-to-refresh list and opens the screen that matches
 * a tapped step's type. On appearing, the refresh view is set refreshing, which runs FetchDetails
 * through its command. FetchDetails has the view model load the details and then shows its Steps.
 * The view model is given GotDetails as a callback, which turns the page title into a past-due
 * notice. Video-response steps that are not complete open an overlay alert inside PageLayout,
 * which either just closes or closes and opens media capture.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;

namespace Aspire.Common.Pages;

public class LearningPlanPage: BasePage
{
	private readonly IStatusIndicatorManager _statusIndicator;
	/// <summary>
	/// This cast holds only while BindingContext is still the view model set in the constructor.
	/// </summary>
	public LearningPlanViewModel ViewModel => (LearningPlanViewModel)BindingContext; 
    private RefreshView _learningPlanRefresh;
    private CollectionView _learningPlanSteps;
    /// <summary>
    /// This keeps the alert currently shown so that its callbacks can remove it from PageLayout.
    /// </summary>
    private Border _lpTakeVideoAlert;
	public LearningPlanPage(IStatusIndicatorManager statusIndicator, 
		IAnnouncementService announcementService, 
		LearningPlanViewModel viewModel): base(statusIndicator, announcementService)
	{
		_statusIndicator = statusIndicator;
        BindingContext = viewModel;
        NavBar.IsBackEnabled = true;
        // The view model uses this callback to pass the details it loads back to the page.
        viewModel.GotDetails = GotDetails;
        _learningPlanRefresh = new RefreshView();
        _learningPlanSteps = new CollectionView
        {
            ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            ItemsLayout =new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 8},
            Margin = new Thickness(8,0,8,8)
        };
        SetupSteps();
        Page.Content = _learningPlanRefresh;
    }

    private void GotDetails(LearningPlanDetails details)
    {
        // Only the first LP entry is read. If there is none, or it has no expiry text, the title
        // is left as it was.
        var lp = details.LP.FirstOrDefault();
        if (lp != null && !string.IsNullOrEmpty(lp.dtmExpired))
        {
            var date = StringUtils.GetPastDueDateStr(lp.dtmExpired);
            var pastDueSinceLbl = LangService["PastDueSince"].ToString();
            // A non-empty date is placed into the localized PastDueSince format and the title
            // turns red. An empty result clears the title and makes it transparent.
            date = string.IsNullOrEmpty(date) ? date : string.Format(pastDueSinceLbl!, date);
            PageTitle.Text = string.IsNullOrEmpty(date) ? string.Empty : date;
            PageTitle.TextColor = string.IsNullOrEmpty(date) ? Colors.Transparent : Colors.Red;
        }
    }

    private void SetupSteps()
    {
	    _learningPlanRefresh.Content = new Grid
	    {
		    Children =
		    {
			    _learningPlanSteps
		    }
	    };
	    // Setting IsRefreshing, by pulling the list or from OnAppearing, runs this command.
	    _learningPlanRefresh.Command = new Command(FetchDetails);
	    _learningPlanSteps.ItemTemplate = new DataTemplate(() =>
	    {
		    var stepView = new LearningPlanStepView();
		    stepView.SetDynamicResource(LearningPlanStepView.CardColorProperty, "CardColor");
		    stepView.SetDynamicResource(LearningPlanStepView.ContentColorProperty, "TextColor");
		    // Each card is bound to its whole item, which is a LearningPlanStep.
		    stepView.SetBinding(LearningPlanStepView.LearningPlanStepProperty, ".");
		    stepView.Tapped = LearningPlanStepTapped;
		    return stepView;
	    });
    }
    void LearningPlanStepTapped(LearningPlanStep step)
    {
	    if (step == null)
		    return;
        // A step with a GenID of 0 is refused with a toast. Video responses are the exception,
        // because they are handled through the step itself and its pkStepID.
        if (step.GenID == 0 && step.intType != (int)LearningPlanStepType.VideoResponse)
        {
            Toast.Make(LangService["Unauthorized"].ToString()!).Show();
            return;
        }
        switch (step.intType)
		{
            // These step types do nothing when tapped.
            case (int)LearningPlanStepType.Header:
            case 2:
            case 6:
            case 9:
            case 11:
            case 12:
            case 13:
            case 14:
                break;
            case (int)LearningPlanStepType.Course:
                NavUtils.NavigateToCourseWithID(step.GenID, this);
                break;
            case (int)LearningPlanStepType.LearningPlan:
	            NavUtils.NavigateToLearningPlanWithID(step.GenID, this);
                break;
            case (int)LearningPlanStepType.Test:
                NavUtils.NavigateToTestWithId(step.GenID, this);
                break;
            case (int)LearningPlanStepType.Sign:
                // Sign steps carry their target in strAction as a comma list with at least five
                // parts. The second part is the numeric ID, and an optional sixth part, with any
                // ')' removed, is the signer group type. For example, "a,42,b,c,d,Group)" gives ID
                // 42 and the type "Group".
                if (string.IsNullOrEmpty(step.strAction))
                    break;
                var ids = step.strAction.Split(',');
                if (ids.Length < 5)
                    break;
                int pkID;
                if (!int.TryParse(ids[1], out pkID))
                    break;
                var strSignerGroupType = "";
                if (ids.Length >= 6)
                    strSignerGroupType = ids[5].Replace(")", "");
                NavUtils.NavigateToESignWithId(pkID, strSignerGroupType, this);
                break;
            case (int)LearningPlanStepType.Survey:
                NavUtils.NavigateToSurveyWithId(step.GenID, this);
                break;
            case (int)LearningPlanStepType.Reference:
                NavUtils.NavigateToReferenceWithId(step.GenID, this);
                break;
            case (int)LearningPlanStepType.VideoResponse:
                // Progress text containing Complete opens the recorded video. Anything else,
                // including empty text, offers to record one.
                if (!string.IsNullOrEmpty(step.currentProgress) && step.currentProgress.Contains("Complete"))
                {
	                Navigation.PushAsync(PageFactory.VideoPreview(step));
                }
                else
                {
	                GoTakeVideo(step);
                }
                break;
            case (int)LearningPlanStepType.Event:
                // "Completed-" is ten characters long, so "Completed-57" opens event 57. A
                // remainder that is not a number leaves the tap without effect.
                if (!string.IsNullOrEmpty(step.currentProgress) && step.currentProgress.StartsWith("Completed-"))
                {
                    var eventIdCompleteStr = step.currentProgress;
                    if (!int.TryParse(eventIdCompleteStr.Substring(10, eventIdCompleteStr.Length - 10), out var eventIdComplete))
                    {
                        break;
                    }
                    NavUtils.NavigateToEventWithID(eventIdComplete, this);
                } 
                else if (!string.IsNullOrEmpty(step.currentProgress) && step.currentProgress.StartsWith("event-"))
                {
                    var eventIdCompleteStr = step.currentProgress;
                    // "event-" is six characters long, so "event-12" opens event 12.
                    if (!int.TryParse(eventIdCompleteStr.Substring(6, eventIdCompleteStr.Length - 6), out var innerEventId))
                    {
                        break;
                    }
                    NavUtils.NavigateToEventWithID(innerEventId, this);
                } 
                else if (!string.IsNullOrEmpty(step.currentProgress) && step.currentProgress == "pick-event")
                {
	                // "pick-event" opens a modal for choosing an event for this step. Any other
	                // progress value does nothing.
	                Navigation.PushModalAsync(PageFactory.PickEvent(step.GenID));
                }
                break;
		}
    }
    
    void GoTakeVideo(LearningPlanStep step)
    {
	    if(step == null)
		    return;
	    // Both callbacks remove the stored alert from PageLayout. The second also opens media
	    // capture with a path built from pkStepID, so step 31 gives
	    // /mr/learningplanvideoresponse31.
	    _lpTakeVideoAlert = UIUtils.TakeLPStepVideoAlert(this, step.pkStepID, LangService["Record Response"], IconSet.fas_Video, () =>
	    {
		    PageLayout.Children.Remove(_lpTakeVideoAlert);
	    }, () =>
	    {
		    PageLayout.Children.Remove(_lpTakeVideoAlert);
		    Navigation.PushModalAsync(PageFactory.MediaCapture($"/mr/learningplanvideoresponse{step.pkStepID}"));
	    });
	    // The pixel size is divided by density to get device-independent units, and the alert
	    // takes 95% of the width and 65% of the height. For example, 1080 px at density 3 is 360
	    // units, so the alert is 342 wide.
	    _lpTakeVideoAlert.WidthRequest = (DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density) * 0.95;
	    _lpTakeVideoAlert.HeightRequest = (DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density) * 0.65;

	    // The alert is centred, drawn above other content and spans every row, so it covers the
	    // whole page layout.
	    PageLayout.Children.Add(_lpTakeVideoAlert
		    .Center()
		    .ZIndex(10)
		    .Row(0)
		    .RowSpan(PageLayout.RowDefinitions.Count));

    }

    protected override void OnAppearing()
    {
	    base.OnAppearing();
	    // This runs the refresh command, so details are fetched again on every appearance.
	    _learningPlanRefresh.IsRefreshing = true;
    }

    private async void FetchDetails()
    {
	    // Clearing the source first empties the list while loading. The refresh indicator is
	    // turned off only after the view model's Steps are assigned.
	    _learningPlanSteps.ItemsSource = null;
	    await ViewModel.FetchLearningPlanDetails();
	    _learningPlanSteps.ItemsSource = ViewModel.Steps;
	    _learningPlanRefresh.IsRefreshing = false;
    }
}
