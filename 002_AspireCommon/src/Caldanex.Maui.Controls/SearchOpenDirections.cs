/*
 * Names the two sides from which a search control can open.
 */
namespace Caldanex.Maui.Controls
{
    public enum SearchOpenDirections
    {
        FromLeft,
        FromRight
    }
}
