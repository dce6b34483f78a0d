/*
 * Categories of training item, with Unknown as the last implicit member, 4.
 */
namespace Aspire.Common.Models
{
    public enum TrainingType
    {
        Event,
        LearningPlan,
        Course,
        Catalog,
        Unknown
    }
}
