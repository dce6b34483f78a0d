/*
 * Shows one event's details as a six-row grid: an attendance header, the title, an HTML
 * description in a hybrid web view, an instructor grid and an optional main action button. Setting
 * EventDetails clears the first-load flag and rebuilds the layout, with every part starting
 * transparent. The parts fade in one after another once the web view reports a navigation. After
 * that first load, links the description tries to follow are cancelled and opened in a popup, and
 * a flag stops a second popup while one is showing. A kebab menu builds its options from the
 * event's test, survey and attendance fields, then raises TakeTestClicked or UnregisterClicked or
 * pushes a survey page.
 */
using System.Runtime.CompilerServices;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Plugin;
using Aspire.Common.Models;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views
{
    public class EventDetailsView : ContentView
    {
        /// <summary>
        /// Backed by EventDetailsProperty; setting it leads OnPropertyChanged to rebuild the whole
        /// layout.
        /// </summary>
        public EventDetails EventDetails
        {
            get => (EventDetails)GetValue(EventDetailsProperty);
            set => SetValue(EventDetailsProperty, value);
        }
        /// <summary>
        /// Read only while LayoutContent runs, to pick the action button; changing it alone does
        /// not rebuild, because OnPropertyChanged reacts only to EventDetailsProperty.
        /// </summary>
        public EventDetailsType EventDetailsType
        {
            get => (EventDetailsType)GetValue(EventDetailsTypeProperty);
            set => SetValue(EventDetailsTypeProperty, value);
        }

        /// <summary>
        /// Exposed so the host can configure it; it is added to the actions row for Register, or
        /// for Viewing when a join URL exists and the event has not ended.
        /// </summary>
        public readonly FAB MainActionButton = new();

        /// <summary>
        /// Row 0 holds attendance, 1 the title, 2 the description taking the leftover height, 3 the
        /// instructors header at a fixed 40, 4 the instructors at a fixed 180, and 5 the actions.
        /// </summary>
        readonly Grid _ContentLayout = new()
        {
            RowDefinitions = Rows.Define(
                Auto,
                Auto,
                Star,
                40,
                180,
                Auto),
            RowSpacing = 4
        };

        /// <summary>
        /// Recreated on each layout and null before the first one; DescriptionHasNavigated checks
        /// for null before fading anything.
        /// </summary>
        EventAttendanceView _AttendanceView;
        readonly Label _TitleHeader = new()
        {
            FontSize = 21,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Opacity = 0
        };

        readonly HybridWebView _Description = new();

        readonly Label _InstructorsHeader = new()
        {
            Text = LanguageService.Instance["Instructors"].ToString(),
            FontSize = 21,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Opacity = 0
        };

        /// <summary>
        /// Replaced on each layout by whatever InstructorsView returns.
        /// </summary>
        View _Instructors = new ContentView();
        readonly HorizontalStackLayout _ActionsLayout = new()
        {
            Spacing = 8,
        };

        public event EventHandler TakeTestClicked;
        /// <summary>
        /// False until the description has navigated once. While false, DealWithUrl does not cancel
        /// navigation, and LayoutContent is allowed to run.
        /// </summary>
        private bool _FinishedFirstLoad;

        public event EventHandler UnregisterClicked;
        /// <summary>
        /// Toggled by the popup shown and dismissed events so that only one link popup opens at a
        /// time.
        /// </summary>
        private bool _IsShowingPopup;

        public readonly Border KebabMenuContainer = new()
        {
            HeightRequest = 30,
            WidthRequest = 30,
            BackgroundColor = Colors.Transparent,
            Stroke = Colors.Transparent,
        };

        Components.IconImage _kebabMenu = new()
        {
            Icon = IconSet.fas_Ellipsis_Vertical,
            IconSize = 30,
            IconColor = "TextColor".AppColor()
        };


        public EventDetailsView()
        {
            KebabMenuContainer.Content = _kebabMenu;

            // A tap plays a press animation, scaling to 0.95 and back at 50 ms each step, then
            // shows the options sheet.
            KebabMenuContainer.TapGesture(async () =>
            {
                await KebabMenuContainer.ScaleTo(0.95, 50);
                await KebabMenuContainer.ScaleTo(1, 50);

                var options = new List<string>();
                
                string reviewTest = LanguageService.Instance["ReviewTest"].ToString();
                string takeTest = LanguageService.Instance["TakeTest"].ToString();
                string unregister = LanguageService.Instance["Unregister"].ToString();
                string takeSurvey = LanguageService.Instance["Take Survey"].ToString();

                // The test entry appears only when TestId is positive: review if the test was
                // taken, take otherwise.
                if (EventDetails.TookTest && EventDetails.TestId > 0)
                {
                    options.Add(reviewTest);
                }
                else if (!EventDetails.TookTest && EventDetails.TestId > 0)
                {
                    options.Add(takeTest);
                }

                // Survey needs no survey taken, a positive SurveyId, and an end date, converted
                // from the event's time zone, already in the past; a conversion error is logged
                // and the option left out.
                try
                {
                    if (!EventDetails.TookSurvey && EventDetails.SurveyId > 0 && DateTimeUtils.ConvertDateToLocalTimeZone(EventDetails.EndDate, EventDetails.TimeZone) < DateTime.Now)
                    {
                        options.Add(takeSurvey);
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.LogInformation("LogToCloud", "KebabMenuContainer.TapGesture", ex.ToString(), null);
                }

                // Unregister is offered only when attendance is not required and the user has not
                // attended.
                if (EventDetails.AttendanceRequired == false && EventDetails.BitAttended == false)
                {
                    options.Add(unregister);
                }

                // Keeps the sheet from being empty; choosing this entry matches none of the
                // branches below, so nothing happens.
                if (options.Count == 0)
                {
                    options.Add(LanguageService.Instance["No options available"].ToString());
                }

                var action = await Application.Current.MainPage.DisplayActionSheet(LanguageService.Instance["Options"].ToString(), LanguageService.Instance["Cancel"].ToString(), 
                    null, options.ToArray());

                // The chosen text is compared with the localized strings captured above; Cancel or
                // dismissing the sheet matches none of them.
                if (action == reviewTest)
                {
                    TakeTest(true);
                }
                else if (action == takeTest)
                {
                    TakeTest(false);
                }
                else if (action == unregister)
                {
                    Unregister();
                }
                else if (action == takeSurvey)
                {
                    TakeSurvey();
                }

            });

            // These handlers drive the fade-in, link interception and popup tracking.
            _Description.Navigated += DescriptionHasNavigated;
            _Description.Navigating += DescriptionTryingToNavigate;
            _Description.TryingToOpenNewWindow += TryingToOpenNewWindow;
            _Description.PopupWebViewWasShown += PopupShown;
            _Description.PopupWebViewWasDismissed += PopupDismissed;

            Content = _ContentLayout;
        }

        /// <summary>
        /// Detaches the same five handlers that the constructor attached.
        /// </summary>
        ~EventDetailsView()
        {
            _Description.Navigated -= DescriptionHasNavigated;
            _Description.Navigating -= DescriptionTryingToNavigate;
            _Description.TryingToOpenNewWindow -= TryingToOpenNewWindow;
            _Description.PopupWebViewWasShown -= PopupShown;
            _Description.PopupWebViewWasDismissed -= PopupDismissed;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // Clearing the flag first is required, because LayoutContent returns immediately while
            // it is set.
            if (propertyName == EventDetailsProperty.PropertyName)
            {
                _FinishedFirstLoad = false;
                LayoutContent();
            }
        }

        /// <summary>
        /// Asks for a yes/no confirmation and raises UnregisterClicked only on yes; the
        /// unregistering itself is left to subscribers.
        /// </summary>
        async void Unregister()
        {
            bool ans = await Application.Current.MainPage.DisplayAlert(LanguageService.Instance["Unregister"].ToString(), LanguageService.Instance["UnregisterForEvent"].ToString(),
                    LanguageService.Instance["Yes"].ToString(), LanguageService.Instance["No"].ToString());
            if (ans)
            {
                UnregisterClicked?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// A review skips the confirmation; taking a test asks first and stops on No. Both paths
        /// raise the same TakeTestClicked event.
        /// </summary>
        async void TakeTest(bool isReview)
        {
            if (!isReview)
            {
                var ans = await Application.Current.MainPage.DisplayAlert(LanguageService.Instance["TakeTest"].ToString(), LanguageService.Instance["TakeTestPrompt"].ToString(),
                    LanguageService.Instance["Yes"].ToString(), LanguageService.Instance["No"].ToString());
                if (!ans)
                {
                    return;
                }
            }

            TakeTestClicked?.Invoke(this, new EventArgs());
        }

        void TakeSurvey()
        {
            if (EventDetails == null)
            {
                return;
            }
            // Pushes the survey page, casting both SurveyId and the event Id to int.
            Microsoft.Maui.Controls.Application.Current?.MainPage?.Navigation.PushAsync(PageFactory.SurveyPage((int)EventDetails.SurveyId,
                SurveyType.Event, (int)EventDetails.Id));
        }

        async void DescriptionHasNavigated(object sender, HybridWebNavigationEventArgs e)
        {
            // Runs after every completed navigation. The first one marks the load as done, so
            // DealWithUrl cancels later in-place navigations.
            _FinishedFirstLoad = true;
            if (_AttendanceView is null)
            {
                return;
            }

            // The six parts fade in one after another at 62 ms each, about 372 ms in all.
            uint animationSpeed = 62;

            await _AttendanceView.FadeTo(1, animationSpeed);
            await _TitleHeader.FadeTo(1, animationSpeed);
            await _Description.FadeTo(1, animationSpeed);
            await _InstructorsHeader.FadeTo(1, animationSpeed);
            await _Instructors.FadeTo(1, animationSpeed);
            await _ActionsLayout.FadeTo(1, animationSpeed);
        }

        void DescriptionTryingToNavigate(object sender, HybridWebNavigationEventArgs e)
        {
            DealWithUrl(e.Url);
        }

        void TryingToOpenNewWindow(object sender, HybridWebNavigationEventArgs e)
        {
            DealWithUrl(e.Url);
        }

        /// <summary>
        /// Both in-place navigation and new-window requests end up here.
        /// </summary>
        void DealWithUrl(string url)
        {
            // Before the first load, navigation is not cancelled, which lets the initial HTML
            // source load.
            if (_FinishedFirstLoad)
            {
                _Description.CancelNavigation.Invoke();
            }

            // A non-empty URL that is not about:blank opens in a popup, unless a popup is already
            // showing.
            if (!string.IsNullOrEmpty(url) && !url.Contains("about:blank") && !_IsShowingPopup)
            {
                _Description.TriggerPopupForUrl.Invoke(url);
            }
        }

        void PopupDismissed(object sender, PopupWebViewWasDismissedEventArgs e)
        {
            _IsShowingPopup = false;
        }
        void PopupShown(object sender, PopupWebViewWasShownEventArgs e)
        {
            _IsShowingPopup = true;
        }

        /// <summary>
        /// Each rebuild clears the grid and re-adds every part at its row with Opacity 0, so the
        /// fade-in can play again.
        /// </summary>
        void LayoutContent()
        {
            // Once loaded, the view stays as is until OnPropertyChanged clears the flag.
            if (_FinishedFirstLoad)
            {
                return;
            }

            _ContentLayout.Children.Clear();
            _AttendanceView = new EventAttendanceView(EventDetails)
            {
                Opacity = 0
            };
            _ContentLayout.Add(_AttendanceView.Row(0));

            // iOS gets 8 units on the left, right and bottom, other platforms 16; the top is
            // always 0.
            var padding = DeviceInfo.Current.Platform == DevicePlatform.iOS ? 8 : 16;

            _ContentLayout.Padding = new Thickness(padding, 0, padding, padding);


            _TitleHeader.Text = EventDetails.Title;
            _TitleHeader.Opacity = 0;
            _ContentLayout.Add(_TitleHeader.Row(1));

            _Description.Opacity = 0;
            _ContentLayout.Add(_Description.Row(2));

            _InstructorsHeader.Opacity = 0;
            _ContentLayout.Add(_InstructorsHeader.Row(3));

            _Instructors = InstructorsView();
            _ContentLayout.Add(_Instructors.Row(4));

            _ActionsLayout.Children.Clear();

            // Unknown and any other type add no button, leaving row 5 out.
            switch (EventDetailsType)
            {
                case EventDetailsType.Register:
                    _ActionsLayout.Children.Add(MainActionButton);
                    break;

                case EventDetailsType.Viewing:
                    // Stays false when the date conversion throws, so the button still shows if
                    // there is a join URL.
                    var eventHasEnded = false;
                    try
                    {
                        var endDate = DateTimeUtils.ConvertDateToLocalTimeZone(EventDetails.EndDate, EventDetails.TimeZone);
                        eventHasEnded = DateTime.Compare(DateTime.Now, endDate) > 0;
                    }
                    catch(Exception ex)
                    {
                        AppLogger.LogError(this, "Viewing Event", ex);
                    }

                    if (!string.IsNullOrEmpty(EventDetails.JoinURL) &&  eventHasEnded == false)
                    {
                        _ActionsLayout.Children.Add(MainActionButton);
                    }
                    break;
            }

            // Row 5 is added only when it holds the button.
            if (_ActionsLayout.Children.Count > 0)
            {
                _ContentLayout.Add(_ActionsLayout.Row(5).CenterHorizontal());
            }

            // The description is placed as raw HTML in a body with a 2.5em font and a linked
            // stylesheet. The load that follows raises Navigated, which fades everything in.
            _Description.Source = new HtmlWebViewSource()
            {
                Html = $@"
            <html>
                <head>
                    <link rel=""stylesheet"" href=""https://qa.example/App_Themes/MobileAppContentCSS.css"">
                </head>
                <body style=""font-size: 2.5em;"">{EventDetails.Description}</body>
            </html>"
            };
        }

        /// <summary>
        /// Fills a two-column grid row by row: instructor i goes to column i % 2 and row i / 2, and
        /// each even index adds a new Auto row. With three instructors, 0 and 1 share row 0 and 2
        /// sits in row 1, column 0. With none, the italic TBA label is returned instead.
        /// </summary>
        View InstructorsView()
        {
            var instructors = EventDetails.Instructors;

            var grid = new Grid
            {
                Margin = new Thickness(16, 0, 16, 0),
                ColumnSpacing = 16,
                ColumnDefinitions = Columns.Define(
                    Star,
                    Star),
                VerticalOptions = LayoutOptions.Start,
                Opacity = 0
            };

            for (var i = 0; i < instructors.Count; i++)
            {
                var instructorView = new InstructorView(instructors[i]);
                instructorView.SetDynamicResource(InstructorView.BGColorProperty, "CardColor");
                instructorView.SetDynamicResource(InstructorView.ContentColorProperty, "TextColor");

                if (i % 2 == 0)
                    grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                grid.Children.Add(instructorView.Column(i % 2).Row(i / 2));
            }

            var emptyLabel = new Label
            {
                Margin = new Thickness(16, 0, 16, 0),
                Text = LanguageService.Instance["TBA"].ToString(),
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Italic,
                FontSize = 16,
                Opacity = 0
            };

            return instructors.Count > 0 ? grid : emptyLabel;
        }

        /// <summary>
        /// Registered under the name "EventDetailsProperty", the name OnPropertyChanged compares
        /// against; default null, two-way binding.
        /// </summary>
        public static readonly BindableProperty EventDetailsProperty =
            BindableProperty.Create("EventDetailsProperty", typeof(EventDetails), typeof(EventDetailsView), null, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to Unknown, which adds no action button.
        /// </summary>
        public static readonly BindableProperty EventDetailsTypeProperty =
            BindableProperty.Create("EventDetailsTypeProperty", typeof(EventDetailsType), typeof(EventDetailsView), EventDetailsType.Unknown, BindingMode.TwoWay);
    }
}
