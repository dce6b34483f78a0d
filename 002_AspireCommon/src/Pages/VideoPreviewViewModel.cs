/*
 * Holds the learning-plan step for the video preview page. It derives both the playback URL and
 * the delete request from the step's currentProgress text, with every "Completed-" removed; for
 * example, "Completed-/m/a.mp4" becomes "/m/a.mp4".
 */
using Aspire.Common.Utilities;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;

namespace Aspire.Common.Pages
{
  public class VideoPreviewViewModel : BaseViewModel
  {
    private readonly IFileServices _FileServices;

    public LearningPlanStep Step;

    public VideoPreviewViewModel(IFileServices fileServices, LearningPlanStep step)
    {
      _FileServices = fileServices;

      Step = step;
    }

    public async Task<bool> DeleteVideo()
    {
      string virtualPath = Step.currentProgress.Replace("Completed-", "");
      // Gets a token for the "mediarecorddelete" action and sends that action with the path. The
      // result is true only when the response status is exactly "success".
      string token = await _FileServices.GetRedisToken("mediarecorddelete", Step.pkStepID);

      MediaRecordResponse response = await _FileServices.UploadMediaRecordingAngular(token, "", "mediarecorddelete", Step.pkStepID, "", "", virtualPath, 3);

      return response.Status == "success";
    }

    public string VideoURL()
    {
      return StringUtils.ValidateImageUrlString(Step.currentProgress.Replace("Completed-", ""));
    }
  }
}
