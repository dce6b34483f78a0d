/*
 * MediaRecordResponse holds the result of a media recording request, including a timeout and a
 * transcription. MediaRecordData carries the course, roster and generic ids, all as strings, plus
 * a type and a default media folder.
 */
namespace Aspire.Common.Models;

public class MediaRecordResponse
{
    public string Message { get; set; }= string.Empty;
    public string Status { get; set; }= string.Empty;
    public int Timeout { get; set; }
    public string AdditionalData { get; set; }= string.Empty;
    public string Transcription { get; set; }= string.Empty;

}

public class MediaRecordData
{
    public string courseId { get; set; }= string.Empty;
    public string rosterId { get; set; }= string.Empty;
    public string type { get; set; }= string.Empty;
    public string genericId { get; set; } = string.Empty;
    public string defaultMediaFolder { get; set; }= string.Empty;
}
