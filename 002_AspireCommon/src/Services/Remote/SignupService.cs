/*
 * Self-registration and account-recovery calls for the course taken from SessionService.PKCourseID
 * or passed in. They cover creating a roster entry, checking email and username uniqueness,
 * resetting and changing passwords, welcome letters and custom user fields. Reads use GET with
 * URL-encoded query parameters, and writes POST JSON bodies whose property names go out exactly as
 * written. Each method maps a null reply to a new object or empty list, while bool methods get
 * false from MobileRequest on failure.
 */
using Aspire.Common.Models;

namespace Aspire.Common.Services.Remote
{
    /// <summary>
    /// Result stays null when the request fails, because ForgotPassword then falls back to a new,
    /// empty instance.
    /// </summary>
    public class ForgotPasswordResponse
    {
        public ForgotPasswordResult? Result { get; set; }
    }

    public class SignupService : ISignupService
    {
        /// <summary>
        /// Registers a new roster entry for the session's course with fixed self-registration
        /// values: rosterTypeID 1, RosterID 0 and the accessCode text. Omitted optional fields go
        /// out as empty strings, and state defaults to "SS".
        /// </summary>
        public async Task<SignupResult> AddNewRoster(
            string firstName,
            string lastName,
            string username,
            string email,
            string password = "",
            string city = "",
            string state = "SS",
            string phone = "")
        {
            var body = new
            {
                firstName,
                lastName,
                username,
                email,
                password,
                city,
                state,
                phone,
                accessCode = "via self-registration on mobile app",
                rosterTypeID = 1,
                courseID = SessionService.PKCourseID,
                RosterID = 0,
            };

            var result = await MobileRequest.PostRequest<SignupResult>("api/signup/addNewRoster", body);
            // PostRequest gives null on an exception, so a fresh SignupResult stands in.
            return result ?? new SignupResult();
        }


        public async Task<UniquenessCheck> CheckUniquenessOf(string email, string username)
        {
            var parms = new Dictionary<string, string>
            {
                { "rosterID", "0" },
                { "email", email },
                { "username", username },
                { "courseID", SessionService.PKCourseID.ToString() },
                { "incPending", "1" }
            };

            var result = await MobileRequest.GetRequest<UniquenessCheck>("api/signup/checkUniqueness", parms);
            return result ?? new UniquenessCheck();
        }

        public async Task<ForgotPasswordResponse> ForgotPassword(int courseID, string email)
        {
            var endpoint = "api/signup/forgotpassword";
            var parms = new Dictionary<string, string>();
            parms.Add("courseID", courseID.ToString());
            parms.Add("email", email);

            // The email travels in the query string of a GET request.
            var response = await MobileRequest.GetRequest<ForgotPasswordResponse>(endpoint, parms);
            return response ?? new ForgotPasswordResponse();
        }

        public async Task<List<CustomUserFieldFull>> GetCustomUserFields(int courseID, int accessType, int customFieldID)
        {
            var parms = new Dictionary<string, string>
            {
                { "courseID", courseID.ToString() },
                { "accessType", accessType.ToString() },
                { "customFieldID", customFieldID.ToString() }
            };

            var result = await MobileRequest.GetRequest<List<CustomUserFieldFull>>("api/signup/customFields", parms);
            return result ?? [];
        }

        public async Task<bool> SendWelcomeLetter(int newRosterID, string nonHashPassword)
        {
            // The password is sent unhashed in the plainPassword field.
            var body = new
            {
                courseID = SessionService.PKCourseID,
                newRosterID,
                plainPassword = nonHashPassword
            };

            return await MobileRequest.PostRequest<bool>("api/signup/sendWelcome", body);
        }

        public async Task<List<string>> UpdateCustomFields(UpdateCustFieldsRequest request)
        {
            var result = await MobileRequest.PostRequest<List<string>>("api/signup/updateCustomFields", request);
            return result ?? [];
        }

        public async Task<bool> UpdatePassword(string username, string newPassword)
        {
            // CourseID is capitalised here, unlike courseID in the other bodies, and is sent that
            // way because the serializer keeps names as written.
            var body = new
            {
                CourseID = SessionService.PKCourseID,
                username = username,
                newPwd = newPassword
            };

            return await MobileRequest.PostRequest<bool>("api/signup/updatePassword", body);
        }
    }
}
