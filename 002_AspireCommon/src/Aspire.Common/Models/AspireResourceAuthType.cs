using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Models
{
    public enum AspireResourceAuthType
    {
        DoesNotRequireAuth = 0 ,
        RequiresAuth
    }
}
