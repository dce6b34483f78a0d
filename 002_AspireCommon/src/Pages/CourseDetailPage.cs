/*
 * Builds a course detail screen in code and fills it from the view model each time it appears. The
 * constructor lays out a fixed-height banner row with a back button and title strip, a collapsible
 * options panel and a body area, and attaches click handlers. On each appearance SetupUI shows a
 * loading status, awaits the course detail, then clears and refills the options panel and body
 * from that result. Tapping the video button, or turning the device to landscape while the page is
 * showing, pushes a video page for the course's video URL. Tapping a related-course card pushes
 * another detail page for that course's id.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;

namespace Aspire.Common.Pages;

public class CourseDetailPage : BasePage
{
    readonly CourseDetailViewModel _ViewModel;
    readonly IStatusIndicatorManager _StatusIndicator;

    readonly ScrollView _ContentScroll;
    readonly Grid _ContentLayout;
    readonly CommonButton _Back;
    readonly Image _BannerImage;
    readonly Label _Title;
    readonly CommonButton _ToggleOptions;
    /// <summary>
    /// Starts collapsed; only ToggleOptions changes its state. Its content is _OptionsLayout, which
    /// SetupUI refills.
    /// </summary>
    readonly Expander _Options;
    readonly VerticalStackLayout _OptionsLayout;
    readonly VerticalStackLayout _EverythingElseLayout;

    readonly Label _DescriptionHeader;
    readonly Label _Description;

    /// <summary>
    /// One instance serves both the add and the remove state. SetupUI sets its icon, text and
    /// colour on every load before adding it.
    /// </summary>
    readonly CommonButton _ToggleSignup;
    readonly CommonButton _RequestMeeting;
    readonly CommonButton _Feedback;
    readonly CommonButton _PlayVideo;
    readonly CommonButton _UserSearch;


    public CourseDetailPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, CourseDetailViewModel courseDetailViewModel) : base(statusIndicator, announcementService, true)
    {
        _ContentScroll = new ScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never
        };

        // Row 0 is a fixed 225-unit banner area. Row 1 sizes to the options expander, so it takes
        // no space while collapsed. Row 2 takes what remains for the description, related courses
        // and participants.
        _ContentLayout = new Grid
        {
            RowDefinitions = GridRowsColumns.Rows.Define(
                     225,
                     GridRowsColumns.Auto,
                     GridRowsColumns.Star),
            Padding = 0,
            Margin = 0,
        };
        // ZIndex 1 keeps the button drawn above the banner image. Both share row 0, and the image
        // has ZIndex 0.
        _Back = new CommonButton()
        {
            Icon = IconSet.fas_Chevron_Left,
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            ButtonType = CommonButtonType.Elevated,
            ZIndex = 1,
            Margin = 8
        };
        _BannerImage = new Image()
        {
            Aspect = Aspect.AspectFill,
            ZIndex = 0
        };
        _Title = new Label()
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = Colors.White,
            MaxLines = 2,
        };
        _ToggleOptions = new CommonButton()
        {
            Icon = IconSet.fas_Chevron_Down,
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            ButtonType = CommonButtonType.Elevated,
        };
        _Options = new Expander()
        {
            IsExpanded = false
        };
        _OptionsLayout = new VerticalStackLayout
        {
            Spacing = 8,
            Padding = 8
        };
        _EverythingElseLayout = new VerticalStackLayout
        {
            Padding = 12
        };

        _DescriptionHeader = new Label
        {
            Text = LanguageService.Instance["Description"],
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
        };
        _Description = new Label
        {
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Start,
            TextType = TextType.Html
        };

        _ToggleSignup = new CommonButton
        {
            ButtonType = CommonButtonType.Outlined,
        };
        _RequestMeeting = new CommonButton
        {
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            ButtonType = CommonButtonType.Outlined,
            Text = LanguageService.Instance["Request a Meeting"],
            Icon = IconSet.fas_Calendar_Day
        };
        _Feedback = new CommonButton
        {
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            ButtonType = CommonButtonType.Outlined,
            Text = LanguageService.Instance["Give Feedback"],
            Icon = IconSet.fas_Comment
        };
        _PlayVideo = new CommonButton
        {
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            ButtonType = CommonButtonType.Outlined,
            Text = LanguageService.Instance["View Video"],
            Icon = IconSet.fas_Video
        };
        _UserSearch = new CommonButton
        {
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            ButtonType = CommonButtonType.Outlined,
            Text = LanguageService.Instance["View More"]
        };

        HideNavBar(true, true);

        _StatusIndicator = statusIndicator;
        _ViewModel = courseDetailViewModel;

        _Options.Content = _OptionsLayout;

        // The back button, banner and title strip all sit in row 0. The strip is aligned to the
        // bottom, so it overlays the lower edge of the banner rather than taking a row of its own.
        _ContentLayout.Add(_Back.Row(0).Start().Top());
        _ContentLayout.Add(_BannerImage.Row(0));

        _ContentLayout.Add(new Grid
        {
            BackgroundColor = Color.FromArgb("#BF383838"),
            ColumnDefinitions = GridRowsColumns.Columns.Define(
                GridRowsColumns.Star,
                GridRowsColumns.Auto),
            Padding = 8,
            ColumnSpacing = 16,
            Children =
            {
                _Title.Column(0).CenterVertical(),
                _ToggleOptions.Column(1).Center()
            }
        }.Row(0).Bottom());

        _ContentLayout.Add(_Options.Row(1));

        _ContentLayout.Add(_EverythingElseLayout.Row(2));

        _ContentScroll.Content = _ContentLayout;

        Page.Content = _ContentScroll;

        // These handlers are attached once per page instance, and the finalizer below detaches
        // them. Related-course and participant handlers are attached per view inside SetupUI.
        _Back.Clicked += GoBack;
        _ToggleOptions.Clicked += ToggleOptions;
        _PlayVideo.Clicked += PlayVideo;
        _UserSearch.Clicked += UserSearch;
    }

    ~CourseDetailPage()
    {
        _Back.Clicked -= GoBack;
        _ToggleOptions.Clicked -= ToggleOptions;
        _PlayVideo.Clicked -= PlayVideo;
        _UserSearch.Clicked -= UserSearch;
    }


    /// <summary>
    /// SetupUI runs on every appearance, not only the first. Coming back from a pushed page, such
    /// as a related course or the video, reloads the detail and rebuilds the lists.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        SetupUI();
        // The display listener is attached here and detached in OnDisappearing, so a rotation only
        // triggers video navigation while this page is the visible one.
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChanged;
    }

    protected override void OnDisappearing()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
        base.OnDisappearing();
    }


    /// <summary>
    /// Because the method is async void, OnAppearing does not wait for it. The loading indicator
    /// stays up until GetCourseDetail returns, and the controls are filled only after that.
    /// </summary>
    async void SetupUI()
    {
        _StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"]);
        var courseDetail = await _ViewModel.GetCourseDetail();
        _StatusIndicator.Dismiss();

        _BannerImage.Source = courseDetail.BannerImageUrl;
        _Title.Text = courseDetail.Title;

        _Description.Text = courseDetail.Description;

        // Both layouts are cleared before refilling. SetupUI runs on each appearance, so without
        // this the buttons, headers and cards from earlier loads would accumulate.
        _OptionsLayout.Clear();
        // Resulting cases: signed up and able to sign up gives a red Remove button. Able to sign
        // up but not signed up gives an Add button. When CanSignUp is false, no signup button is
        // shown, even if IsSignedUp is true.
        if (courseDetail.IsSignedUp && courseDetail.CanSignUp)
        {
            _ToggleSignup.Icon = IconSet.fas_Xmark;
            _ToggleSignup.Text = LangService["Remove Class"];
            _ToggleSignup.ForegroundColor = Colors.Red;
            _OptionsLayout.Add(_ToggleSignup);
        }
        else if (courseDetail.CanSignUp)
        {
            _ToggleSignup.Icon = IconSet.fas_Plus;
            _ToggleSignup.Text = LangService["Add Class"];
            _ToggleSignup.ForegroundColor = ColorUtils.AppColor("Primary");
            _OptionsLayout.Add(_ToggleSignup);
        }
        // The video button appears only for a non-empty VideoUrl. GoPreviewVideo repeats that
        // check for the landscape path.
        if (!string.IsNullOrEmpty(courseDetail.VideoUrl))
        {
            _OptionsLayout.Add(_PlayVideo);
        }
        if (courseDetail.CanRequestMeeting)
        {
            _OptionsLayout.Add(_RequestMeeting);
        }
        if (courseDetail.CanProvideFeedback)
        {
            _OptionsLayout.Add(_Feedback);
        }


        // The separator is always the last entry, so it also appears when none of the option
        // buttons qualify.
        _OptionsLayout.Add(UIUtils.HorizontalLine().Margin(new Thickness(4, 4, 4, 0)));

        _EverythingElseLayout.Clear();
        _EverythingElseLayout.Add(_DescriptionHeader);
        _EverythingElseLayout.Add(_Description);
        _EverythingElseLayout.Add(Header(LangService["Related Courses"]));
        // Each related course gets a new card bound to that course object. An empty list leaves
        // only the "Related Courses" header.
        foreach (var relatedCourse in courseDetail.RelatedCourses)
        {
            var relatedCourseView = new RelatedTrainingView();
            relatedCourseView.BindingContext = relatedCourse;
            relatedCourseView.SetBinding(RelatedTrainingView.TitleProperty, "Title");
            relatedCourseView.SetBinding(RelatedTrainingView.DescriptionProperty, "Description");
            relatedCourseView.SetBinding(RelatedTrainingView.IconProperty, "BannerImageUrl");
            relatedCourseView.Clicked += GoToRelatedCourse;
            // With exactly one related course, its card opens expanded; with two or more, all
            // cards keep their default state.
            if (courseDetail.RelatedCourses.Count == 1)
            {
                relatedCourseView.IsExpanded = true;
            }
            _EverythingElseLayout.Add(relatedCourseView.Margin(new Thickness(0, 0, 0, 8)));
        }

        _EverythingElseLayout.Add(Header(LangService["Participants"]));
        var participantScroll = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal
        };
        var participantLayout = new HorizontalStackLayout
        {
            Spacing = 8
        };
        // At most three participant views are built. With 2 participants the loop adds 2 views and
        // no extra button. With 5 participants it adds the first 3, and the check below appends
        // the "View More" button.
        for (int i = 0; i < 3; i++)
        {
            if (i < courseDetail.Participants.Count)
            {
                var participantView = new ParticipantView();
                participantView.BindingContext = courseDetail.Participants[i];
                participantView.SetBinding(ParticipantView.FirstNameProperty, "FirstName");
                participantView.SetBinding(ParticipantView.LastNameProperty, "LastName");
                participantView.SetBinding(ParticipantView.CompanyProperty, "Company");
                participantView.SetBinding(ParticipantView.ProfileImageProperty, "ProfileUrl");
                participantView.Clicked += ParticipantClicked;

                participantLayout.Add(participantView);
            }
        }
        if (courseDetail.Participants.Count > 3)
            participantLayout.Add(_UserSearch);

        participantScroll.Content = participantLayout;
        _EverythingElseLayout.Add(participantScroll);
    }

    /// <summary>
    /// Section header shared by the related-course and participant sections. The top padding
    /// separates each section from the content above it.
    /// </summary>
    Label Header(string text)
    {
        return new Label
        {
            Text = text,
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            Padding = new Thickness(0, 12, 0, 0)
        };
    }


    private void GoBack(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// The chevron icon follows the expander state: up when open, down when closed.
    /// </summary>
    private void ToggleOptions(object sender, EventArgs e)
    {
        _Options.IsExpanded = !_Options.IsExpanded;
        _ToggleOptions.Icon = _Options.IsExpanded == true ? IconSet.fas_Chevron_Up : IconSet.fas_Chevron_Down;
    }

    private void PlayVideo(object sender, EventArgs e)
    {
        GoPreviewVideo();
    }

    /// <summary>
    /// Any change to landscape orientation while this page is showing opens the video, the same as
    /// tapping the video button.
    /// </summary>
    private void DisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            GoPreviewVideo();
        }
    }

    /// <summary>
    /// Reads the view model's CourseDetails property rather than the result SetupUI received. It
    /// does nothing when that property is null or the URL is empty.
    /// </summary>
    void GoPreviewVideo()
    {
        if (_ViewModel.CourseDetails == null)
            return;

        var url = _ViewModel.CourseDetails.VideoUrl;
        if (!string.IsNullOrEmpty(url))
        {
            Navigation.PushAsync(PageFactory.ViewVideo(url));
        }
    }

    /// <summary>
    /// Navigates only when the tapped card's binding context is a CourseDetail. The new page is
    /// built from that course's Id and pushed on top of this one.
    /// </summary>
    private void GoToRelatedCourse(object sender, EventArgs e)
    {
        if (sender is RelatedTrainingView relatedTrainingView)
        {
            if (relatedTrainingView.BindingContext is CourseDetail courseDetail)
            {
                Navigation.PushAsync(PageFactory.CourseDetail(courseDetail.Id));
            }
        }
    }

    private void ParticipantClicked(object? sender, EventArgs e)
    {
        if (sender is ParticipantView participant)
        {
            if (participant.BindingContext is CourseParticipant participantModel)
            {
            }
        }
    }

    private void UserSearch(object? sender, EventArgs e)
    {
    }
}
