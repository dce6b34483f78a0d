/*
 * Lets a user request a password-reset email by email address or username. The fields build the
 * controls up front. The constructor stacks the two instruction labels and the entry in the first
 * grid row, puts the send button in the second, and wires the events. Sending checks that the
 * entry is non-empty, then calls ISignupService.ForgotPassword with the session's course ID under
 * a loading indicator and maps the result to an alert. Typing clears any validation marker left on
 * the entry.
 */
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using CommunityToolkit.Maui.Markup;
using System;
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.Layouts;

namespace Aspire.Common.Pages
{
    public class ForgotPasswordPage : BasePage
    {
        readonly IStatusIndicatorManager _statusIndicator;
        readonly ISignupService _signupService;
        /// <summary>
        /// Row 0 takes all the height left after row 1's fixed 50 units, which keeps the send
        /// button pinned at the bottom.
        /// </summary>
        readonly Microsoft.Maui.Controls.Grid _ContentLayout = new Grid()
        {
            RowDefinitions = Rows.Define
            (
                Star,
                50
            ),
            Padding = 12
        };
        readonly Microsoft.Maui.Controls.VerticalStackLayout _InstructionsLayout = new VerticalStackLayout()
        {
            Spacing = 16
        };

        readonly StyledEntry _EmailEntry = new StyledEntry(-1)
        {
            Keyboard = Microsoft.Maui.Keyboard.Email,
            Placeholder = Services.LanguageService.Instance["Email or Username"]
        };

        /// <summary>
        /// Wraps to at most five lines within 250 units of width; longer translations are cut with
        /// an ellipsis at the end.
        /// </summary>
        readonly Microsoft.Maui.Controls.Label _ForgotPasswordText = new Microsoft.Maui.Controls.Label()
        {
            FontSize = 16,
            WidthRequest = 250,
            MinimumHeightRequest = 90,
            MaxLines = 5,
            HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
            LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation,
            Text = Services.LanguageService.Instance["No problem! We can send you an email to reset it."],
            TextColor = Utilities.ColorUtils.AppColor("TextColor")
        };

        readonly Microsoft.Maui.Controls.Label _FurtherInstruction = new Microsoft.Maui.Controls.Label()
        {
            FontSize = 16,
            WidthRequest = 250,
            MinimumHeightRequest = 60,
            MaxLines = 2,
            HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
            LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation,
            Text = Services.LanguageService.Instance["Enter your email or username below."],
            TextColor = Utilities.ColorUtils.AppColor("TextColor")
        };

        readonly CommonButton _SendEmail = new CommonButton()
        {
            Text = Services.LanguageService.Instance["Send Email"],
            ButtonType = CommonButtonType.Outlined,
            ForegroundColor = Utilities.ColorUtils.AppColor("TextColor")
        };

        /// <summary>
        /// shouldDoSpecialHideOfNav is passed straight to BasePage and defaults to true.
        /// </summary>
        public ForgotPasswordPage (IStatusIndicatorManager statusIndicator, Services.Remote.IAnnouncementService announceService, ISignupService signupService, bool shouldDoSpecialHideOfNav = true)
        : base(statusIndicator, announceService, shouldDoSpecialHideOfNav)
        {
            _statusIndicator = statusIndicator;
            _signupService = signupService;
            NavBar.IsBackEnabled = true;
            PageTitle.Text = Services.LanguageService.Instance["Forgot Password"];
            _InstructionsLayout.Children.Add(_ForgotPasswordText);
            _InstructionsLayout.Children.Add(_FurtherInstruction);
            _InstructionsLayout.Children.Add(_EmailEntry);
            _ContentLayout.Children.Add(_InstructionsLayout.Row(0));
            _ContentLayout.Children.Add(_SendEmail.Row(1));
            Page.Content = _ContentLayout;
            _EmailEntry.TextChanged += EmailChanged;
            _SendEmail.Clicked += SendEmail;
        }

        /// <summary>
        /// Clears the "Required" marker set by SendEmail as soon as the text changes.
        /// </summary>
        void EmailChanged (object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
        {
            _EmailEntry.ResetStatus();
        }

        async void SendEmail (object sender, EventArgs e)
        {
            // Only null or empty text is rejected; whitespace such as a single space is sent to
            // the service as is.
            if(string.IsNullOrEmpty(_EmailEntry.Text) == true)
            {
                _EmailEntry.SetStatus(IconSet.fas_Info, Services.LanguageService.Instance["Required"], Colors.Red);
                return;
            }
            else
            {
                // The indicator holds this page through a weak reference, so the indicator alone
                // does not keep the page alive.
                _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), Services.LanguageService.Instance["Loading"]);
                var result = await _signupService.ForgotPassword(Services.SessionService.PKCourseID, _EmailEntry.Text);

                // The loading indicator is dismissed before any alert, so no alert appears beneath
                // it.
                this._statusIndicator.Dismiss();
                switch(result.Result)
                {
                    case ForgotPasswordResult.AccountNotFound:
                        // "Account not found" is shown as a title-only alert with no message body.
                        await DisplayAlert(Services.LanguageService.Instance["Account not found."], null, Services.LanguageService.Instance["OK"]);
                        break;
                    // Three failure results share one retry message.
                    case ForgotPasswordResult.PasswordCouldNotBeReset:
                    case ForgotPasswordResult.UpdatedPasswordEmailFailedToSend:
                    case ForgotPasswordResult.ServerFailure:
                        await DisplayAlert(Services.LanguageService.Instance["Password could not be reset."], Services.LanguageService.Instance["Please try again."], Services.LanguageService.Instance["OK"]);
                        break;
                    // Only a sent email leaves the page, popping back after the user closes the
                    // alert. A result not listed here shows nothing and keeps the page open.
                    case ForgotPasswordResult.UpdatedPasswordEmailSent:
                        await DisplayAlert(Services.LanguageService.Instance["Password has been reset."], Services.LanguageService.Instance["Please check your email for further instructions."], Services.LanguageService.Instance["OK"]);
                        await Navigation.PopAsync();
                        break;
                }
            }
        }
    }
}
