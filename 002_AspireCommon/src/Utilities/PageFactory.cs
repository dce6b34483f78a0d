/*
 * Builds the app's pages, views and popups, wiring each one by hand with newly constructed
 * services, status indicator managers and view models. Each call creates its own instances, so
 * pages built by separate calls never hold the same service or view model object. Identifiers and
 * options reach several view models through a string-keyed dictionary of extra parameters, and
 * those keys must match the ones the view model reads. The methods only construct objects; pushing
 * the result onto a navigation stack is left to callers such as Presenter.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services.Device;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using Aspire.Platforms.Android.Controls;
using Microsoft.Maui.Graphics.Text;

namespace Aspire.Common.Utilities
{
    public static class PageFactory
    {
        #region TrainingPages

        /// <summary>
        /// The course id goes into the extra-parameter dictionary under the training-item key. The
        /// event, learning plan and signing builders use the same key, so each of those view models
        /// looks up its item id under one shared name.
        /// </summary>
        public static CoursePage CoursePage(int courseId)
        {
            var extraParams = new Dictionary<string, object>
            {
                { "kTrainingItemID",  courseId }
            };

            var viewModel = new CourseViewModel(new TrainingService(), new DomainService(), new FileServices(), extraParams);
            return new CoursePage(viewModel, new StatusIndicatorManager(), new AnnouncementService());
        }

        public static EventPage EventPage(int eventId)
        {
            var extraParams = new Dictionary<string, object>
            {
                { "kTrainingItemID",  eventId }
            };

            var viewModel = new EventViewModel(new TrainingService(), extraParams);
            return new EventPage(new StatusIndicatorManager(), new AnnouncementService(), viewModel);
        }

        public static LearningPlanPage LearningPlanPage(int lpId)
        {
            var extraParams = new Dictionary<string, object>
            {
                { "kTrainingItemID",  lpId }
            };

            var viewModel = new LearningPlanViewModel(new TrainingService(), new DomainService(), new FileServices(), extraParams);
            return new LearningPlanPage(new StatusIndicatorManager(), new AnnouncementService(), viewModel);
        }

        /// <summary>
        /// Both entries are always added, so with the default rosterId the view model finds the
        /// roster key present with an empty string rather than missing.
        /// </summary>
        public static SigningPage ESignPage(int esignId, string rosterId = "")
        {
                var extraParams = new Dictionary<string, object>
                {
                    { "kTrainingItemID",  esignId },
                    { "esign.rosterId",   rosterId },
                };
                var viewModel = new SigningViewModel(new DomainService(), extraParams);
                return new SigningPage(new StatusIndicatorManager(), new AnnouncementService(), viewModel);
        }

        /// <summary>
        /// Surveys and tests share one page type, and the literal mode string picks which kind is
        /// loaded; refType and refID default to 0 when the survey has no reference.
        /// </summary>
        public static LPTestPage SurveyPage(int surveyId, int refType = 0, int refID = 0)
        {
            return new LPTestPage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService(), surveyId, "survey", refType, refID);
        }

        public static ReferencePage ReferencePage(int refId)
        {
            return new ReferencePage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService(), refId);
        }

        /// <summary>
        /// Builds the same page as SurveyPage, but with the test mode string and both reference
        /// values fixed at 0.
        /// </summary>
        public static LPTestPage TestPage(int testId)
        {
            return new LPTestPage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService(), testId, "test", 0, 0);
        }

        public static TrainingSearchPage TrainingSearch(TrainingType type)
        {
            return new TrainingSearchPage(new StatusIndicatorManager(), type, new AnnouncementService());
        }

        /// <summary>
        /// The enum value is stored boxed under the training-type key, while backEnabled is handed
        /// straight to the view rather than through the dictionary.
        /// </summary>
        public static TrainingSearchView TrainingSearchView(TrainingType type, bool backEnabled = true)
        {
            var extraParams = new Dictionary<string, object>
            {
                { "kTrainingType",  type }
            };

            var viewModel = new TrainingSearchViewModel(new TrainingService(), extraParams);
            return new TrainingSearchView(new KeyboardService(), viewModel, backEnabled);
        }

        #endregion TrainingPages

        #region Catalog

        /// <summary>
        /// Here extraParams is a plain string handed to the page unchanged, not a dictionary like
        /// the training builders use, and it defaults to an empty string.
        /// </summary>
        public static CatalogPageOld Catalog(string extraParams = "")
        {
            return new CatalogPageOld(new StatusIndicatorManager(), new AnnouncementService(), extraParams);
        }

        /// <summary>
        /// backAction defaults to null (the null-forgiving operator only silences the warning) and
        /// is passed on without a fallback, unlike MediaCapture's success callback.
        /// </summary>
        public static CatalogViewOld CatalogView(bool isBackEnabled, string extraParams = "", Action backAction = null!)
        {
            return new CatalogViewOld(new StatusIndicatorManager(), new DomainService(), new TrainingService(), extraParams, isBackEnabled, backAction);
        }

        #endregion Catalog

        #region PendingTasks

        public static PendingTasksPage PendingTasks()
        {
            return new PendingTasksPage(new StatusIndicatorManager(), new AnnouncementService());
        }

        /// <summary>
        /// As with CatalogView, a null backAction reaches the view unchanged.
        /// </summary>
        public static PendingTasksView PendingTasksView(bool backEnabled = true, Action backAction = null!)
        {
            return new PendingTasksView(new PendingTasksViewModel(new PendingTasksService()), backEnabled, backAction);
        }

        #endregion PendingTasks

        #region ResourceViewer

        /// <summary>
        /// targetId defaults to 0 when the caller has no target to pass.
        /// </summary>
        public static ResourceViewerPage ResourceViewer(int resourceId, int targetId = 0)
        {
            return new ResourceViewerPage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService(), resourceId, targetId);
        }

        #endregion ResourceViewer

        #region MediaCapture

        /// <summary>
        /// The query is stored under exactly one of two keys, and spoofing adds a third entry. With
        /// neither flag set, only the non-deep-link key is used. With isDeeplinkQuery true, the
        /// deep-link key is used. With isSpoofed true and isDeeplinkQuery false, the deep-link key
        /// is used plus the spoofed-web-socket entry set to "1".
        /// </summary>
        public static VideoPhotoCapturePage MediaCapture(string query, Action success = null!, bool isSpoofed = false, bool isDeeplinkQuery = false)
        {
            var extraParams = new Dictionary<string, object>();

            // Spoofed queries are routed as deep-link queries even when isDeeplinkQuery is false.
            if(!isDeeplinkQuery && !isSpoofed)
            {
                extraParams.Add("kNonDeepLinkQuery", query);
            }
            else
            {
                extraParams.Add("kDeepLinkQuery", query);
            }

            if (isSpoofed)
            {
                extraParams.Add("kSpoofedWebSocket", "1");
            }

            var viewModel = new VideoPhotoCaptureViewModel(new FileServices(), extraParams);
            // A null success callback is replaced with an empty lambda, so the page always
            // receives an action it can invoke.
            return new VideoPhotoCapturePage(new StatusIndicatorManager(), viewModel, success ?? (() => { }));
        }

        #endregion MediaCapture

        #region VideoPreview

        public static VideoPreviewPopupPage VideoPreview(LearningPlanStep step)
        {
            return new VideoPreviewPopupPage(new StatusIndicatorManager(), new AnnouncementService(), new VideoPreviewViewModel( new FileServices(), step));
        }

        #endregion VideoPreview

        #region  Handshake

        public static HandshakePage Handshake()
        {
            // The page and its view model each receive their own DomainService instance; they are
            // separate objects.
            return new HandshakePage(new KeyboardService(), new DomainService(), new DashboardService(), new HandshakeViewModel(new DomainService()));
        }

        #endregion  Handshake

        #region Landing

        public static LandingPage Landing()
        {
            IDashboardService dashboardService = new DashboardService();
            IDomainService domainService = new DomainService();

            return new LandingPage(new StatusIndicatorManager(), new AnnouncementService(), domainService, dashboardService);
        }

        #endregion Landing

        #region Login

        public static LoginPage Login(string prefilledUsername = "")
        {
            return new LoginPage(new StatusIndicatorManager(), new AnnouncementService(), new LoginViewModel(new DashboardService()), prefilledUsername);
        }

        #endregion Login

        #region AudioRecording 
        public static AudioRecordingPage AudioRecording(string query)
        {
            // DeepLinkQuery is assigned through an object initializer, which runs after the view
            // model's constructor has finished, so the constructor itself cannot see the query.
            return new AudioRecordingPage(new AudioRecordingViewModel(new Aspire.Common.PlatformViews.Handlers.WavRecorder(), new AudioPlayer(), new FileServices(), new VideoCoachingService()) { DeepLinkQuery = query });
        }

        #endregion AudioRecording

        #region PickEvent

        public static PickEventPopupPage PickEvent(int eventTagId)
        {
            var vm = new PickEventViewModel(new TrainingService(), eventTagId);
            return new PickEventPopupPage(new StatusIndicatorManager(), vm);
        }

        #endregion PickEvent

        #region  Register

        public static RegisterPage Register()
        {
            // Registration and password reset both build a RegisterViewModel over the same two
            // service types, each call with new instances.
            return new RegisterPage(new StatusIndicatorManager(), new AnnouncementService(), new RegisterViewModel(new SignupService(), new ProfileService()));
        }

        #endregion Register

        #region PasswordReset

        public static PasswordResetPage PasswordReset()
        {
            return new PasswordResetPage(new StatusIndicatorManager(), new AnnouncementService(), new RegisterViewModel(new SignupService(), new ProfileService()));
        }

        #endregion PasswordReset

        #region Dashboard

        public static DashboardPage DashboardPage()
        {
            return new DashboardPage(new StatusIndicatorManager(), new AnnouncementService());
        }

        public static DashboardView DashboardView(Action profile)
        {
            // Profile is assigned through an object initializer after construction, so code in the
            // DashboardView constructor runs before the action is set.
            return new DashboardView(
                new DashboardViewModel(new StatusIndicatorManager(), new DashboardService(),
                                       new TrainingService(), new PendingTasksService(), new ProfileService()))
            { Profile = profile };
        }

        #endregion Dashboard

        #region Profile

        public static ProfilePage Profile()
        {
            return new ProfilePage(new StatusIndicatorManager(), new AnnouncementService());
        }

        public static ProfileView ProfileView()
        {
            return new ProfileView(new StatusIndicatorManager(),
                new ProfileViewModel(new ProfileService(), new PendingTasksService()));
        }

        #endregion Profile
 
        #region Scanner

        public static QRCodeScannerPopupPage Scanner()
        {
            return new QRCodeScannerPopupPage();
        }

        #endregion Scanner

        #region CourseDetail

        public static CourseDetailPage CourseDetail(int id)
        {
            return new CourseDetailPage(new StatusIndicatorManager(), new AnnouncementService(), new CourseDetailViewModel(new CourseDetailService(), id));
        }

        #endregion CourseDetail

        #region ViewVideo

        public static ViewVideoPage ViewVideo(string url)
        {
            return new ViewVideoPage(new StatusIndicatorManager(), new AnnouncementService(), url);
        }

        #endregion ViewVideo

        #region LookAtURL

        public static WebViewPage LookAtURL(string url)
        {
            return new WebViewPage(new StatusIndicatorManager(), new AnnouncementService(), url);
        }

        #endregion LookAtURL

        #region Announcement

        /// <summary>
        /// pkAnnouceId defaults to 0. The positional false and the named isFromModal are separate
        /// arguments, and only the latter follows the caller.
        /// </summary>
        public static AnnouncementPage Announcement(int pkAnnouceId = 0, bool isFromModal = false)
        {
            return new AnnouncementPage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService(), pkAnnouceId, false, isFromModal: isFromModal);
        }

        /// <summary>
        /// The list is passed to the popup as given, with no copy or filtering here.
        /// </summary>
        public static AnnouncementListPopupPage Announcements(List<RemoteNotification> announcements)
        {
            return new AnnouncementListPopupPage(announcements);
        }

        #endregion Announcement

        #region Terms

        public static TermsAndConditionsPage TermsPage()
        {
            // The terms, forgot-password, PDF viewer and video coaching builders all pass
            // shouldDoSpecialHideOfNav as true.
            return new TermsAndConditionsPage(new StatusIndicatorManager(), new AnnouncementService(), shouldDoSpecialHideOfNav: true);
        }

        #endregion Terms

        #region BiometricsPrompt

        public static EnableBiometricsPage BiometricsPrompt()
        {
            return new EnableBiometricsPage(new StatusIndicatorManager());
        }

        #endregion BiometricsPrompt

        #region ForgotPassword

        public static ForgotPasswordPage ForgotPassword()
        {
            return new ForgotPasswordPage(new StatusIndicatorManager(), new AnnouncementService(), new SignupService(), shouldDoSpecialHideOfNav: true);
        }

        #endregion ForgotPassword

        #region Hub

        public static MentorHubPage MentorHub()
        {
            return new MentorHubPage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService());
        }

        #endregion Hub

        #region WebPages

        /// <summary>
        /// The page constructor takes endpoint before title, the reverse of this method's parameter
        /// order. Keep the positions in sync if either signature changes.
        /// </summary>
        public static AngularAdminViewingPage AdminPage(string title, string endpoint, bool isModal = false)
        {
            return new AngularAdminViewingPage(new StatusIndicatorManager(), new TrainingService(), new AnnouncementService(), endpoint, title, 
                isModal);
        }

        /// <summary>
        /// The view always receives true in the slot after openFlyout. isFromModal and
        /// isOnDashboardInPlace come from the caller, and the latter defaults to true.
        /// </summary>
        public static AngularAdminViewingView AdminView(IStatusReadyPage parent, string title, string endpoint, Action? openFlyout = null, bool isFromModal = false, bool isOnDashboardInPlace = true)
        {
            return new AngularAdminViewingView(new StatusIndicatorManager(), new TrainingService(), parent, endpoint, title, 
                openFlyout, true, isFromModal, isOnDashboardInPlace);
        }

        /// <summary>
        /// A null is passed in the slot before isModal for every page built here.
        /// </summary>
        public static NETAdminViewingPage NetAdminPage(string title, string pageUrl, bool isModal)
        {
            return new NETAdminViewingPage(new StatusIndicatorManager(), new AnnouncementService(),new DomainService(),new TrainingService(), title, pageUrl, 
                null, isModal);
        }

        /// <summary>
        /// openFlyout is still forwarded even though the view is created with isFlyoutEnabled false
        /// and isClosable true.
        /// </summary>
        public static NETAdminViewingView NetAdminView(string title, string pageUrl, Action? openFlyout)
        {
            return new NETAdminViewingView(new StatusIndicatorManager(), new DomainService(), new TrainingService(), title, pageUrl, 
                openFlyout, isFlyoutEnabled:false, isClosable: true);
        }

        #endregion WebPages

        #region Settings

        public static SettingsPage Settings()
        {
            // The trailing true is a fixed constructor flag for every settings page built here.
            return new SettingsPage(new StatusIndicatorManager(), new AnnouncementService(), new SettingsViewModel(new ProfileService()), true);
        }

        #endregion Settings

        #region PDFViewer

        public static AngularPDFViewerPage PDFViewerPage(string pdfURL)
        {
            return new AngularPDFViewerPage(new StatusIndicatorManager(), new AnnouncementService(), pdfURL, shouldDoSpecialHideOfNav: true);
        }

        #endregion PDFViewer

        #region VideoCoaching

        /// <summary>
        /// willDisplayAsModal comes first in this constructor, before the status indicator manager,
        /// unlike the other page constructors in this class.
        /// </summary>
        public static VideoCoachingPage VideoCoaching(bool willDisplayAsModal)
        {
            return new VideoCoachingPage(willDisplayAsModal, new StatusIndicatorManager(), new AnnouncementService(),
                new VideoCoachingSettingsViewModel(), new VideoCoachingViewModel(new VideoCoachingService(), new FileServices()),
                shouldDoSpecialHideOfNav: true);
        }

        public static VideoCoachingPastRecordingsPopupPage VideoCoachingPastRecordings()
        {
            return new VideoCoachingPastRecordingsPopupPage(new VideoCoachingPastRecordingsViewModel());
        }

        #endregion VideoCoaching

        #region VideoCoachingSettings

        public static VideoCoachingSettingsPopupPage VideoCoachingSettings()
        {
            // The popup receives two independent view models, both built with no arguments.
            return new VideoCoachingSettingsPopupPage(new WrittenSpeechesViewModel(), new VideoCoachingSettingsViewModel());
        }

        #endregion VideoCoachingSettings

        #region ViewMedia

        public static ViewLocalMediaPopupPage ViewMedia(string title, string subtitle, string mediaPath)
        {
            return new ViewLocalMediaPopupPage(mediaPath, title, subtitle);
        }

        #endregion ViewMedia

        #region EditWrittenSpeech

        public static EditWrittenSpeechPopupPage EditWrittenSpeech(WrittenSpeechesViewModel viewModel, WrittenSpeech speech)
        {
            // A null viewModel is swapped for a fresh one, so edits then land in a view model the
            // caller does not hold.
            return new EditWrittenSpeechPopupPage(viewModel ?? new WrittenSpeechesViewModel(), speech, new KeyboardService());
        }

        #endregion EditWrittenSpeech

        #region PickSpeech

        /// <summary>
        /// completion is handed to the popup view, which gets its own new WrittenSpeechesViewModel.
        /// </summary>
        public static PickSpeechPopupView PickSpeech(Action<WrittenSpeech> completion)
        {
            return new PickSpeechPopupView(new WrittenSpeechesViewModel(), completion);
        }

        #endregion PickSpeech
    }
}
