
/*
 * A selectable named filter: a name and a selected flag, with no change notification.
 */
namespace Aspire.Common.Models;

public class Filter
{
    public bool IsSelected { get; set; }
    public string Name { get; set; } = string.Empty;
}
