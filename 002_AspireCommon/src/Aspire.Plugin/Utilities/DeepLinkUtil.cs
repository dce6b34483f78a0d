using System.Text.RegularExpressions;
using Aspire.Common.Utilities;

namespace Aspire.Plugin.Utilities;

/// <summary>
/// Tells what a deep link opens, from its path and query (SessionService.CurrentDeepLinkQuery). The patterns are
/// those of MainActivity's intent filters; the parts are those NavUtils.ServeAuthDeepLink reads.
/// </summary>
public static class DeepLinkUtil
{
    /// <summary>
    /// Drops the query string and fragment. Null reads as empty, and an empty path fails every
    /// check below.
    /// </summary>
    static string PathOf(string query) => (query ?? "").Split('?', '#')[0];

    static bool Matches(string query, params string[] patterns)
    {
        var path = PathOf(query);
        return patterns.Any(pattern => Regex.IsMatch(path, "^" + pattern + "$"));
    }

    /// <summary>/Course/{key}/{id}: the course id is the first or second number.</summary>
    public static bool isCourseDeepLink(string query) => Matches(query, "/Course/.*");

    /// <summary>/l-{id}</summary>
    public static bool isLearningPlanDeepLink(string query) => PathOf(query).StartsWith("/l-", StringComparison.Ordinal);

    /// <summary>/e-{id}</summary>
    public static bool isEventDeepLink(string query) => PathOf(query).StartsWith("/e-", StringComparison.Ordinal);

    /// <summary>/resource/{id} or /{locationId}/{targetId}/resource</summary>
    public static bool isResourceDeepLink(string query) => Matches(query, "/resource/.*", "/.*/.*/resource");

    /// <summary>/survey/{id}, /Survey/{id} or /{id}/survey</summary>
    public static bool isSurvey(string query) => Matches(query, "/survey/.*", "/Survey/.*", "/.*/survey");

    /// <summary>/{key}/survey/{key}: a shared survey, opened by its full address without signing in.</summary>
    public static bool isAnonymousSurvey(string query) => Matches(query, "/.*/survey/.*");

    /// <summary>/{id}/eSign</summary>
    public static bool isESign(string query) => Matches(query, "/.*/eSign");

    /// <summary>/content2/course/aspirecatalog/…</summary>
    public static bool isAspireCatalogLink(string query) => Matches(query, "/content2/course/aspirecatalog/.*");

    /// <summary>/mr/{profilepicture…}: a photo for a desktop page.</summary>
    public static bool isPhotoResponse(string query) => Matches(query, "/mr/.*") && StringUtils.GetUploadMethodFrom(PathOf(query)) == "profilepicture";

    /// <summary>/mr/{profilegreetingvideo…|coursevideoresponse…|learningplanvideoresponse…}: a video for a desktop page.</summary>
    public static bool isVideoResponse(string query) => Matches(query, "/mr/.*") && !isPhotoResponse(query) && StringUtils.GetUploadMethodFrom(PathOf(query)) != "";

    /// <summary>
    /// isVideoResponse excludes photos, so a link is never counted as both. Audio is whatever /mr/
    /// link is left over.
    /// </summary>
    public static bool isVideoPhotoResponse(string query) => isPhotoResponse(query) || isVideoResponse(query);

    /// <summary>/mr/{token}, any other media-record link: an audio recording for a desktop page.</summary>
    public static bool isAudioRecording(string query) => Matches(query, "/mr/.*") && !isVideoPhotoResponse(query);
}
