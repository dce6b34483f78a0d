/*
 * Holds the route strings for every remote call this app makes. BaseURL is filled with the current
 * client domain through String.Format, and relative routes such as WebViewRedirect and
 * UploadFileAngular are then appended to it directly. The other routes are passed as the first
 * argument to MobileRequest.GetRequest or PostRequest. WebSocketNET and CompanyLogoUrl carry their
 * own {0} slot and are formatted separately.
 */
namespace Aspire.Common.Services.Remote;

/// <summary>
/// Every member is a const, so C# copies its value into any assembly that reads it, and changing a
/// route means rebuilding those callers too.
/// </summary>
public class APIEndpoint
{
    public const string BaseURL = "https://{0}/";
    public const string GetCourses = @"api/mytraining/courses";
    /// <summary>
    /// CourseDetailService calls this with an "id" query value and reads back a list of Course, not
    /// a single object.
    /// </summary>
    public const string GetCourseDetails = @"api/mytraining/course";
    public const string GetSurveyID = @"api/course/getSurveyId";
    public const string GetLearningPlans = @"api/mytraining/getmylearningplans";
    public const string GetLearningPlanDetails = @"api/mytraining/learningplan";
    public const string GetLPStepData = @"api/mytraining/lpStepData";
    public const string GetEvents = @"api/mytraining/geteventsbyrosterid";
    public const string GetEventDetails = @"api/mytraining/event";
    public const string GetEventsForTag = @"api/mytraining/eventsbytag";
    public const string RegisterForEvent = @"api/adminevents/AddEventAttendee";
    public const string UnregisterForEvent = @"api/adminevents/RemoveEventAttendee";
    public const string GetEventAttendeesById = @"api/adminevents/GetEventAttendeesById";
    public const string GetPDFForHTML = @"api/Common/GeneratePDF";
    public const string GetTrainingMetadata = @"api/mytraining/metadata";
    public const string GetResources = @"api/mytraining/resources";
    public const string GetResourcesById = @"api/mytraining/resource";
    public const string GetResourcesByLocId = @"api/mytraining/resourceByLoc";
    public const string GetUserProfiles = @"api/mytraining/user/details";
    public const string GetUserBasicDetail = @"api/mytraining/user/GetUserBasicDetail";
    public const string GetPendingTaskCount = @"api/mytraining/pendingTaskCount";
    public const string GetPendingTaskList = @"api/mytraining/pendingTasks";
    public const string GetUserPreferences = @"api/mytraining/user/preferences";
    public const string SaveUserPreferences = @"api/mytraining/user/savepreferences";
    public const string AngularProfile = @"api/userprofile";
    public const string AngularRoles = @"api/roles";

    /// <summary>
    /// This route starts with "/", unlike the relative routes that are appended after BaseURL.
    /// </summary>
    public const string UploadFileNET = @"/WebServices/GenericMediaRecordHandler.ashx";
    public const string UploadFileAngular = @"api/mediarecord/upload";
    public const string GetRedisData = @"api/mediarecord/tokenData";
    /// <summary>
    /// This is a complete URL with its own wss scheme and a {0} host slot, so it is formatted on
    /// its own rather than appended to BaseURL.
    /// </summary>
    public const string WebSocketNET = @"wss://{0}/WebServices/wssGenericMediaRecordMessenger.ashx";
    /// <summary>
    /// FileServices.GetRedisToken fetches a token from this route, and UploadMediaRecordingAngular
    /// sends that token as the rtok query value to UploadFileAngular.
    /// </summary>
    public const string GenerateRedisToken = @"api/mediarecord/getEncryptedMediaRecordToken";

    /// <summary>
    /// DomainService appends this after the formatted BaseURL and then adds RouteType and GenID
    /// query values.
    /// </summary>
    public const string WebViewRedirect = @"WebServices_Public/AngularAuth.ashx";
    public const string MobileLogging = @"api/course/mobilelog";
    public const string Login = @"api/mobile/login";
    public const string GetCaldanexOneUrl = @"api/mobile/GetCaldanexOneURL";
    public const string ValidateMagicLink = @"api/impersonation/mobileoclvta";
    public const string GetCourseInfoByDomain = @"api/course/getcourseinfobydomain";
    public const string SignupUniquenessCheck = @"api/signup/checkUniqueness";
    public const string SignupAddNewRoster = @"api/signup/addNewRoster";
    public const string SignupSendWelcome = @"api/signup/sendWelcome";
    public const string SignupUpdatePassword = @"api/signup/updatePassword";
    public const string SignupGetCustomUserFields = @"api/signup/customFields";
    public const string SignupUpdateCustomFields = @"api/signup/updateCustomFields";
    public const string SignupAcceptTerms = @"api/signup/acceptTerms";
    public const string SignupForgotPassword = @"api/signup/forgotpassword";
    /// <summary>
    /// The {0} sits inside the path, so this string needs its own String.Format call before use.
    /// </summary>
    public const string CompanyLogoUrl = @"/courses/course_{0}/Masterimages/logo.png";
    public const string SaveNotifDeviceToken = @"api/mobile/setUserToken";
    public const string CheckMinVersion = @"api/mobile/versionCheck";
    public const string TranscribeWAV = @"api/transcribe/wav";
    public const string GetStyles = @"api/mobile/styles";
    public const string GetMenus = @"api/mobile/menus";
    public const string GetDashboard = @"api/mobile/dashboard";
    public const string GetAnnouncementForModal = @"api/Announce/GetAnnouncementForModal";
    public const string MarkAnnouncementRead = @"api/Announce/MarkAnnouncementAsRead";
}
