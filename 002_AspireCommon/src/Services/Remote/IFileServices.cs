/*
 * Uploads a media recording together with a redis token, and reads or requests such tokens. In
 * UploadMediaRecordingAngular the optional ids default to 0 and the names to empty, while
 * GetRedisToken's genID defaults to -1.
 */
using Aspire.Common.Models;
using Microsoft.Maui.Storage;
using NLog;
using SkiaSharp;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface IFileServices
    {
        Task<MediaRecordResponse> UploadMediaRecordingAngular(string redisToken, string filePath, string method, int genericId = 0, string fileName = "", string fileNameWithExtension = "", string deleteVirtualPath = "", int genericType = 0);
        Task<MediaRecordData> GetRedisDataFor(string token);
        Task<string> GetRedisToken(string type, int genID = -1);
    }
}
