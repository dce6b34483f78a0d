/*
 * Sends a local WAV file path with a method name and redis token for transcription, returning a
 * string.
 */
using Aspire.Common.Models;
using Aspire.Common.ViewModels;
using System.Net.Http;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface IVideoCoachingService
    {
        Task<string> TranscribeWAV(string method, string redisToken, string wavFilePath);
    }
}
