
/*
 * Holds a login response: a status, a message, the user data with tokens, and two follow-up flags.
 * hasAcceptedTerms defaults to true, while the strings and data, which have no initializer, stay
 * null until set.
 */
namespace Aspire.Common.Models;

public class LoginPMUserResponse
{
    public bool status { get; set; }
    public string message { get; set; }
    public PMUserData data { get; set; }
    public bool needsPasswordUpdate { get; set; }
    /// <summary>
    /// A response that never sets this value leaves it true.
    /// </summary>
    public bool hasAcceptedTerms { get; set; } = true;
}

public class PMUserData
{
    public string uname { get; set; }

    public string password { get; set; }

    public string token { get; set; }

    public string refreshtoken { get; set; }
}
