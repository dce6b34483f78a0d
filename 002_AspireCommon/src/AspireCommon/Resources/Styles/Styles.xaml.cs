using Microsoft.Maui.Controls;

namespace Aspire.Resources.Styles
{
    public partial class Styles : ResourceDictionary
    {
    }
}
