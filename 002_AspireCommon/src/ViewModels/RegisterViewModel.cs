/*
 * Backs a self-registration flow: checks that the username and email are free and that the email
 * domain is allowed, creates the account, saves custom user field values and sends the sign-on
 * letter. Custom fields are loaded into CustomUserFields, their values read back from the controls
 * they were rendered with, checked for required entries, and posted to the service inside
 * RegisterActual, so that order of calls is needed for the values to be sent. Outcomes come back
 * as localized title and message tuples for the page to show.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;

namespace Aspire.Common.ViewModels
{
    public class RegisterViewModel : BaseViewModel
    {
        private readonly ISignupService _SignupService;
        private readonly IProfileService _ProfileService;

        /// <summary>
        /// Each field carries the control it was drawn with in MAUIControl and its collected value
        /// in strContents, which PopulateStrContentsOfCustomFields fills.
        /// </summary>
        public List<CustomUserFieldFull> CustomUserFields { get; set; } = new List<CustomUserFieldFull>();

        public RegisterViewModel(ISignupService signupService, IProfileService profileService)
        {
            _SignupService = signupService;
            _ProfileService = profileService;
        }

        public async Task<(string Title, string Message, bool Success)> UniqueCheck(string email, string username)
        {
            //Email and Username Check
            var uniquenessCheck = await _SignupService.CheckUniquenessOf(email, username);
            // A roster ID above zero means an existing record already uses the value; the checks
            // return the first failure, username before email before domain.
            if (uniquenessCheck.UserNameRosterID > 0)
            {
                return (LanguageService.Instance["Username in Use"], LanguageService.Instance["Please enter another username and try again."], false);
            }
            if (uniquenessCheck.EmailRosterID > 0)
            {
                return (LanguageService.Instance["Email in Use"], LanguageService.Instance["Please enter another email and try again."], false);
            }
            string domainEntered = email.Trim().Split("@")[1];
            string activeDomains = uniquenessCheck.UniqueResult.strAllowDomains;
            // The domain check is skipped when the license type is 13 or when no allowed domains
            // are configured; otherwise the entered domain must appear as text within the whole
            // semicolon-separated list.
            if (SessionService.LicenseType != 13 && !string.IsNullOrEmpty(activeDomains) && !activeDomains.Contains(domainEntered))
            {
                string domainMessage = LanguageService.Instance["This email domain is not allowed. Allowed domains"];
                // Semicolons are shown as commas, e.g. "corp.com;lab.org" becomes "corp.com,
                // lab.org".
                return (LanguageService.Instance["Invalid Domain"], domainMessage + " " + activeDomains.Replace(";", ", "), false);
            }
            // Success carries empty title and message strings.
            return ("", "", true);
        }

        /// <summary>
        /// Finall registration
        /// </summary>
        /// <returns>Title, Message, Register Info</returns>
        public async Task<(string Title, string message, SignupResult? Result)> RegisterActual(
            string username, string firstname, string lastname, string email)
        {
            //Go to Sign Up Service
            var response = await _SignupService.AddNewRoster(firstname, lastname, username, email, "", "", "SS", "");
            // A roster ID above zero means the account was created.
            if (response.RosterID > 0)
            {
                // When creation mail is on hold the method returns at once, so custom fields are
                // not saved and no letter is sent.
                if (response.UsrCreationMailHold) return (LanguageService.Instance["Success"], LanguageService.Instance["User was created. Wait for admin to approve request."], null);
                // Custom fields are written before the letter is sent; the list returned by the
                // service is not used here.
                await UpdateCustomFields(response.RosterID);
                var welcomeRes = await _SignupService.SendWelcomeLetter(response.RosterID, response.nhp);
                if (!welcomeRes)
                {
                    // Only this path returns the response, so the caller can retry with
                    // SendWelcomeLetter using its RosterID and nhp.
                    return (LanguageService.Instance["Error"], LanguageService.Instance["User was created, however we were unable to send sign on instructions. Try again?"], response);
                }
                else
                {
                    return (LanguageService.Instance["Success"], LanguageService.Instance["User was created. An email should arrive shortly with sign on instructions."], null);
                }
            }
            else
            {
                return (LanguageService.Instance["Error"], LanguageService.Instance["New user was not able to be created."], null);
            }
        }

        /// <summary>
        /// Retry path for the letter; unlike RegisterActual it reports the outcome as a bool.
        /// </summary>
        public async Task<(string Title, string Message, bool Success)> SendWelcomeLetter(int newRosterID, string nonHashPassword)
        {
            var welcomeRes = await _SignupService.SendWelcomeLetter(newRosterID, nonHashPassword);
            if (!welcomeRes)
            {
                return (LanguageService.Instance["Error"], LanguageService.Instance["We were unable to send sign on instructions. Try again?"], false);
            }
            else
            {
                return (LanguageService.Instance["Success"], LanguageService.Instance["An email should arrive shortly with sign on instructions."], true);
            }
        }

        public async Task<bool> ChangePassword(string newPassword)
        {
            // The password is changed for the username of the user the profile service returns,
            // not one passed in.
            var user = await _ProfileService.GetUser();
            return await _SignupService.UpdatePassword(user.UserName, newPassword);
        }

        public void PopulateStrContentsOfCustomFields()
        {
            // Every field's value is reset to "" first, so a control of the wrong type, empty
            // input or an unhandled intType leaves it empty; type 7 always yields "".
            CustomUserFields.ForEach(field =>
            {
                field.strContents = "";
                switch (field.intType)
                {
                    //Entry
                    case 1:
                        if (field.MAUIControl is StyledEntry c1 && !string.IsNullOrEmpty(c1.Text))
                        {
                            field.strContents = c1.Text;
                        }
                        break;

                    //Entry - Numeric
                    case 2:
                        if (field.MAUIControl is StyledEntry c2 && !string.IsNullOrEmpty(c2.Text))
                        {
                            field.strContents = c2.Text;
                        }
                        break;

                    //Check
                    case 3:
                        if (field.MAUIControl is CheckBox c3)
                        {
                            // A checkbox always yields "1" or "0", never empty, so a required
                            // checkbox never shows up as missing.
                            field.strContents = c3.IsChecked ? "1" : "0";
                        }
                        break;

                    //Dropdown
                    case 4:
                        if (field.MAUIControl is Picker c4 && c4.SelectedItem is not null && !string.IsNullOrEmpty(c4.SelectedItem?.ToString()))
                        {
                            field.strContents = c4.SelectedItem?.ToString() ?? "";
                        }
                        break;

                    //Dropdown - Multisellect
                    case 5:
                        if (field.MAUIControl is FlexLayout c5)
                        {
                            //Dropdown Multiselect takes the label of each checkmark it
                            //found and adds it to the strContents in the format
                            //"@#@#@#[OPTION 1 LABEL][OPTION 2 LABEL][...]"
                            foreach (var child in c5.Children)
                            {
                                // Each option row must be a horizontal stack with its label at
                                // child 0 and its checkbox at child 1; checking "Red" and "Blue"
                                // gives "@#@#@#[Red]@#@#@#[Blue]".
                                if (child is HorizontalStackLayout hstack)
                                {
                                    if (hstack.Children[0] is Label label)
                                    {
                                        if (hstack.Children[1] is CheckBox checkbox)
                                        {
                                            if (checkbox.IsChecked)
                                            {
                                                field.strContents += "@#@#@#" + "[" + label.Text + "]";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    //Dropdown w/ Radios
                    case 6:
                        if (field.MAUIControl is FlexLayout c6)
                        {
                            // The stored text is the radio's Value, not its label, and if several
                            // are checked the last one in child order wins.
                            foreach (var child in c6.Children)
                            {
                                if (child is RadioButton rb)
                                {
                                    if (rb.IsChecked)
                                    {
                                        field.strContents = rb.Value?.ToString() ?? "";
                                    }
                                }
                            }
                        }
                        break;

                    //Radio List
                    case 7:
                        break;

                    //Hidden
                    case 8:
                        // Hidden fields are still read from a StyledEntry, the same way as type 1.
                        if (field.MAUIControl is StyledEntry c8 && !string.IsNullOrEmpty(c8.Text))
                        {
                            field.strContents = c8.Text;
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Reads strContents, so PopulateStrContentsOfCustomFields must run first; a required
        /// "Badge" left empty adds "Badge " plus the localized word and a newline, and an empty
        /// result means every required field has a value.
        /// </summary>
        public string GetRequiredCustomFieldMessage()
        {
            string output = string.Empty;
            foreach (var field in CustomUserFields)
            {
                if (field.bitIsRequired)
                {
                    if (string.IsNullOrEmpty(field.strContents))
                    {
                        output += field.strName + " " + LangService["Required"] + "\n";
                    }
                }
            }
            return output;
        }

        public async Task GetCustomFields()
        {
            // Cleared first so a reload replaces the fields rather than appending to them.
            CustomUserFields.Clear();
            var resFields = await _SignupService.GetCustomUserFields(SessionService.PKCourseID, 4, 0);
            CustomUserFields.AddRange(resFields);
        }

        public async Task<List<string>> UpdateCustomFields(int rosterID)
        {
            // Sends the whole field list with the given roster ID and returns the string list the
            // service gives back.
            return await _SignupService.UpdateCustomFields(new UpdateCustFieldsRequest
            {
                RosterID = rosterID,
                FieldsBeingUpdated = CustomUserFields
            });
        }
    }
}
