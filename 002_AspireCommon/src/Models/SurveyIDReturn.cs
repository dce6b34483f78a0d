/*
 * Wraps a single integer survey id as a result object.
 */
namespace Aspire.Common.Models;

public class SurveyIDReturn
{
    public int SurveyID { get; set; }
}
