/*
 * Holds per-domain settings such as course, login, SSO and SAML options, theme and colors. Most
 * numeric fields start at -1, so a field that was never filled stays different from a real 0,
 * while bitHideResetLink starts at 0.
 */
namespace Aspire.Common.Models;

public class DomainInfo
{
    /// <summary>
    /// A double, not an int, and it starts at -1 like the int fields.
    /// </summary>
    public double pkCourseID { get; set; } = -1;
    public string strCourseName { get; set; }= string.Empty;
    public int intStatus { get; set; } = -1;
    public string strEventName { get; set; }= string.Empty;
    public int bitUserNameForLogin { get; set; } = -1;
    public int bitAllowSpoofing { get; set; } = -1;
    public string strTheme { get; set; }= string.Empty;
    public int bitHideResetLink { get; set; }
    public int BitAllowSSO { get; set; } = -1;
    public int fkUnivTypeId { get; set; } = -1;
    public int intSsoproviderType { get; set; } = -1;
    public int fkLisenceTypeID { get; set; } = -1;
    public string strSamlIdPid { get; set; } = string.Empty;
    
    /// <summary>
    /// The type allows null, but the value starts as an empty string, so it is null only when null
    /// is assigned to it explicitly.
    /// </summary>
    public string? strSamlIdPLoginUrl { get; set; }= string.Empty;
    public string strBannerColor { get; set; }= string.Empty;
    public string strHighlightColor { get; set; }= string.Empty;
    }
