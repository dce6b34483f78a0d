/*
 * Uploads a WAV recording as a multipart form to the transcription endpoint and returns the
 * transcribed text. A reply with no result gives an empty string, and any exception is logged and
 * also gives an empty string.
 */
using Aspire.Common.Utilities;

namespace Aspire.Common.Services.Remote
{


    public class VideoCoachingService : IVideoCoachingService
    {
        public async Task<string> TranscribeWAV(string method, string redisToken, string wavFilePath)
        {
            try
            {
                // Define the API endpoint and query parameters
                string apiUrl = $"api/transcribe/wav";

                // method and redisToken go into the query string exactly as passed; the form
                // itself carries only the file and no other fields.
                string apiParams = $"rtok={redisToken}&method={method}";

                string fullApiUrl = $"{apiUrl}?{apiParams}";

                List<string> files = new List<string>(1);
                files.Add(wavFilePath);
                var parameters = new Dictionary<string, string>();

                var transcriptionResult = await MobileRequest.PostMultiPartForm<TranscriptionResult>(fullApiUrl, files, parameters, false);
                return transcriptionResult?.Transcription ?? "";


            }
            catch (Exception ex)
            {
                AppLogger.LogError("VideoCoachingService", "TranscribeWAV", ex);
                return string.Empty;
            }
        }



    }
    internal class TranscriptionResult
    {
        public string Transcription { get; set; } = String.Empty;

    }

}
