/*
 * Signup and account recovery calls that check uniqueness, add rosters, send welcome letters,
 * update passwords and custom fields, and reset forgotten passwords.
 */
using Aspire.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    /// <summary>
    /// Possible outcomes of a forgotten password request, although ForgotPassword itself returns a
    /// ForgotPasswordResponse rather than this enum.
    /// </summary>
    public enum ForgotPasswordResult
    {
        AccountNotFound,
        PasswordCouldNotBeReset,
        UpdatedPasswordEmailSent,
        UpdatedPasswordEmailFailedToSend,
        ServerFailure
    }

    public  interface ISignupService
    {
         Task<UniquenessCheck> CheckUniquenessOf(string email, string username);
         /// <summary>
         /// Only the first four names are required, state defaults to "SS", and password, city and
         /// phone default to empty.
         /// </summary>
         Task<SignupResult> AddNewRoster(string firstName, string lastName, string username, string email, string password = "", string city = "", string state = "SS", string phone = "");
         Task<bool> SendWelcomeLetter(int newRosterID, string nonHashPassword);
         Task<bool> UpdatePassword(string username, string newPassword);
        Task<List<CustomUserFieldFull>> GetCustomUserFields(int courseID, int accessType, int customFieldID);
        Task<List<string>> UpdateCustomFields(UpdateCustFieldsRequest request);
        Task<ForgotPasswordResponse> ForgotPassword(int courseID, string email);
    }
}
