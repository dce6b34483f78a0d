namespace Aspire.Common.Services;

/// <summary>Resource keys read through LanguageService.Instance[key].</summary>
public static class LanguageServiceTags
{
    /// <summary>
    /// Each value equals its name, so a missing resource displays that name.
    /// </summary>
    public const string ProfilePageTitle = "ProfilePageTitle";
    public const string CameraPermissions = "CameraPermissions";
    public const string AllowCameraPermissions = "AllowCameraPermissions";
    public const string Dismiss = "Dismiss";
    public const string Reference = "Reference";
}
