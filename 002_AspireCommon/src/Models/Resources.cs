namespace Aspire.Common.Models;

/// <summary>
/// Collection that holds a navigational element in the app
/// </summary>
public class AspireResource
{
    /// <summary>
    /// Gets or sets the icon URL.
    /// </summary>
    public string ResourceIconUrl { get; set; } = "";
    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    public string ResourceTitle { get; set; } = "";
    /// <summary>
    /// Gets or sets the resource identifier.
    /// </summary>
    public int ResourceID { get; set; } = -1;
    /// <summary>
    /// Gets or sets the link URL.
    /// </summary>
    public string ResourceURL { get; set; } = "";
    /// <summary>
    /// Gets or sets the resource's authentication type.
    /// </summary>
    public int AuthType { get; set; } = -1;
    /// <summary>
    /// Gets or sets the resource's sort order index.
    /// </summary>
    public int ResourceOrder { get; set; } = -1;
    /// <summary>
    /// Gets or sets the resource location's identifier.
    /// </summary>
    public int ResourceLocationID { get; set; } = -1;
}
