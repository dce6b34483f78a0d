/*
 * A page that exposes its layout Grid, the page type IStatusIndicatorManager works with.
 */
namespace Aspire.Common.Components
{
    public interface IStatusReadyPage
    {
        public Grid PageLayout { get; }
    }
}
