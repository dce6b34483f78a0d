/*
 * Holds a minimum version and build string, and a flag saying whether to check them.
 */
namespace Aspire.Common.Models;

public class MinVersion
{
    public bool check { get; set; }

    public string minversion { get; set; } = string.Empty;
    public string minbuild { get; set; } = string.Empty;
}
