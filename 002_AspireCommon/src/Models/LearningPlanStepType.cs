/*
 * Step kinds carry explicit, gapped values, so casting an unlisted number such as 2 gives an
 * unnamed value.
 */
namespace Aspire.Common.Models
{
    public enum LearningPlanStepType
    {
        Header = 0,
        Course = 1,
        Event = 3,
        Test = 4,
        Sign = 5,
        Survey = 7,
        LearningPlan = 8,
        Reference = 10,
        VideoResponse = 15
    }
}
