/*
 * Wraps two operations for recording sessions. One saves a coaching result to the local database
 * and returns Insert's result. The other transcribes a WAV file: it fetches a token from the file
 * service, then passes that token and the path to the coaching service.
 */
using System;
using System.Threading.Tasks;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public class VideoCoachingViewModel : ObservableObject
{
    private readonly IVideoCoachingService _VideoCoachingService;
    private readonly IFileServices _fileServices;
    
    public VideoCoachingViewModel(IVideoCoachingService videoCoachingService,
        IFileServices fileServices)
    {
        _VideoCoachingService = videoCoachingService;
        _fileServices = fileServices;
    }

    public async Task<int> InsertRecording(VideoCoachingResult result)
    {
        return await DatabaseService.Current.Insert(result);
    }

    public async Task<string> TranscriveWAVAt(string path)
    {
        // A new token is requested on every transcription; none is cached.
        var token = await _fileServices.GetRedisToken("audiotranscriptions");
        return await _VideoCoachingService.TranscribeWAV("audiotranscription", token, path);
    }
}
