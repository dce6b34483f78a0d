/*
 * Builds, in code, a three-row screen that lists a user's pending tasks and sends each tapped task
 * to the page it refers to. The refresh command clears the content grid, awaits the view model's
 * GetPendingTasks, and then shows either the task list or the "no pending" message, depending on
 * the count. Fetch starts a refresh by setting IsRefreshing, which the bound RefreshView reacts to
 * by running that command. A tap parses the task's dash-separated app_action to choose a page and
 * id; document and survey tasks also parse the task's action text for more ids.
 */
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using System.Text.RegularExpressions;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class PendingTasksView : Grid
{
    readonly LanguageService LangService;
	readonly Components.NavBar _NavBar;
	public readonly Label PageTitle;

	readonly RefreshView _pendingTaskRefresh;
	/// <summary>
	/// Casts BindingContext on every read, so it only works once the constructor has assigned the
	/// view model.
	/// </summary>
	private PendingTasksViewModel ViewModel => (PendingTasksViewModel)BindingContext;

	readonly Grid _ContentLayout;

	private readonly CollectionView _PendingTasks;
	private readonly Grid _NoPendingUI;
	private readonly Components.CommonButton _ViewPastAnnouncements;

	public PendingTasksView(PendingTasksViewModel pendingTasksViewModel, bool backEnabled = true, Action backAction = null)
	{
		LangService = LanguageService.Instance;
		_NavBar = new Components.NavBar();
		PageTitle = new Label()
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			FontSize = 16,
			FontAttributes = FontAttributes.Bold,
			Text = "",
		};

		_pendingTaskRefresh = new RefreshView()
		{
			Margin = 8,
			IsEnabled = true,
		};


		_ContentLayout = new Grid();

		_PendingTasks = new CollectionView
		{
			ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
			{
				ItemSpacing = 8
			},
		};

		_NoPendingUI = new Grid
		{
			Padding = 16,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			Children =
			  {
				   new Label{ Text = LanguageService.Instance["NoPending"].ToString(), FontSize = 21, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},

			  }
		};
		_ViewPastAnnouncements = new Components.CommonButton
		{
			Text = LanguageService.Instance["View Past Announcements"],
			ButtonType = Components.CommonButtonType.Outlined,
			ForegroundColor = ColorUtils.AppColor("TextColor"),
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(12, 0, 12, 0)
		};
		// Row 0 holds the nav bar and row 1 the announcements button, each 50 high; row 2 gives
		// the refresh area the rest.
		RowDefinitions = Rows.Define(
			50,
			50,
			Star
		);

		BindingContext = pendingTasksViewModel;
		PageTitle.SetBinding(Label.TextProperty, "Title");
		_NavBar.TitleView = PageTitle;
		_NavBar.IsBackEnabled = backEnabled;
		_NavBar.IsFlyoutEnabled = false;
		_NavBar.BackIcon = IconSet.fas_Chevron_Left;
		_NavBar.BackIconSize = 25d;
		_NavBar.SetDynamicResource(Components.NavBar.BackIconColorProperty, "TextColor");
		if (backAction != null)
		{
			_NavBar.BackAction = backAction;
		}
		else
		{
			// With no back action given, back pops this view's own navigation stack.
			_NavBar.BackAction = () => Navigation.PopAsync();
		}
		_PendingTasks.SetBinding(ItemsView.ItemsSourceProperty, "PendingTasks");
		// Each item view is bound to the whole PendingTask item through "." and gets the shared
		// tap handler.
		_PendingTasks.ItemTemplate = new DataTemplate(() =>
		{
			var taskView = new PendingTaskView();
			taskView.SetBinding(PendingTaskView.PendingTaskProperty, ".");
			taskView.Tapped = TaskTapped;
			return taskView;
		});
		_pendingTaskRefresh.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
		_pendingTaskRefresh.Command = new Command(async () =>
		{
			// Both children are removed before the fetch, so exactly one of them is in the grid
			// afterwards and neither is ever added twice.
			_ContentLayout.Children.Remove(_PendingTasks);
			_ContentLayout.Children.Remove(_NoPendingUI);

			await ViewModel.GetPendingTasks();

			if (ViewModel.PendingTasks.Count > 0)
			{
				_ContentLayout.Children.Add(_PendingTasks);
			}
			else
			{
				_ContentLayout.Children.Add(_NoPendingUI);
			}
		});
		_pendingTaskRefresh.Content = _ContentLayout;


		Children.Add(_NavBar.Row(0));
		Children.Add(_ViewPastAnnouncements.Row(1));
		Children.Add(_pendingTaskRefresh.Row(2));

		_ViewPastAnnouncements.Clicked += ViewPastAnnouncements;
	}

	public void Fetch()
	{
		// The RefreshView's IsRefreshing is bound to this property, so setting it starts the
		// refresh command rather than fetching directly.
		ViewModel.IsRefreshing = true;
	}

	private void ViewPastAnnouncements(object sender, EventArgs e)
	{
		// Pushes onto the main page's stack, not this view's, and does nothing while there is no
		// main page.
		if (Application.Current != null && Application.Current.MainPage != null)
		{
			Application.Current.MainPage.Navigation.PushAsync(PageFactory.Announcement());
		}
	}

	/// <summary>
	/// A new delegate is built each time this property is read, once per item template.
	/// </summary>
	private Action<PendingTask> TaskTapped =>
	   new Action<PendingTask>(async (PendingTask task) =>
	  {

		  // For example, "c-42" splits into "c" and "42" and opens the course page for item 42.
		  var actionSplit = task.app_action.Split("-");

		  // Actions with no dash are ignored silently, with no toast.
		  if (actionSplit.Length < 2)
		  {
			  return;
		  }
		  string navigatingTo = "";

		  // A non-numeric second part, such as "rec" or "tag", leaves the id at 0 until a later
		  // branch sets it.
		  int.TryParse(actionSplit[1], out int trainingItemID);

		  if (actionSplit[0] == "lp")
		  {
			  navigatingTo = "LearningPlanPage";
		  }

		  else if (actionSplit[0] == "c")
		  {
			  navigatingTo = "CoursePage";
		  }

		  else if (actionSplit[0] == "e")
		  {
			  navigatingTo = "EventPage";
		  }

		  else if (actionSplit[0] == "doc")
		  {
			  navigatingTo = "SigningPage";
		  }

		  else if (actionSplit[0] == "s")
		  {
			  navigatingTo = "SurveyPage";
		  }
		  else
		  {
			  // An unknown prefix shows a toast and leaves navigatingTo empty, so the check below
			  // returns.
			  await Toast.Make("Unsupported " + task.app_action, ToastDuration.Short, 14).Show();
		  }

		  if (string.IsNullOrEmpty(navigatingTo))
		  {
			  return;
		  }

		  // For "c-rec-17" the user must first accept the recommendation; accepting takes 17 as
		  // the id, and cancelling leaves without navigating.
		  if (actionSplit.Length == 3 && actionSplit[1] == "rec")
		  {
			  var recAccepted = await Application.Current.MainPage.DisplayAlert(LangService["AcceptRecommendation"].ToString(), string.Format(LangService["RecommendationMessage"].ToString(), task.title), LangService["Accept"].ToString(), LangService["Cancel"].ToString());
			  if (recAccepted)
			  {
				  trainingItemID = int.TryParse(actionSplit[2], out int id) ? id : 0;
			  }

			  if (!recAccepted)
			  {
				  return;
			  }
		  }
		  else if (actionSplit.Length == 3 && actionSplit[0] == "e" && actionSplit[1] == "tag")
		  {
			  // "e-tag-5" opens a modal event picker for 5 instead of the event page.
			  trainingItemID = int.TryParse(actionSplit[2], out int id) ? id : 0;
			  await Navigation.PushModalAsync(PageFactory.PickEvent(trainingItemID));
			  return;
		  }

		  switch (navigatingTo)
		  {
			  case "EventPage":
				  await Navigation.PushAsync(PageFactory.EventPage(trainingItemID));
				  break;
			  case "LearningPlanPage":
				  await Navigation.PushAsync(PageFactory.LearningPlanPage(trainingItemID));
				  break;
			  case "CoursePage":
				  await Navigation.PushAsync(PageFactory.CoursePage(trainingItemID));
				  break;
			  case "SigningPage":
				  // Whitespace is removed from the task's action text and it is split on commas;
				  // the second part is the document id, and a sixth part minus ")" is the status.
				  var action = Regex.Replace(task.action, @"\s+", "").Split(',');
				  
				  if (action.Length >= 5 && int.TryParse(action[1], out int docId))
				  {
					  var verb = action[0].Replace("ySignatureViewer.initMultiSignatureSignModal(", "").Replace("ySignatureViewer.initSignModal(", "");
					  var trainingId = action[1];
					  var isNotBoth = action[2];
					  var forSign = action[3];
					  var isCarousel = action[4];

					  string status = "";
					  if (action.Length >= 6)
					  {
						  status = action[5].Replace(")", "");
					  }

					  await Navigation.PushAsync(PageFactory.ESignPage(docId, status));
				  }
				  else
				  {
					  // If the action text has fewer than five parts or a non-numeric second part,
					  // the id from app_action is used with an empty status.
					  await Navigation.PushAsync(PageFactory.ESignPage(trainingItemID, ""));
				  }

				  break;
			  case "SurveyPage":
				  var surveyResult = Regex.Replace(task.action, @"\s+", "").Split(',');

				  int surveyId = 0, surveyUserId = 0;

				  // For action text "f(3,9,7);" the parts "9" and "7);" give survey id 9 and
				  // survey user id 7; with fewer than three parts both stay 0.
				  if (surveyResult.Length >= 3)
				  {
					  int.TryParse(surveyResult[1], out surveyId);
					  int.TryParse((surveyResult[2] ?? "0").Replace(")", "").Replace(";", ""), out surveyUserId);
				  }

				  await Navigation.PushAsync(PageFactory.SurveyPage(trainingItemID, surveyId, surveyUserId));

				  break;
		  }
	  });
}
/// <summary>
/// Event arguments that carry a single PickEvent in a settable property.
/// </summary>
public class PickedEventEventArgs : EventArgs
{
	public PickEvent PickedEvent { get; set; }
}
