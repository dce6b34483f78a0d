
/*
 * Zero, the default value, is DoesNotRequireAuth, and the other members follow as 1 and 2.
 */
namespace Aspire.Common.Models
{
    public enum AspireResourceAuthType
    {
        DoesNotRequireAuth = 0 ,
        RequiresAuth,
        ExplicitNoPass
    }
}
