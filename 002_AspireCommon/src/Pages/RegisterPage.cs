/*
 * Builds a registration form with four fixed text entries and, when the page appears and no custom
 * fields are loaded yet, adds controls for the extra user fields that the view model fetches. Each
 * new control is linked to its field item through MAUIControl. Handlers attached in OnAppearing
 * and removed in OnDisappearing mark empty or malformed input as the user types. Submitting runs
 * the same checks plus the view model's custom-field check. Only when all pass does it call the
 * view model in order: a uniqueness check on email and username, then account creation, then, if
 * the user asks, a resend of the welcome letter. A shared status indicator shows a loading overlay
 * around each remote call.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Layouts;
using System;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class RegisterPage : BasePage
{
    /// <summary>
    /// Kept from the constructor so that submission and the letter resend can show and dismiss the
    /// loading overlay around each awaited view-model call.
    /// </summary>
    IStatusIndicatorManager statusIndicator;
    private readonly ScrollView _Scroll;
    private readonly Grid _ContentLayout;
    private readonly VerticalStackLayout _EntryContainer;
    private readonly StyledEntry _FirstName;
    private readonly StyledEntry _LastName;
    private readonly StyledEntry _UserName;
    private readonly StyledEntry _Email;
    private readonly FAB _registerButton;

    /// <summary>
    /// Casts on every access, so it relies on BindingContext still holding the view model set in
    /// the constructor; any other object there makes the cast throw InvalidCastException.
    /// </summary>
    RegisterViewModel _RegisterViewModel => (RegisterViewModel)BindingContext;

    /// <summary>
    /// Builds the whole control tree up front: the entries go into _EntryContainer in grid row 0
    /// and the button in row 1, and the grid sits inside the vertical scroll view that becomes the
    /// page content. Custom-field controls are appended to _EntryContainer later, so they appear
    /// below the email entry and above the button.
    /// </summary>
    public RegisterPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, RegisterViewModel registerViewModel) : base(statusIndicator, announcementService, true)
    {
        _Scroll = new()
        {
            Orientation = ScrollOrientation.Vertical
        };

        // The Star row takes the entry stack and the Auto row is sized to the button, which keeps
        // the button beneath every field, including custom ones added later.
        _ContentLayout = new()
        {
            RowDefinitions = Rows.Define(Star, Auto),
            Padding = new(8, 12, 8, 8),
        };

        _EntryContainer = new()
        {
            Spacing = 12
        };

        _FirstName = new(-1)
        {
            Placeholder = LanguageService.Instance["FirstName"],
            Keyboard = Keyboard.Plain,
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false
        };
        _LastName = new(-1)
        {
            Placeholder = LanguageService.Instance["LastName"],
            Keyboard = Keyboard.Plain,
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false
        };
        // Unlike the name entries, the username and email entries leave spell check and text
        // prediction at their defaults.
        _UserName = new(-1)
        {
            Placeholder = LanguageService.Instance["Username"],
            Keyboard = Keyboard.Email
        };
        _Email = new(-1)
        {
            Placeholder = LanguageService.Instance["Email"],
            Keyboard = Keyboard.Email
        };

        _registerButton = new()
        {
            Text = LanguageService.Instance["Register"],
            ForegroundColor = Colors.White,
            BackgroundColor = Application.Current?.Resources["CaldanexBlueAccent"] as Color,
            VerticalOptions = LayoutOptions.Center,
            ButtonType = FABType.Extended
        };
        TermsApplicablePage = false;

        // Must be set before anything reads _RegisterViewModel; FetchCustomUserFields and
        // SubmitRegistration both go through that cast.
        BindingContext = registerViewModel;
        this.statusIndicator = statusIndicator;
        NavBar.IsBackEnabled = true;
        PageTitle.Text = LanguageService.Instance["Register"];
        _EntryContainer.Add(_FirstName);
        _EntryContainer.Add(_LastName);
        _EntryContainer.Add(_UserName);
        _EntryContainer.Add(_Email);
        _ContentLayout.Add(_EntryContainer.Row(0));
        _ContentLayout.Add(_registerButton.Row(1));
        _Scroll.Content = _ContentLayout;
        Page.Content = _Scroll;
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // FetchCustomUserFields is async void, so OnAppearing goes on to attach the handlers
        // without waiting for the custom fields to load.
        FetchCustomUserFields();
        // Handlers are attached here and detached in OnDisappearing, so showing the page again
        // never stacks duplicate subscriptions; each subscription here must keep a matching
        // removal below.
        _UserName.TextChanged += UsernameChange;
        _FirstName.TextChanged += FirstNameChange;
        _LastName.TextChanged += LastNameChange;
        _Email.TextChanged += EmailChange;

        _registerButton.Clicked += SubmitRegistration;
    }
    protected override void OnDisappearing()
    {
        _UserName.TextChanged -= UsernameChange;
        _FirstName.TextChanged -= FirstNameChange;
        _LastName.TextChanged -= LastNameChange;
        _Email.TextChanged -= EmailChange;

        _registerButton.Clicked -= SubmitRegistration;
        base.OnDisappearing();
    }

    void FirstNameChange(object sender, TextChangedEventArgs e)
        => CheckStatus(_FirstName, e);

    void LastNameChange(object sender, TextChangedEventArgs e)
        => CheckStatus(_LastName, e);

    /// <summary>
    /// CheckStatus runs first and sets Required or clears the status. For non-empty text that
    /// IsValidEmail rejects, that cleared status is then replaced by the envelope icon with the Not
    /// Valid message.
    /// </summary>
    void EmailChange(object sender, TextChangedEventArgs e)
    {
        CheckStatus(_Email, e);
        if (!string.IsNullOrEmpty(e.NewTextValue) && !Utilities.StringUtils.IsValidEmail(e.NewTextValue))
            _Email.SetStatus(IconSet.fas_Envelope, LanguageService.Instance["Not Valid"], Colors.Red);
    }

    void UsernameChange(object sender, TextChangedEventArgs e)
        => CheckStatus(_UserName, e);
    /// <summary>
    /// Shared by all four entry handlers. Empty or null new text shows the red Required status, and
    /// any other text clears whatever status the entry had, including an earlier Not Valid mark.
    /// </summary>
    void CheckStatus(StyledEntry sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.NewTextValue))
            sender.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);
        else
            sender.ResetStatus();
    }

    async void SubmitRegistration(object sender, EventArgs e)
    {
        // Copies each custom control's current value into its field's string contents before the
        // required-field message is built, so the check sees what is on screen now.
        _RegisterViewModel.PopulateStrContentsOfCustomFields();
        var customVallidationResult = _RegisterViewModel.GetRequiredCustomFieldMessage();

        var userNameIsValid = !string.IsNullOrEmpty(_UserName.Text);
        var firstNameIsValid = !string.IsNullOrEmpty(_FirstName.Text);
        var lastNameIsValid = !string.IsNullOrEmpty(_LastName.Text);
        var emailAddressIsPresent = !string.IsNullOrEmpty(_Email.Text);
        // Coalesces null to an empty string so IsValidEmail always receives a string.
        var emailAddressValid = Utilities.StringUtils.IsValidEmail(_Email.Text ?? "");

        var customRequirementIsMet = string.IsNullOrEmpty(customVallidationResult);

        // Every check runs before the combined test below, so all failing entries are marked in
        // one pass instead of one per tap.
        if (!userNameIsValid)
            _UserName.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);

        if (!firstNameIsValid)
            _FirstName.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);

        if (!lastNameIsValid)
            _LastName.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);

        if (!emailAddressIsPresent)
            _Email.SetStatus(IconSet.fas_Info, LanguageService.Instance["Required"], Colors.Red);

        if (!emailAddressValid)
            _Email.SetStatus(IconSet.fas_Envelope, LanguageService.Instance["Not Valid"], Colors.Red);

        if (!customRequirementIsMet)
            DisplayAlert(LangService["Required"], customVallidationResult, LangService["OK"]);

        // Any failure stops the submission here. Scrolling to the top without animation brings the
        // fixed entries, where the marks appear, back into view.
        if (!userNameIsValid || !firstNameIsValid || !lastNameIsValid || !emailAddressIsPresent || !emailAddressValid || !customRequirementIsMet)
        {
            _ = _Scroll.ScrollToAsync(0, 0, false);
            return;
        }

        // Email and username must pass the uniqueness check before any account is created; a
        // failed check shows the returned title and message and ends the submission.
        statusIndicator.ShowLoadingWithStatus(new(this), LanguageService.Instance["Loading"]);
        var result = await _RegisterViewModel.UniqueCheck(_Email.Text ?? string.Empty, _UserName.Text ?? string.Empty);
        statusIndicator.Dismiss();

        if (!result.Success)
        {
            await DisplayAlert(result.Title, result.Message, LanguageService.Instance["OK"]);
            return;
        }

        statusIndicator.ShowLoadingWithStatus(new(this), LanguageService.Instance["Loading"]);
        var signUpResult = await _RegisterViewModel.RegisterActual(_UserName.Text ?? string.Empty, _FirstName.Text ?? string.Empty, _LastName.Text ?? string.Empty, _Email.Text ?? string.Empty);
        statusIndicator.Dismiss();

        // A null Result shows the outcome and sends the sign-in-expired message. A non-null Result
        // offers Try Again, which passes it on to resend the welcome letter, while Dismiss ends
        // the flow with no message sent.
        if (signUpResult.Result is null)
        {
            await DisplayAlert(signUpResult.Title, signUpResult.message, LanguageService.Instance["OK"]);
            AppMessagingService.Send("", "sign-in-expired", "sign-in-expired");
        }
        else if (await DisplayAlert(signUpResult.Title, signUpResult.message, LanguageService.Instance["Try Again"], LanguageService.Instance["Dismiss"]))
        {
            TrySendingLetterAgain(signUpResult.Result);
        }
    }
    /// <summary>
    /// Resends the welcome letter using the RosterID and nhp from the signup result. If the resend
    /// fails and the user picks Try Again, it calls itself with the same result, so the user can
    /// retry any number of times. On success it shows the message and sends the same
    /// sign-in-expired message as the null-result path.
    /// </summary>
    private async void TrySendingLetterAgain(Models.SignupResult result)
    {
        statusIndicator.ShowLoadingWithStatus(new(this), LanguageService.Instance["Loading"]);
        var tryAgainResult = await _RegisterViewModel.SendWelcomeLetter(result.RosterID, result.nhp);
        statusIndicator.Dismiss();

        if (!tryAgainResult.Success)
        {
            if (await DisplayAlert(tryAgainResult.Title, tryAgainResult.Message, LanguageService.Instance["Try Again"], LanguageService.Instance["Dismiss"]))
            {
                TrySendingLetterAgain(result);
            }
        }
        else
        {
            await DisplayAlert(tryAgainResult.Title, tryAgainResult.Message, LanguageService.Instance["OK"]);
            AppMessagingService.Send("", "sign-in-expired", "sign-in-expired");
        }
    }

    /// <summary>
    /// Loads the field definitions and builds one control per item according to intType, appending
    /// them to _EntryContainer in the order returned. Types not matched by the switch add no
    /// control, and this method sets no MAUIControl for them.
    /// </summary>
    async void FetchCustomUserFields()
    {
        if (_RegisterViewModel.CustomUserFields.Count > 0) return; // shown already, tied to their fields
        // Awaited so CustomUserFields is filled before the loop; the controls appear on screen
        // only after the call completes.
        await _RegisterViewModel.GetCustomFields();

        foreach (var item in _RegisterViewModel.CustomUserFields)
        {
            switch (item.intType)
            {
                case 1: //Text
                    // Text and number fields have no separate label, so the field name serves as
                    // the placeholder.
                    var txtField = new StyledEntry(-1) { Placeholder = item.strName };
                    item.MAUIControl = txtField;
                    _EntryContainer.Add(txtField);
                    break;
                case 2: //Longtext
                    var longtxtField = new StyledEntry(-1) { Placeholder = item.strName, IsMultiLine = true };
                    item.MAUIControl = longtxtField;
                    _EntryContainer.Add(longtxtField);
                    break;
                // MAUIControl points at the CheckBox itself rather than at the row with its label,
                // so reading it gives the checked state directly.
                case 3: //bool
                    var lblControl = new Microsoft.Maui.Controls.Label() { FontSize = 16, FontAttributes = FontAttributes.Bold, Text = item.strName, VerticalOptions = LayoutOptions.Center };
                    var boolField = new CheckBox() { VerticalOptions = LayoutOptions.Center };
                    item.MAUIControl = boolField;
                    var stackLayout = new HorizontalStackLayout()
                    {
                        Children =
                        {
                            lblControl,
                            boolField
                        },
                        Spacing = 4,
                        Margin = new Thickness(16, 0, 16, 0),
                        VerticalOptions = LayoutOptions.Center
                    };
                    _EntryContainer.Add(stackLayout);
                    break;
                case 4: //Dropdown
                    var lblDPControl = new Microsoft.Maui.Controls.Label() { FontSize = 16, FontAttributes = FontAttributes.Bold, Text = item.strName, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 4, 0) };
                    // The options come from one string split on the "@#@#@#" delimiter; for
                    // example, "Small@#@#@#Large" gives a two-item picker. A grow of 1 lets the
                    // picker take the spare space in its flex layout.
                    var DPField = new Picker() { ItemsSource = item.strSource.Split("@#@#@#"), BackgroundColor = Color.FromArgb("#F3F2F1") };
                    FlexLayout.SetGrow(DPField, 1);
                    item.MAUIControl = DPField;
                    var stackDPLayout = new FlexLayout() { Direction = FlexDirection.Column, Wrap = FlexWrap.Wrap, AlignItems = FlexAlignItems.Start };
                    stackDPLayout.Children.Add(lblDPControl);
                    stackDPLayout.Children.Add(DPField);
                    stackDPLayout.Margin = new Thickness(16, 0, 16, 0);
                    _EntryContainer.Add(stackDPLayout);
                    break;
                // Here MAUIControl is the whole FlexLayout, which holds one label-then-checkbox
                // row per option in source order, so reading the selections means walking its
                // children.
                case 5: //Checkboxes
                    var lblCBControl = new Microsoft.Maui.Controls.Label() { FontSize = 16, FontAttributes = FontAttributes.Bold, Text = item.strName, VerticalOptions = LayoutOptions.Center, MaxLines = 12 };
                    var CBField = new FlexLayout() { Direction = FlexDirection.Column, Wrap = FlexWrap.Wrap, AlignItems = FlexAlignItems.Start };
                    foreach (var checkBox in item.strSource.Split("@#@#@#"))
                    {
                        var txtControl = new Microsoft.Maui.Controls.Label() { FontSize = 16, Text = checkBox, VerticalOptions = LayoutOptions.Center };
                        var checkBoxControl = new CheckBox() { VerticalOptions = LayoutOptions.Center };
                        var internalstack = new HorizontalStackLayout()
                        {
                            Children =
                            {
                                txtControl,
                                checkBoxControl
                            },
                            Spacing = 4,
                            Margin = new Thickness(0, 0, 4, 0),
                            VerticalOptions = LayoutOptions.Center
                        };
                        CBField.Children.Add(internalstack);
                    }
                    item.MAUIControl = CBField;
                    var stackCBLayout = new VerticalStackLayout() { Spacing = 4, Children = { lblCBControl, CBField }, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(16, 0, 16, 0) };
                    _EntryContainer.Add(stackCBLayout);
                    break;
                case 6: //radio buttons
                    var lblRadControl = new Microsoft.Maui.Controls.Label() { FontSize = 16, FontAttributes = FontAttributes.Bold, Text = item.strName, VerticalOptions = LayoutOptions.Center, MaxLines = 12 };
                    var radField = new FlexLayout() { Direction = FlexDirection.Column, Wrap = FlexWrap.Wrap, AlignItems = FlexAlignItems.Start };
                    foreach (var option in item.strSource.Split("@#@#@#"))
                    {
                        // Content and Value both hold the option text, so the checked button's
                        // Value is the option string itself. All buttons share radField as their
                        // parent, which MAUI treats as one mutually exclusive group.
                        var radioButton = new RadioButton()
                        {
                            VerticalOptions = LayoutOptions.Center,
                            Content = option,
                            Value = option,
                            ControlTemplate = Microsoft.Maui.Controls.Application.Current.Resources["RadioButtonTemplate"] as ControlTemplate,
                        };
                        radField.Children.Add(radioButton);
                    }
                    item.MAUIControl = radField;
                    var stackRadLayout = new VerticalStackLayout() { Spacing = 4, Children = { lblRadControl, radField }, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(16, 0, 16, 0) };
                    _EntryContainer.Add(stackRadLayout);
                    break;
                // Number fields are a StyledEntry with a numeric keyboard, so their value is still
                // read as text.
                case 8: //Number
                    var numField = new StyledEntry(-1) { Placeholder = item.strName, Keyboard = Keyboard.Numeric };
                    item.MAUIControl = numField;
                    _EntryContainer.Add(numField);
                    break;
            }
        }
    }
}
