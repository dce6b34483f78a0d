/*
 * Holds email and username roster IDs, both -1 by default, and a nested UniqueResult whose status
 * defaults to -1 and whose strings start empty.
 */
namespace Aspire.Common.Models;

public class UniquenessCheck
{
    public decimal EmailRosterID { get; set; } = - 1;
    public decimal UserNameRosterID { get; set; } = - 1;

    public UniqueResult UniqueResult { get; set; } = new UniqueResult();
}

    public class UniqueResult
    {
        public string strAllowDomains { get; set; } = string.Empty;
        public int intUnivStatus { get; set; } = -1;
        public string strResult { get; set; } = string.Empty;
        public string strResult_dupe { get; set; } = string.Empty;
    }
