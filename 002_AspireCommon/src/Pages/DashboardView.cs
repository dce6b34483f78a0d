/*
 * Builds a pull-to-refresh dashboard from sections that the view model fetches. Setting
 * IsRefreshing to true runs the refresh command, which calls Setup. This happens in the
 * constructor, and again on a "language-changed" message once InitialSetup has registered. Setup
 * clears the stacked layout, awaits FetchDashboard, and turns each section into inline tiles, a
 * horizontal scroller or a carousel. Every tile tap goes through DashboardTileClicked. It reads
 * ids from the tile's query parameters and then pushes a page, opens a browser, or lays a
 * video-recording alert over PageLayout. InitialSetup and CleanUp pair the message subscription,
 * and the finalizer also unregisters.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Pages;

public class DashboardView : RefreshView, IStatusReadyPage
{
    /// <summary>
    /// Root grid that holds the scroll view and any overlay alert; GoTakeVideo adds and removes
    /// children here.
    /// </summary>
    public Grid PageLayout { get; set; }
    
    /// <summary>
    /// Supplies the dashboard sections, plus the profile and pending-task services that greeting
    /// tiles need.
    /// </summary>
    private readonly DashboardViewModel _DashVM;
    private readonly ScrollView _ContentScroll;
    private readonly VerticalStackLayout _ContentLayout;

    /// <summary>
    /// Holds the currently shown video alert so that its own callbacks can remove it from
    /// PageLayout. A later tap replaces the reference.
    /// </summary>
    private Border _lpTakeVideoAlert;
    /// <summary>
    /// Invoked when a greeting's profile picture is tapped. It may be null, so callers use
    /// ?.Invoke.
    /// </summary>
    public Action Profile;
    
    private LanguageService LangService => LanguageService.Instance;
    
    public DashboardView(DashboardViewModel dashVM)
    {
        _DashVM = dashVM;

        _ContentLayout = new VerticalStackLayout
        {
            Spacing = 16,
            Padding = new Thickness(0, 0, 0, 24)
        };

        _ContentScroll = new ScrollView
        {
            Content = _ContentLayout
        };

        PageLayout = new Grid
        {
            Children = { _ContentScroll }
        };

        Content = PageLayout;
        Command = new Command(OnRefresh);
        // Assigned after Command so that the refresh command runs and loads the dashboard as soon
        // as the view is created.
        IsRefreshing = true;
    }

    ~DashboardView()
    {
        AppMessagingService.Unregister(this);
    }

    public void InitialSetup()
    {
        // Unregisters first so that calling InitialSetup again leaves a single handler rather than
        // stacking registrations.
        AppMessagingService.Unregister(this);
        AppMessagingService.Register<TalrarelAppMessage>(this, (_, msg) =>
        {
            // The message may arrive off the UI thread, so the refresh is marshalled to the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (msg.Value.MessageType == "language-changed")
                {
                    // Re-runs Setup so that section headers are looked up again in the new
                    // language.
                    IsRefreshing = true;
                }
            });
        });
    }

    public void CleanUp()
    {
        AppMessagingService.Unregister(this);
    }

    /// <summary>
    /// Rebuilds the whole dashboard on each refresh. It clears the old views, awaits the sections,
    /// and stops the spinner before adding anything. It then appends the sections in the order
    /// returned, so the screen order follows the fetched order.
    /// </summary>
    private async void Setup()
    {
        _ContentLayout.Clear();
        
        var allSections = await _DashVM.FetchDashboard();
        IsRefreshing = false;
        
        foreach (var row in allSections)
        {
            AddSection(row.ComponentType, row.SectionName, row.Items);
        }

        // Fire-and-forget task that waits 1.5 s after the build and then checks any pending remote
        // notification on the UI thread.
        _ = Task.Run(async () =>
        {
            await Task.Delay(1500);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                NavUtils.CheckRemoteNotification(SessionService.CurrentNotificationData);
            });
        });
    }

    /// <summary>
    /// Adds an optional header and then the section's tiles, placed by componentType.
    /// "Vertical_List" tiles go straight into the main layout in Horizontal tile style.
    /// "Horizontal_List" tiles go into one horizontal scroller. "Carousel" items are collected for
    /// a CarouselView with an indicator. A "Greeting" item is always inserted inline as a
    /// GreetingView, whatever the section type. With any other componentType, tiles are created but
    /// never added. Example: a Horizontal_List section named "X" with three items adds a header and
    /// one scroller holding three cards.
    /// </summary>
    private void AddSection(string componentType, string name, List<DashboardItemModel> items)
    {
        if (!string.IsNullOrEmpty(name))
            _ContentLayout.Add(Header(name));

        var pendingCarousel = new List<DashboardItemModel>();

        var carouselIndicator = new IndicatorView
        {
            IndicatorColor = Colors.DarkGray,
            SelectedIndicatorColor = ColorUtils.AppColor("Primary")
        };
        
        var carousel = new CarouselView
        {
            HeightRequest = 330,
            IndicatorView = carouselIndicator,
            ItemTemplate = new DataTemplate(() =>
            {
                var view = new DashboardTileView(DashboardTileStyle.Carousel);
                // Binding to "." gives each carousel cell the item itself as its model.
                view.SetBinding(DashboardTileView.ModelProperty, ".");
                view.Clicked += DashboardTileClicked;

                return view;
            })
        };
        
        var horizontalLayout = new HorizontalStackLayout
        {
            Spacing = 8, Padding = new Thickness(8, 0, 8, 0)
        };
                        
        var horizontal = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = horizontalLayout
        };
        
        foreach (var item in items)
        {
            var tileStyle =
                componentType == "Vertical_List" ? DashboardTileStyle.Horizontal : DashboardTileStyle.Vertical;

            if (item.TileType == "Greeting")
            {
                var greeting = new GreetingView(
                    new GreetingModel(_DashVM.ProfileService, _DashVM.PendingTasksService));
                
                greeting.ProfilePictureClicked += (_, _) => Profile?.Invoke();
                greeting.NotificationCountClicked += (_, _) =>
                    Navigation.PushAsync(PageFactory.PendingTasks());
                
                _ContentLayout.Add(greeting);
                continue;
            }

            var cardView = new DashboardTileView(tileStyle);
            cardView.Model = item;
            cardView.Clicked += DashboardTileClicked;
            
            switch (componentType)
            {
                case "Vertical_List":
                    _ContentLayout.Add(cardView);
                    break;
                
                case "Horizontal_List":
                    horizontalLayout.Add(cardView);
                    break;
                
                case "Carousel":
                    // Carousel items are only collected here; the carousel gets them as its
                    // ItemsSource after the loop.
                    pendingCarousel.Add(item);
                    break;
            }
        }

        if (componentType == "Horizontal_List")
        {
            _ContentLayout.Add(horizontal);
            return;
        }

        if (componentType == "Carousel")
        {
            carousel.ItemsSource = pendingCarousel;
            _ContentLayout.Add(carousel);

            // The indicator is a separate view and must be added to the layout below the carousel
            // to be visible.
            _ContentLayout.Add(carouselIndicator.Center());
        }
    }

    /// <summary>
    /// Routes a tapped tile by its TileType. Integer ids are read from the QueryParams string by
    /// key name, and each id goes to the matching PageFactory page. PickEvent opens modally and the
    /// other pages are pushed. An unrecognised TileType, or a null model, does nothing.
    /// </summary>
    private void DashboardTileClicked(object sender, DashboardTileClickedEventArgs e)
    {
        if (e.Model == null) return;
        
        var model = e.Model;

        switch (model.TileType)
        {
            // A tapped Greeting tile appends a new GreetingView at the end of the layout.
            case "Greeting":
                var greeting = new GreetingView(
                    new GreetingModel(_DashVM.ProfileService, _DashVM.PendingTasksService));
                
                greeting.ProfilePictureClicked += (_, _) => Profile?.Invoke();
                greeting.NotificationCountClicked += (_, _) =>
                    Navigation.PushAsync(PageFactory.PendingTasks());
                
                _ContentLayout.Add(greeting);
                break;
            
            case "EventSearch":
            case "LearningPlanSearch":
            case "CourseSearch":
            case "Catalog":
                GoToTrainingSearch(model.TileType);
                break;
            
            case "Resource":
                var resIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                // The IsAuthRelevant parameter is read as an int and cast to the enum;
                // GoToResourceView uses it to choose between the browser and the in-app viewer.
                var authTypeValue = (AspireResourceAuthType)StringUtils.GetIntFrom(model.QueryParams, "IsAuthRelevant");

                GoToResourceView(model.URL, resIdValue, authTypeValue);
                break;
            
            case "Event":
                var eventIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.EventPage(eventIdValue));
                break;
            
            case "LearningPlan":
                var lpIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.LearningPlanPage(lpIdValue));
                break;
            
            case "Course":
                var courseIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.CoursePage(courseIdValue));
                break;
            
            case "Reference":
                var refIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.ReferencePage(refIdValue));
                break;
            
            case "ESign":
                var esignIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                var primarSignerIdValue = StringUtils.GetIntFrom(model.QueryParams, "PrimarySignerId");
                // The primary signer id is parsed as an int and passed on to ESignPage as a
                // string.
                Navigation.PushAsync(PageFactory.ESignPage(esignIdValue, primarSignerIdValue.ToString()));
                break;
            
            case "Survey":
                var surveyIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.SurveyPage(surveyIdValue));
                break;
            
            case "Test":
                var testIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.TestPage(testIdValue));
                break;
            
            case "VideoResponse":
                var stepIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                var stepTypeValue = StringUtils.GetIntFrom(model.QueryParams, "StepType");
                GoTakeVideo(stepIdValue, stepTypeValue);
                break;
            
            case "PickEvent":
                var pickEventIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushModalAsync(PageFactory.PickEvent(pickEventIdValue));
                break;
            
            case "CourseDetail":
                var courseDetailIdValue = StringUtils.GetIntFrom(model.QueryParams, "Id");
                Navigation.PushAsync(PageFactory.CourseDetail(courseDetailIdValue));
                break;
        }
    }

    /// <summary>
    /// The section name serves as the localisation key for the header text.
    /// </summary>
    private Label Header(string name)
    {
        return new Label
        {
            VerticalOptions = LayoutOptions.End,
            Text = LanguageService.Instance[name],
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 21, FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, 24, 0, 8)
        };
    }

    private void GoToResourceView(string url, int resourceId, AspireResourceAuthType authType)
    {
        // ExplicitNoPass resources open in the system browser by URL; every other auth type opens
        // the in-app viewer by id.
        if (authType == AspireResourceAuthType.ExplicitNoPass)
        {
            LaunchBrowserForResource(url);
            return;
        }
        
        Navigation.PushAsync(PageFactory.ResourceViewer(resourceId));
    }

    private void LaunchBrowserForResource(string url)
    {
        try
        {
            // The Uri constructor throws for malformed or relative strings. The catch then shows a
            // localised "invalid URL" alert that includes the URL, and logs the exception.
            var webUrl = new Uri(url);
            _ = Browser.Default.OpenAsync(webUrl, BrowserLaunchMode.SystemPreferred);
        } 
        catch (Exception exception)
        {
            // The alert is shown only when a main page exists to host it; the error is logged
            // either way.
            if (Application.Current != null && Application.Current.MainPage != null)
                Application.Current.MainPage.DisplayAlert(LanguageService.Instance["Error"].ToString(),
                    string.Format(LanguageService.Instance["InvalidURL"].ToString(), url), 
                    LanguageService.Instance["OK"].ToString());

            AppLogger.LogError(this, "TryOpen", exception);
        }
    }

    private void GoToTrainingSearch(string type)
    {
        switch (type)
        {
            case "EventSearch":
                Navigation.PushAsync(PageFactory.TrainingSearch(TrainingType.Event));
                return;
            
            case "LearningPlanSearch":
                Navigation.PushAsync(PageFactory.TrainingSearch(TrainingType.LearningPlan));
                return;
            
            case "CourseSearch":
                Navigation.PushAsync(PageFactory.TrainingSearch(TrainingType.Course));
                return;
            
            case "Catalog":
                Navigation.PushAsync(PageFactory.Catalog());
                return;
        }
    }

    /// <summary>
    /// Shows a centred alert over the dashboard. Its first callback just dismisses the alert. Its
    /// second callback dismisses it and then opens media capture modally, on a path ending in the
    /// step id.
    /// </summary>
    private void GoTakeVideo(int stepId, int stepType)
    {
        _lpTakeVideoAlert = UIUtils.TakeLPStepVideoAlert(this, 
            stepId, LangService["Record Response"], IconSet.fas_Video, () =>
        {
            PageLayout.Children.Remove(_lpTakeVideoAlert);
        }, () =>
        {
            PageLayout.Children.Remove(_lpTakeVideoAlert);
            Navigation.PushModalAsync(PageFactory.MediaCapture($"/mr/learningplanvideoresponse{stepId}"));
        });

        // The size is converted from pixels to device-independent units. Example: a 1080 px wide
        // screen at density 3 gives 360, and 360 × 0.95 = 342 wide; the height uses 65% in the
        // same way.
        _lpTakeVideoAlert.WidthRequest =
            DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.95;

        _lpTakeVideoAlert.HeightRequest =
            DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density * 0.65;
        
        // Spans every grid row, with at least one, and sits at ZIndex 10 so that it covers the
        // scroll content.
        PageLayout.Children.Add(_lpTakeVideoAlert.Center().Row(0).RowSpan(Math.Max(1, PageLayout.RowDefinitions.Count)).ZIndex(10));
    }

    private void OnRefresh()
    {
        Setup();
    }
}
