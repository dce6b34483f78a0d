/*
 * Carries one flag, IsExpanded, as event data; default false.
 */
namespace Caldanex.Maui.Controls
{
    public class SearchBarExpandedEventArgs : EventArgs
    {
        public bool IsExpanded { get; set; }
    }
}
