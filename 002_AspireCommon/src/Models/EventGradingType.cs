/*
 * Grading mode of an event, with explicit values 0 to 2 starting at NoGrading.
 */
namespace Aspire.Common.Models
{
    public enum EventGradingType
    {
        NoGrading = 0,
        ManualGrading = 1,
        AutoGrading = 2
    }
}
