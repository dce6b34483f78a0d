/*
 * Loads a course and its content redirect URL for a training item ID taken from navigation
 * parameters. Setting the ID starts FetchCourse, which awaits the redirect and then the course,
 * and applies both on the main thread. GotCourse is raised only when the returned item wraps a
 * Course. UploadFile uploads a picked file for a tokened media-record session and reports the
 * result to the peer over the messenger socket.
 */
using System.Text.Json;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public partial class CourseViewModel : BaseViewModel
{
    private readonly IDomainService _domainService;
    public readonly ITrainingService TrainingService;
    private readonly IFileServices _fileServices;

    [ObservableProperty] public int courseID = -1;
    [ObservableProperty] public string redirectUrl;

    public Action<Course> GotCourse;
    public string CacheRedirectUrl = string.Empty;

    public CourseViewModel(ITrainingService trainingService, IDomainService domainService, IFileServices fileServices,
        Dictionary<string, object?>? parameters)
    {
        TrainingService = trainingService;
        _domainService = domainService;
        _fileServices = fileServices;
        ApplyQueryAttributes(parameters);
    }

    public void ApplyQueryAttributes(IDictionary<string, object?>? parameters)
    {
        if (parameters.ContainsKey("kTrainingItemID") && parameters["kTrainingItemID"] != null)
        {
            // Refetches only when nothing has been loaded yet (-1) or the ID changes; passing the
            // same ID again does nothing.
            if (CourseID == -1 || CourseID != (int)parameters["kTrainingItemID"])
            {
                CourseID = (int)parameters["kTrainingItemID"];
                FetchCourse();
            }
        }
    }

    private async Task FetchCourse()
    {
        var redirectUrl = await _domainService.GetCourseContentRedirect(CourseID);
        var course = await TrainingService.GetCourseWithID(CourseID);
        // Both results are applied together on the main thread. RedirectUrl raises change
        // notification, while CacheRedirectUrl keeps a plain copy.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            RedirectUrl = redirectUrl;
            CacheRedirectUrl = redirectUrl;
            if (course != null)
            {
                var courseDetails = course.OriginalType as Course;
                if (courseDetails != null)
                {
                    GotCourse?.Invoke(courseDetails);
                }
            }
        });
    }

    public async Task<bool> UploadFile(FileResult result, string token)
    {
        var url = SessionService.CurrentClientDomain;
        var wssUrl = $"wss://{url}/WebServices/wssGenericMediaRecordMessenger.ashx";
        var querystring = wssUrl + "?token=" + token;

        // The callbacks are empty because this socket is only used to send.
        var wss = new WebSocket(querystring, (error) => { }, (message) => { });
        var info = await _fileServices.GetRedisDataFor(token);
        // genericId must be integer text. Otherwise int.Parse throws before anything is uploaded.
        var siteID = info.genericId;

        var response = await _fileServices.UploadMediaRecordingAngular(token, result.FullPath,
            StringUtils.GetUploadMethodFrom(token), int.Parse(siteID), "appMR", result.FileName);
        // On success the result is sent before the socket closes. On any other status the socket
        // closes without sending, and the method returns false.
        if (!string.IsNullOrEmpty(response.Status) && response.Status.ToLower() == "success")
        {
            var msg = JsonSerializer.Serialize(new { sender = "mobile", results = response });
            wss.SendMessage(msg);
            wss.Close();
            return true;
        }

        wss.Close();
        return false;
    }
}
