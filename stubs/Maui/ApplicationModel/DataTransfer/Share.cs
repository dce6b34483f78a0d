// Stand-in for Microsoft.Maui.ApplicationModel.DataTransfer.Share, ShareFileRequest and ShareFile (MAUI
// Essentials): the shared file is handed to the person at the screen.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public class ShareFile(string fullPath)
{
    public string FullPath { get; } = fullPath;
}

public class ShareFileRequest
{
    public string? Title { get; set; }
    public ShareFile? File { get; set; }
}

public interface IShare
{
    Task RequestAsync(ShareFileRequest request);
}

public static class Share
{
    public static IShare Default { get; } = new ScreenShare();

    sealed class ScreenShare : IShare
    {
        public Task RequestAsync(ShareFileRequest request)
        {
            Screen.Tell($"Shared{(request.Title == null ? "" : " " + request.Title)}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
