using Aspire.Common.Models;

namespace Aspire.Common.Services.Remote
{
    public class ForgotPasswordResponse
    {
        public ForgotPasswordResult? Result { get; set; }
    }

    public class SignupService : ISignupService
    {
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
            var addResult = result ?? new SignupResult();
            return addResult;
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
            var uResult = result ?? new UniquenessCheck();
            return uResult;
        }

        public async Task<ForgotPasswordResponse> ForgotPassword(int courseID, string email)
        {
            var endpoint = "api/signup/forgotpassword";
            var parms = new Dictionary<string, string>();
            parms.Add("courseID", courseID.ToString());
            parms.Add("email", email);

            var response = await MobileRequest.GetRequest<ForgotPasswordResponse>(endpoint, parms);
            var result = response ?? new ForgotPasswordResponse();
            return result;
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
            var custList = result ?? [];
            return custList;
        }

        public async Task<bool> SendWelcomeLetter(int newRosterID, string nonHashPassword)
        {
            var body = new
            {
                courseID = SessionService.PKCourseID,
                newRosterID,
                plainPassword = nonHashPassword
            };

            var result = await MobileRequest.PostRequest<bool>("api/signup/sendWelcome", body);
            return result;
        }

        public async Task<List<string>> UpdateCustomFields(UpdateCustFieldsRequest request)
        {
            var result = await MobileRequest.PostRequest<List<string>>("api/signup/updateCustomFields", request);
            var data = result ?? [];
            return data;
        }

        public async Task<bool> UpdatePassword(string username, string newPassword)
        {
            var body = new
            {
                CourseID = SessionService.PKCourseID,
                username = username,
                newPwd = newPassword
            };

            var result = await MobileRequest.PostRequest<bool>("api/signup/updatePassword", body);
            return result;
        }
    }
}
