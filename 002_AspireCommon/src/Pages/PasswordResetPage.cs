/*
 * Collects a new password twice, validates it and sends it through the register view model. The
 * layout puts scrolling instructions and two password entries above a submit button. Event
 * handlers are attached on appearing and detached on disappearing. Text changes flag empty fields
 * as required. Submit checks presence, match and a minimum length of 8, then calls ChangePassword,
 * shows success and sends 'sign-in-valid' addressed by HandshakePage's name.
 */
using System;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
    public class PasswordResetPage : BasePage
    {
        private readonly RegisterViewModel _registerViewModel;
        private readonly IStatusIndicatorManager _statusIndicator;
        private readonly Grid _ContentLayout;
        private readonly Label _Instructions;
        private readonly VerticalStackLayout _EntryContainer;
        private readonly StyledEntry _NewPWD, _NewPWDConfirm;
        private readonly FAB _Submit;

        public PasswordResetPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, RegisterViewModel registerViewModel) 
            : base(statusIndicator, announcementService, true)
        {
            TermsApplicablePage = false;

            _statusIndicator = statusIndicator;
            _registerViewModel = registerViewModel;

            NavBar.IsBackEnabled = true;
            PageTitle.Text = LanguageService.Instance["Change Password"];

            // The first row holds the scrolling entries and takes the leftover space; the second
            // row fits the submit button to its own height, so the button stays at the bottom.
            _ContentLayout = new Grid
            {
                RowDefinitions = Rows.Define(
                    Star,
                    Auto),
                Padding = 8
            };
            _Instructions = new Label
            {
                Text = LanguageService.Instance["ChangePasswordInstructions"],
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            _EntryContainer = new VerticalStackLayout
            {
                Spacing = 8
            };

            _NewPWD = new StyledEntry()
            {
                Placeholder = LanguageService.Instance["New Password"],
                IsPassword = true,
            };
            _NewPWDConfirm = new StyledEntry()
            {
                Placeholder = LanguageService.Instance["Confirm Password"],
                IsPassword = true,
            };
            
            _Submit = new FAB
            {
                Text = LanguageService.Instance["Submit"],
                ForegroundColor = Colors.White,
                BackgroundColor = Application.Current?.Resources["CaldanexBlueAccent"] as Color,
                VerticalOptions = LayoutOptions.Center,
                ButtonType = FABType.Extended
            };

            _EntryContainer.Add(_Instructions);
            _EntryContainer.Add(_NewPWD);
            _EntryContainer.Add(_NewPWDConfirm);

            var scrollWrapper = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = _EntryContainer,
            }.Row(0);
            _ContentLayout.Children.Add(scrollWrapper);
            _ContentLayout.Children.Add(_Submit.Row(1));

            Page.Content = _ContentLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each subscription here has a matching removal in OnDisappearing, so returning to the
            // page does not double the handlers.
            _Submit.Clicked += SubmitPasswordChange;
            _NewPWD.TextChanged += NewPWDTextChange;
            _NewPWDConfirm.TextChanged += NewPWDConfirmTextChange;
        }

        protected override void OnDisappearing()
        {
            _Submit.Clicked -= SubmitPasswordChange;
            _NewPWD.TextChanged -= NewPWDTextChange;
            _NewPWDConfirm.TextChanged -= NewPWDConfirmTextChange;

            base.OnDisappearing();
        }

        private void NewPWDConfirmTextChange(object sender, TextChangedEventArgs e)
        {
            CheckStatus(_NewPWDConfirm, e);
        }

        private void NewPWDTextChange(object sender, TextChangedEventArgs e)
        {
            CheckStatus(_NewPWD, e);
        }

        /// <summary>
        /// Live feedback only checks for empty text; matching and length are checked on submit.
        /// </summary>
        private void CheckStatus(StyledEntry sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                sender.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);
            }
            else
            {
                sender.ResetStatus();
            }
        }

        private async void SubmitPasswordChange(object sender, EventArgs e)
        {
            var pwdPopulated = !string.IsNullOrEmpty(_NewPWD.Text);
            var pwdConfirmPopulated = !string.IsNullOrEmpty(_NewPWDConfirm.Text);

            // Each empty field is flagged, but the method stops early only when both are empty.
            if (!pwdPopulated)
            {
                _NewPWD.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);
            }

            if (!pwdConfirmPopulated)
            {
                _NewPWDConfirm.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);
            }

            if (!pwdConfirmPopulated && !pwdPopulated)
            {
                // exit early if both fields not populated, because no sense running checks on an empty string.
                return;
            }

            // When exactly one field is empty, this comparison fails and 'Must Match' replaces the
            // 'Required' status on both. For example, "abc12345" with an empty confirmation shows
            // 'Must Match' twice.
            if (_NewPWD.Text != _NewPWDConfirm.Text)
            {
                _NewPWD.SetStatus(IconSet.fas_Info, LanguageService.Instance["Must Match"], Colors.Red);
                _NewPWDConfirm.SetStatus(IconSet.fas_Info, LanguageService.Instance["Must Match"], Colors.Red);

                return;
            }

            // Length counts UTF-16 characters; a matching "abc123" has length 6 and is rejected on
            // both fields.
            if (_NewPWD.Text.Length < 8)
            {
                _NewPWD.SetStatus(IconSet.fas_Info, LanguageService.Instance["Not 8 characters long."], Colors.Red);
                _NewPWDConfirm.SetStatus(IconSet.fas_Info, LanguageService.Instance["Not 8 characters long."], Colors.Red);

                return;
            }

            // Success is shown as soon as ChangePassword completes, and the 'sign-in-valid'
            // message follows.
            _statusIndicator.ShowLoadingWithStatus(new WeakReference<Components.IStatusReadyPage>(this), LanguageService.Instance["Loading"]);
            await _registerViewModel.ChangePassword(_NewPWD.Text);
            _statusIndicator.ShowCompletedWithStatus(new WeakReference<Components.IStatusReadyPage>(this), LanguageService.Instance["Success"]);

            AppMessagingService.Send(nameof(HandshakePage), "sign-in-valid");
        }
    }
}
