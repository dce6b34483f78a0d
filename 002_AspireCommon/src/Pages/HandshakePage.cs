/*
 * Lets a user pick their company before sign-in, by typing an address, scanning a QR code,
 * accepting a copied link or receiving a deep link, and then sends them to the matching login
 * flow. On appearing it fades in the default logo, then tries to restore a saved company through
 * SetupCompany; only when that gives no context does it style the status bar and run the deep-link
 * and clipboard checks. Typed or linked addresses are validated by the view model, whose result
 * arrives in HandleDomainInfo and drives the submit button text, the status animation beside the
 * entry and the logo. The submit button's text doubles as state ("Submit", "Verifying", "Next")
 * and decides what a tap does. Once _SupercedeLogoChange is set, every later ChangeLogoTo call
 * returns without effect; SetupCompany clears it at its start.
 */
using System.Text.RegularExpressions;
using Plugin.Fingerprint;

using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;

using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using SkiaSharp.Extended.UI.Controls;
using Aspire.Plugin.Models;
using Aspire.Plugin.Services;
using Aspire.Common.PlatformViews;
using Aspire.Common.Models;
using Aspire.Common.Services.Device;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Graphics;

namespace Aspire.Common.Pages;


public class HandshakePage : ContentPage, IStatusReadyPage
{
    // Data
    private readonly HandshakeViewModel _ViewModel;
    private readonly IDomainService _DomainService;
    private readonly IKeyboardService _KBService;
    private readonly IDashboardService _DashService;

    // Layout
    public Grid PageLayout { get; set; }
    
    /// <summary>
    /// Logo currently shown in row 0 of PageLayout; ChangeLogoTo fades it out, removes it and
    /// replaces it with a new one.
    /// </summary>
    Border _CompanyLogo;
    Border _UserInteractionSection;
    VerticalStackLayout _UserInteractionLayout;
    Label _Instructions;
    /// <summary>
    /// Two columns: the entry spans both until a 50-wide status animation takes column 1.
    /// </summary>
    readonly Grid _EntryLayout;
    readonly StyledEntry _ClientUrlEntry;

    readonly CommonButton _Submit;
    readonly CommonButton _QR;
    readonly CommonButton _Help;

    /// <summary>
    /// Created once and pushed modally each time the QR button is tapped.
    /// </summary>
    readonly QRCodeScannerPopupPage _Scanner;
    
    /// <summary>
    /// Holds the looping loading animation; added to the bottom of row 0 while shown.
    /// </summary>
    Border _LoadingContainer;
    SKLottieView _LoadingLottie;

    /// <summary>
    /// Clipboard prompt card, kept out of the layout until DeepLinksChecks overlays it on the page.
    /// </summary>
    View _AcceptCopyFromClipBoard;

    /// <summary>
    /// Set by SetupCompany when no usable saved company exists; HandleDomainInfo and the clipboard
    /// accept path read it to slide the entry panel up once, then clear it.
    /// </summary>
    bool _ShouldSlideUpClientUrlEntry = false;
    bool _SupercedeLogoChange = false;

    public HandshakePage(IKeyboardService kbService, IDomainService domainService, IDashboardService dashService, HandshakeViewModel viewModel)
    {
        // Styling
        BackgroundColor = Colors.Black;

        // Data
        _ViewModel = viewModel;
        _DomainService = domainService;
        _DashService = dashService;
        _KBService = kbService;

        // Layout
        _Instructions = new Label
        {
            Text = LanguageService.Instance["Enter your company's Aspire address"],
            FontSize = 16,
            HorizontalTextAlignment = TextAlignment.Center
        };
        _Instructions.SetDynamicResource(Label.TextColorProperty, "TextColor");

        _ClientUrlEntry = new StyledEntry
        {
            Placeholder = LanguageService.Instance["Company address"],
            Keyboard = Keyboard.Url,
            IsTextPredictionEnabled = false,
            IsSpellCheckEnabled = false
        };
        // Every edit can start an automatic validation in ClientUrlChanged.
        _ClientUrlEntry.TextChanged += ClientUrlChanged;
        // A hard reset of the entry clears the held company and restores the default logo.
        _ClientUrlEntry.TextHardReset += ClientUrlHardReset;

        _EntryLayout = new Grid
        {
            ColumnDefinitions = Columns.Define(Star, 50),
            Children = { _ClientUrlEntry.Column(0).ColumnSpan(2) }
        };

        // Its text is compared against localized strings in SubmitClicked to decide the action, so
        // any change to these labels must be made there too.
        _Submit = new CommonButton { ButtonType = CommonButtonType.Filled, Text = LanguageService.Instance["Submit"].ToString() };
        _Submit.Clicked += SubmitClicked;

        _QR = new CommonButton { ButtonType = CommonButtonType.Outlined, Icon = IconSet.fas_Camera, Text = LanguageService.Instance["Scan QR Code"] };
        _QR.Clicked += ScanQRCode;

        _Help = new CommonButton { ButtonType = CommonButtonType.Outlined, Icon = IconSet.fas_Question };
        _Help.Clicked += HelpButtonClicked;

        _Scanner = PageFactory.Scanner();
        _Scanner.Instructions = LanguageService.Instance["Scan your company's QR code"];
        _Scanner.ScannedCode += ScannedCode;

        _UserInteractionLayout = new VerticalStackLayout
        {
            Spacing = 16,
            Children =
            {
                _Instructions,
                _EntryLayout,
                _Submit,
                new HorizontalStackLayout { Spacing = 16, Children = { _QR, _Help } }.CenterHorizontal()
            }
        };

        _UserInteractionSection = new Border
        {
            Padding = new Thickness(24, 24, 24, 40),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(24, 24, 0, 0) },
            Content = _UserInteractionLayout
        };
        _UserInteractionSection.SetDynamicResource(BackgroundColorProperty, "PageColor");

        _LoadingContainer = new Border
        {
            StrokeThickness = 0,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0, 0, 0, 24)
        };

        // The card is built here but only added to PageLayout by DeepLinksChecks.
        var acceptCopy = new CommonButton { ButtonType = CommonButtonType.Filled, Text = LanguageService.Instance["Use copied link"] };
        acceptCopy.Clicked += (s, e) => Clipboard_AcceptCopyFromClipBoard();
        var declineCopy = new CommonButton { ButtonType = CommonButtonType.Text, Text = LanguageService.Instance["Enter manually"] };
        declineCopy.Clicked += (s, e) => Clipboard_DeclineCopyFromClipBoard();
        var copyQuestion = new Label
        {
            Text = LanguageService.Instance["Use the company link you copied?"],
            FontSize = 16,
            HorizontalTextAlignment = TextAlignment.Center
        };
        copyQuestion.SetDynamicResource(Label.TextColorProperty, "TextColor");
        var copyCard = new Border
        {
            Padding = 24,
            StrokeShape = new RoundRectangle { CornerRadius = 16 },
            Content = new VerticalStackLayout { Spacing = 16, Children = { copyQuestion, acceptCopy, declineCopy } }
        };
        copyCard.SetDynamicResource(BackgroundColorProperty, "PageColor");
        _AcceptCopyFromClipBoard = copyCard;

        // Row 0 (Star) hosts the logo, the loading indicator and the clipboard card; row 1 (Auto)
        // holds the entry panel, sized to its content.
        PageLayout = new Grid
        {
            RowDefinitions = Rows.Define(Star, Auto),
            Children = { _UserInteractionSection.Row(1) }
        };
        Content = PageLayout;
    }

    /// <summary>
    /// Detaches the submit, entry, QR and scanner handlers attached in the constructor.
    /// </summary>
    ~HandshakePage()
    {
        _Submit.Clicked -= SubmitClicked;
        _ClientUrlEntry.TextChanged -= ClientUrlChanged;
        _ClientUrlEntry.TextHardReset -= ClientUrlHardReset;
        _QR.Clicked -= ScanQRCode;
        _Scanner.ScannedCode -= ScannedCode;
    }

    // Overrides
    
    protected override void OnAppearing()
    { 
        base.OnAppearing();

        // Turns off the iOS safe area so the layout reaches the screen edges; on iOS the keyboard
        // gap is handled by KeyboardHeightChanged instead.
        On<iOS>().UseSafeArea(false);

        // Prepare here and End in OnDisappearing are paired, as are the handler subscriptions, so
        // reappearing does not stack duplicate handlers.
        _KBService.Prepare();
        _KBService.KeyboardHeightDidChange += KeyboardHeightChanged;
        
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChanged;
        
        // The panel starts invisible and borderless; ShowSlideUpClientUrlEntry later fades and
        // slides it in.
        _UserInteractionSection.StrokeThickness = 0;
        _UserInteractionSection.Opacity = 0.0;
        
        // Messages may arrive off the UI thread, and GotInternalMessage edits views, so each one
        // is marshaled to the main thread.
        AppMessagingService.Register(this, (r, message) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                GotInternalMessage(message.Value);
            });
        });

        // The completion runs only after the default logo has faded in, so the restore attempt
        // starts from a visible default state.
        ChangeLogoTo("white_horizontal_aspire.png", completion: async () => {
            // Asks the Android window to resize for the soft keyboard, so the panel stays above it
            // without the iOS margin logic.
            Platform.CurrentActivity.Window.SetSoftInputMode(global::Android.Views.SoftInput.AdjustResize);
 
            var gotCtx = await SetupCompany();
            // No restored company: fall back to the status bar style and the deep-link and
            // clipboard checks.
            if (!gotCtx)
            {
                MainThread.BeginInvokeOnMainThread(SetStatusBarStyle);
            
                MainThread.BeginInvokeOnMainThread(DeepLinksChecks);
            }
          
        }, isLocal: true);
        
    }

    protected override void OnDisappearing()
    {
        _KBService.End();
        _KBService.KeyboardHeightDidChange -= KeyboardHeightChanged;
        
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
        
        AppMessagingService.Unregister(this);
        
        base.OnDisappearing();
    }

    /// <summary>
    /// Clearing first leaves a single status bar behavior on the page; the awaited zero delay moves
    /// the Add into a later continuation.
    /// </summary>
    private async void SetStatusBarStyle()
    {
        Behaviors.Clear();
        //This is a stupid work around
        await Task.Delay(0);
        
        Behaviors.Add(UIUtils.DetermineStatusBarBehavior(Color.FromArgb("#0072CE")));
    }
    
    /// <summary>
    /// Only iOS reacts here; Android relies on the resize mode set in OnAppearing.
    /// </summary>
    void KeyboardHeightChanged(object? sender, KeyboardServiceEventArgs e)
    {
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            if (e.OverlapDistance > 0)
            {
                // The bottom margin never falls below 275 while the keyboard overlaps: a 200-high
                // keyboard gives 75 + 200 = 275, while a 300-high one gives -25, clamped to 0, so
                // 300.
                var negativeFactor = 275 - e.KeyboardHeight;

                if (negativeFactor < 0) negativeFactor = 0;

                PageLayout.Margin = new Thickness(0, 0, 0, e.KeyboardHeight + negativeFactor);
            }
            else
            {
                PageLayout.Margin = 0;
            }
        }
    }

    /// <summary>
    /// Repaints the gradient whenever the display metrics change, such as on rotation.
    /// </summary>
    void DisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        ApplyLinearGradient();
    }

    void HelpClicked()
    {
        AspireServices.OpenCaldanexHelp(this, new CaldanexHelpOptions()
        {
            ContextKeyword = "https://yh.portal.example/MobileHandshakePage",
            Token = "YOUR_HELP_TOKEN",
            ClientPin = "",
            SelectorCheckResult = ",-104500"
        });
    }

    void ScanQRCode(object sender, EventArgs e)
    {
        // Not awaited; the scan result comes back through the ScannedCode event.
        Navigation.PushModalAsync(_Scanner);
    }
    
    void ScannedCode(object? sender, QRScanEventArgs e)
    {
        try
        { 
            // An empty scan is ignored and leaves the current state untouched.
            if(string.IsNullOrEmpty(e.ScannedContent)) return;

            // Marks that a valid result should go straight on to login once HandleDomainInfo
            // confirms the company.
            _ViewModel.ShouldNavOnSuccess = true;
            
            _ViewModel.DeepLinkURL = e.ScannedContent;
        }
        catch(Exception ex)
        {
            AppLogger.LogError("HandshakePage", nameof(ScannedCode), ex);
        }
    }

    void SubmitClicked(object? sender, EventArgs e)
    {
        // Taps are ignored while a validation is showing "Verifying" or while the entry is empty.
        var isVerify = _Submit.Text == LanguageService.Instance["Verifying"].ToString() || string.IsNullOrEmpty(_ClientUrlEntry.Text);

        if (isVerify) return;

        // The two branches are separate ifs; the "Next" branch leaves the text unchanged, so the
        // "Submit" branch cannot also run on the same tap.
        if (_Submit.Text == LanguageService.Instance["Next"].ToString())
        {
            // A missing domain info stores 0 as the course id.
            SessionService.PKCourseID = (int)(_ViewModel.ValidDomainInfo?.pkCourseID ?? 0);
            
            StringUtils.GetCompanyImageSource();
            
            MoveOnToRelevantLogin();
        }
        
        if (_Submit.Text == LanguageService.Instance["Submit"].ToString())
        {
            // Cancels on the view model before the new request, the same call ClientUrlHardReset
            // makes.
            _ViewModel.Cancel();
            
            _Submit.Text = LanguageService.Instance["Verifying"].ToString();
            
            // The start callback is empty because the button already reads "Verifying"; the result
            // arrives in HandleDomainInfo.
            _ViewModel.ValidateClientURL(_ClientUrlEntry.Text, () =>
            {
            }, HandleDomainInfo);
        }
    }

    void ClientUrlChanged(object? sender, TextChangedEventArgs e)
    {
        // Validates only while no valid company is held (null, or pkCourseID of -1) and the text
        // is not empty; once a company is valid, edits do nothing until ClientUrlHardReset clears
        // it.
        var shouldValidate = (_ViewModel.ValidDomainInfo == null || _ViewModel.ValidDomainInfo.pkCourseID == -1) && !string.IsNullOrEmpty(e.NewTextValue);

        if (!shouldValidate) return;

        // Puts the default logo back if a company logo is showing, since the typed text no longer
        // matches it.
        if (!_ViewModel.CompanyLogoIsDefault)
        {
            ChangeLogoTo(isLocal: true);
        }
        
        RemoveStatusAnimation();
        
        // Waits for a dot before contacting the server: "abc" sends nothing, "abc.d" starts a
        // validation.
        var shouldValidateURLSize = e.NewTextValue.Contains(".");

        if (!shouldValidateURLSize) return;
        
        _ViewModel.ValidateClientURL(e.NewTextValue, () =>
        { 
            _Submit.Text = LanguageService.Instance["Verifying"].ToString();

        }, HandleDomainInfo);
    }

    /// <summary>
    /// Null results are ignored, leaving button, logo and animation as they were.
    /// </summary>
    void HandleDomainInfo(DomainInfo domainInfo)
    {
        if (domainInfo == null) return;
        
        _ViewModel.ValidDomainInfo = domainInfo;
        
        // A pkCourseID of -1 marks an unknown company.
        var isInvalidDomain = domainInfo.pkCourseID == -1;
            
        // No client code was parsed off deep link - client code is invalid 
        if (isInvalidDomain)
        {
            _ViewModel.ShouldNavOnSuccess = false;
            
            _Submit.Text = LanguageService.Instance["Submit"].ToString();

            // no logo should be s3'd here, show error only if user did actually enter a url
            if (!string.IsNullOrEmpty(_ClientUrlEntry.Text))
            {
                // If SetupCompany wanted the panel shown, it slides up now so the error is
                // visible.
                if (_ShouldSlideUpClientUrlEntry)
                {
                    _ShouldSlideUpClientUrlEntry = false;
                    ShowSlideUpClientUrlEntry();
                }
                
                // Shows a cross mark next to the entry and returns to the default logo.
                AddInStatusAnimation("x_mark_animated.json");
                ChangeLogoTo(isLocal: true);
            }
        }
        else // Valid company
        {
            // The completion runs after the company logo fades in; if _SupercedeLogoChange is set,
            // ChangeLogoTo returns early and this completion does not run.
            DomainValidatedUpdateUI((int)domainInfo.pkCourseID, LanguageService.Instance["Next"].ToString(), () => 
            {
                // Clears the consumed deep link so it is not processed again.
                if(!string.IsNullOrEmpty(_ViewModel.DeepLinkURL)) _ViewModel.DeepLinkURL = "";
                
                // DomainValidatedUpdateUI sets this flag to true just before, so the completion
                // moves on to login unless the flag was cleared while the logo faded.
                if (_ViewModel.ShouldNavOnSuccess)
                {
                    _ViewModel.ShouldNavOnSuccess = false;
                    
                    MoveOnToRelevantLogin();
                }
            });
        }
    }

    /// <summary>
    /// Marks success with a checkmark, copies the company's course id, status and licence type into
    /// the session, then loads the company logo and runs the completion once it has faded in.
    /// </summary>
    void DomainValidatedUpdateUI(int pkCourseID, string submitButtonText, Action completion)
    {
        // If a valid company is found, but the client didn't click next - show signin
        _ViewModel.ShouldNavOnSuccess = true;

        _Submit.Text = submitButtonText;

        AddInStatusAnimation("checkmark_animated.json");

        // Progress
        SessionService.PKCourseID = pkCourseID;
        // Missing domain info stores 0 for both status and licence type.
        SessionService.IntStatus = _ViewModel.ValidDomainInfo?.intStatus ?? 0;
        SessionService.LicenseType = (int)(_ViewModel.ValidDomainInfo?.fkLisenceTypeID ?? 0);

        ChangeLogoTo(StringUtils.GetCompanyImageSource(), completion);
    }
    
    /// <summary>
    /// Async void, so callers cannot await it; work that must follow the fade-in goes in the
    /// completion, which runs after the old logo fades out and the new one fades in over 250 ms.
    /// </summary>
    async void ChangeLogoTo(string? url = "", Action? completion = null, bool isLocal = false)
    {
        if (_SupercedeLogoChange) return;
        
        if (_CompanyLogo != null)
        {
            await _CompanyLogo.FadeTo(0.0);

            PageLayout.Children.Remove(_CompanyLogo);
        }

        // ClientUrlChanged reads this to decide whether the logo must be reset to the default.
        _ViewModel.CompanyLogoIsDefault = isLocal;

        if (!isLocal)
        {
            // Writing the saved domain raises TextChanged, but both callers set a valid
            // ValidDomainInfo first, so ClientUrlChanged returns without validating again.
            _ClientUrlEntry.Text = SessionService.CurrentClientDomain;
            _ClientUrlEntry.UnfocusEntry();

            // Parses the company banner color and falls back to black when the parse gives null;
            // the result is also saved for later use.
            var logoBGColor = Color.FromArgb(_ViewModel.ValidDomainInfo?.strBannerColor) ?? Colors.Black;
            UIUtils.SaveCompanyColor(logoBGColor.ToArgbHex());

            _CompanyLogo = UIUtils.CompanyLogoImage(url, backgroundColor: logoBGColor, logoColor: Colors.White);
        }
        else
        {
            // The default logo uses transparent colors so it sits on the page background.
            _CompanyLogo = UIUtils.CompanyLogoImage("white_horizontal_aspire.png", backgroundColor: Colors.Transparent, logoColor: Colors.Transparent);
        }

        PageLayout.Children.Add(_CompanyLogo
            .Opacity(0.0)
            .Row(row: 0));

        await _CompanyLogo.FadeTo(1.00, 250);
        
        completion?.Invoke();
    }

    /// <summary>
    /// Handles four message types; any other type, or a null message, is ignored. The
    /// CheckDeepLinks calls are not awaited.
    /// </summary>
    void GotInternalMessage(TalrarelMessage message)
    {
        if (message?.MessageType == "parse-url")
        {
            if (message.MessageData is string deepLinkURL)
            {
                _ViewModel.DeepLinkURL = deepLinkURL;
                
                CheckDeepLinks();
            }
        }
        
        if (message?.MessageType == "deep-link-saved")
        {
            // A saved deep link is read from the session and should navigate on success, unlike
            // the "parse-url" case.
            _ViewModel.DeepLinkURL = SessionService.CurrentDeepLinkURL;
            
            _ViewModel.ShouldNavOnSuccess = true;
            
            CheckDeepLinks();
        }
        
        if (message?.MessageType == "sli")
        {
            AddHSIndicator();
        }
        
        if (message?.MessageType == "dli")
        {
            RemoveHSIndicator();
        }
    }
    
    void AddHSIndicator()
    {
        // A new animation is created on each call and replaces the container's content; a
        // RepeatCount of -1 loops it.
        _LoadingLottie = new SKLottieView
        {
            Source = new SKFileLottieImageSource
            {
                File = "loading_animated.json"
            },
            RepeatCount = -1,
            
            IsAnimationEnabled = true,
            IsVisible = true,
            WidthRequest = 70,
            
            HeightRequest = 30
        };
        
        _LoadingContainer.Content = _LoadingLottie;
        
        // The container is added only once, so repeated calls do not stack indicators.
        if (!PageLayout.Contains(_LoadingContainer))
        {
            PageLayout.Add(_LoadingContainer
                .Row(0)
                .Bottom()
                .CenterHorizontal());
        }
    }
    
    void RemoveHSIndicator()
    {
        PageLayout.Remove(_LoadingContainer);
    }
    
    /// <summary>
    /// Returns true when the deep link parses as an absolute URI, even if the domain had to come
    /// from the session query; the domain is fed through the entry so the normal ClientUrlChanged
    /// validation handles it.
    /// </summary>
    async Task<bool> CheckDeepLinks()
    {
        if (string.IsNullOrEmpty(_ViewModel.DeepLinkURL)) return false;
        
        var uri = _ViewModel.DeepLinkURL;

        var hasValidDomainQuery = false;
        
        string? domain;

        try
        {
            domain = new Uri(uri).Host;

            hasValidDomainQuery = true;
            
            // A URI with an empty host falls back to the "domain" value in the saved deep link
            // query.
            if (string.IsNullOrEmpty(domain))
            {
                domain = StringUtils.GetStringFrom(SessionService.CurrentDeepLinkQuery, "domain");
            }
        }
        catch (Exception ex)
        {
            AppLogger.LogError(this, nameof(CheckDeepLinks), ex);
            
            domain = string.Empty;

            hasValidDomainQuery = false;
        }

        // Clearing the held company lets ClientUrlChanged validate the text written below.
        _ViewModel.ValidDomainInfo = null;
        
        // Emptying the entry, waiting 250 ms and then writing the domain makes TextChanged fire
        // with the domain even when the entry already held the same text.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _ClientUrlEntry.Text = "";
        });
        await Task.Delay(250);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _ClientUrlEntry.Text = domain;
        });
        
        var linkWasSwitcher = IsClientSwitch(_ViewModel.DeepLinkURL);
        
        // Client-switch links are dropped at once; other links stay until HandleDomainInfo's
        // completion clears them.
        if(linkWasSwitcher) _ViewModel.DeepLinkURL = "";
        
        return hasValidDomainQuery;
    }

    bool IsClientSwitch(string url)
    {
        // True for links ending in "/app" or containing the "/login?ocl=" marker, which
        // MoveOnToRelevantLogin also treats as a magic link.
        return url.EndsWith("/app") || url.Contains("/login?ocl=");
    }
    
    async void DeepLinksChecks()
    {
        // No cold start for the deeplink while logged in
        if (!string.IsNullOrEmpty(SessionService.CurrentDeepLinkURL) && IsClientSwitch(SessionService.CurrentDeepLinkURL))
        {
            // Copies the session's link into the view model and asks for navigation once the
            // company validates.
            _ViewModel.DeepLinkURL = SessionService.CurrentDeepLinkURL;
            _ViewModel.MagicLink = SessionService.CurrentDeepLinkQuery;
            _ViewModel.ShouldNavOnSuccess = true;
        }
        
        var thereWasDeeplink = await CheckDeepLinks();

        // The indicator stays up while polling every 70 ms until the session reports
        // OnPostResumedFired.
        AddHSIndicator();
        while (!SessionService.OnPostResumedFired)
        {
            await Task.Delay(70);
        }
        RemoveHSIndicator();


        if (!thereWasDeeplink)
        {
            try
            {
                // The clipboard card appears only when the clipboard holds a URL, the card is not
                // already shown and no company domain is saved; otherwise the entry panel slides
                // up.
                if (ClipboardService.HasUrl() && !PageLayout.Children.Contains(_AcceptCopyFromClipBoard) &&
                    string.IsNullOrEmpty(SessionService.CurrentClientDomain))
                {
                    // The card spans all rows and at least one column, sits above everything
                    // through its ZIndex and keeps 12 units from each side.
                    PageLayout.Add(
                        _AcceptCopyFromClipBoard
                            .Row(0)
                            .RowSpan(PageLayout.RowDefinitions.Count)
                            .Column(0)
                            .ColumnSpan(Math.Max(1, PageLayout.ColumnDefinitions.Count))
                            .ZIndex(9999)
                            .Center()
                            .Margin(new Thickness(12, 0, 12, 0))
                    );
                }
                else
                {
                    _ShouldSlideUpClientUrlEntry = false;
                    ShowSlideUpClientUrlEntry();
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError("HandshakePage", "DeepLinksChecks", ex);
            }
        }
    }
    
    void AddInStatusAnimation(string filename)
    {
        // Any earlier checkmark or cross is removed first, so column 1 holds at most one
        // animation.
        RemoveStatusAnimation();
        
        // The entry shrinks to column 0, leaving the 50-wide column for the animation, which plays
        // once (RepeatCount 0).
        _ClientUrlEntry.ColumnSpan(1);
        
        var domainStatusLottie = new SKLottieView
        {
            Source = new SKFileLottieImageSource
            {
                File = filename
            },
            RepeatCount = 0,
            
            WidthRequest = 50,
            HeightRequest = 50
        }.Column(1);
        
        _EntryLayout.Children.Add(domainStatusLottie);
    }
    
    void RemoveStatusAnimation()
    {
        // The entry is always child 0, so any child at index 1 is the status animation; removing
        // it gives the entry both columns back.
        if (_EntryLayout.Children.Count > 1)
        {
            _EntryLayout.Children.RemoveAt(1); 
            
            _ClientUrlEntry.ColumnSpan(2);
        }
    }

    async void MoveOnToRelevantLogin()
    {
        // Tests the saved query, not the URL, for a client switch; only then are both saved values
        // cleared.
        var isClientSwitch = !string.IsNullOrEmpty(SessionService.CurrentDeepLinkQuery) && IsClientSwitch(SessionService.CurrentDeepLinkQuery);
        
        if(isClientSwitch)
        {
            // Reset so that user can move around cached companies without dangling intent
            SessionService.CurrentDeepLinkURL = "";
            SessionService.CurrentDeepLinkQuery = "";
        }

        // Copies the company's sign-on, status, licence and reset-link flags into the session,
        // with 0 or false when no domain info is held.
        SessionService.BitAllowSSO = _ViewModel.ValidDomainInfo?.BitAllowSSO ?? 0;
        SessionService.BitAllowSSO = _ViewModel.ValidDomainInfo?.BitAllowSSO ?? 0;
        SessionService.IntStatus = _ViewModel.ValidDomainInfo?.intStatus ?? 0;
        SessionService.LicenseType = (int)(_ViewModel.ValidDomainInfo?.fkLisenceTypeID ?? 0);
        SessionService.HideForgotPassword = _ViewModel.ValidDomainInfo?.bitHideResetLink == 1;

        
        // Styles are fetched before choosing a route and applied on the main thread because they
        // touch the UI.
        var normalStyle = await _DashService.GetStyles();
        
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UIUtils.SyncStyles(normalStyle);
        });

        // Magic-link path: the "/login?ocl=" marker is stripped from the stored link and the rest
        // is sent for validation.
        if (!string.IsNullOrEmpty(_ViewModel.MagicLink) && _ViewModel.MagicLink.Contains("/login?ocl="))
        {
            this.ShowLoadingWithStatus( LanguageService.Instance["Validating Magic Link..."]);
            
            var response = await _DashService.ValidateMagicLink(_ViewModel.MagicLink.Replace("/login?ocl=", ""));
            
            this.DismissStatus();
            
            if (response != null)
            {
                // A valid link that needs a new password saves the returned tokens, records
                // whether terms still need accepting and opens password reset.
                if (response.status && response.needsPasswordUpdate)
                {
                    await SessionService.SaveAuth(response.data?.token ?? "", response.data?.refreshtoken ?? "");
                    SessionService.NeedsToAcceptTermsAndConditions = !(response.hasAcceptedTerms);
                    await Navigation.PushAsync(PageFactory.PasswordReset());
                }
                else
                {
                    // A valid link without a password update opens the login page prefilled with
                    // the returned user name, unless the company uses single sign-on.
                    if (response.status && !response.needsPasswordUpdate && SessionService.BitAllowSSO != 1)
                    {
                        await Navigation.PushAsync(PageFactory.Login(response.data?.uname ?? ""));
                    }
                    else if (!response.status)
                    {
                        this.ShowErrorWithStatus(LanguageService.Instance["Invalid Magic Link"]);
                        await Task.Delay(1000);
                        this.DismissStatus();
                    }
                }
            }
        }
        else
        {
            // Without a magic link, single sign-on companies use the external login and then the
            // biometrics prompt; others get the plain login page.
            if (SessionService.BitAllowSSO == 1)
            {
                var isValidLogin = await NavUtils.TriggerCaldanexOneLogin();
                if (isValidLogin)
                {
                    AppLogger.LogInformation("LogToCloud", "MoveOnToRelevantLogin", "Y1_LOGIN");
                    await BiometricAuthenticationPrompting();
                }
            }
            else
            {
                await Navigation.PushAsync(PageFactory.Login());
            }
        }
    }
    
    /// <summary>
    /// Offers to turn on biometrics when they are off and a sensor is available; otherwise reports
    /// a successful login straight away.
    /// </summary>
    async Task BiometricAuthenticationPrompting()
    {
        var bioSignOnEnabled = SessionService.IsBiometricsEnabled;
        bool bioSensorsAvailable = await CrossFingerprint.Current.IsAvailableAsync();

        if (!bioSignOnEnabled && bioSensorsAvailable)
        {
            // The modal push is not awaited, so this method returns before the prompt closes.
            _ = Navigation.PushModalAsync(PageFactory.BiometricsPrompt());
        }
        else
            AppMessagingService.Send("LoginPage", "login-success");
    }

    void ClientUrlHardReset(object? sender, EventArgs e)
    {
        // Clearing ValidDomainInfo here re-enables automatic validation in ClientUrlChanged for
        // the next edit.
        SessionService.CurrentClientDomain = "";
        _ViewModel.ValidDomainInfo = null;
        _Submit.Text = LanguageService.Instance["Submit"].ToString();
        _ViewModel.Cancel();
        
        ChangeLogoTo(isLocal: true);
        
        RemoveStatusAnimation();
    }

    /// <summary>
    /// Restores the saved company and its session; returns true only when a saved domain resolves
    /// to a valid company and the pending deep link query is not a client switch. A false result
    /// makes OnAppearing run the deep-link and clipboard checks.
    /// </summary>
    async Task<bool> SetupCompany()
    {
        _SupercedeLogoChange = false;
        
        // Uploads any stored mobile log in the background; failures are logged and do not affect
        // setup.
        _ = Task.Run(async () =>
        {
            try
            {
                var log = MobileLogService.RetrieveLog();
                if (log != null) await MobileLogService.SaveToCloud(log);
            }
            catch (Exception ex)
            {
                AppLogger.LogError("HandshakePage", "SetupCompany", ex);
            }
        });
        
        // With no saved domain, the entry panel should slide up once a result needs showing.
        if (string.IsNullOrEmpty(SessionService.CurrentClientDomain))
        {
            _ShouldSlideUpClientUrlEntry = true;
            return false;
        }

        var baseURL = $"https://{SessionService.CurrentClientDomain}/";

        DomainInfo? domainInfo;
        try
        {
            // Building the Uri only checks that the saved domain forms a valid address; an invalid
            // one throws and is treated like an unknown company.
            new Uri(baseURL);
            
            // fetch everything we got
            domainInfo = await _DomainService.GetDomainInfo();

            if (domainInfo == null || (domainInfo != null && domainInfo.pkCourseID == -1))
            {
                _ShouldSlideUpClientUrlEntry = true;
                return false;
            }
        }
        catch (Exception ex)
        {
            AppLogger.LogError("HandshakePage", "", ex);
            _ShouldSlideUpClientUrlEntry = true;
            return false;
        }

        // This return comes before any logo or session change, so the switch is handled by the
        // deep-link path instead.
        if (IsClientSwitch(SessionService.CurrentDeepLinkQuery))
        { 
            // when it's a client switch return to allow handshake's OnAppearing to handle
            return false;
        }
        
        UIUtils.SaveCompanyColor(domainInfo?.strBannerColor ?? "");

        SessionService.PKCourseID = (int)(domainInfo?.pkCourseID ?? 0);
        _ViewModel.ValidDomainInfo = domainInfo;

        // The flag is set right after this logo change starts, so only this change gets past the
        // check; later calls from HandleDomainInfo or ClientUrlHardReset return at once.
        ChangeLogoTo(StringUtils.GetCompanyImageSource(), isLocal: false);

        _SupercedeLogoChange = true;

        // wait a bit for the animation again in case
        await Task.Delay(500);
        
        SessionService.BitAllowSSO = domainInfo?.BitAllowSSO ?? 0;
        SessionService.IntStatus = domainInfo?.intStatus ?? 0;
        SessionService.LicenseType = (int)(domainInfo?.fkLisenceTypeID ?? 0);
        SessionService.HideForgotPassword = domainInfo?.bitHideResetLink == 1;
        
        var normalStyle = await _DashService.GetStyles();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            UIUtils.SyncStyles(normalStyle);
        });
        
        // Logged in with a live token sends "sign-in-valid"; an expired token is refreshed and
        // "sign-in-expired" is sent only if that fails.
        var someoneIsLoggedIn = SessionService.IsLoggedIn;
        
        var userTokenExpired = await SessionService.IsAuthTokenExpired();
        
        if (someoneIsLoggedIn)
        {
            if (!userTokenExpired)
            {
                AppMessagingService.Send("HandshakePage", "sign-in-valid");
            }
            else
            {
                var isValidLogin = await NavUtils.RefreshAccess(true);
                if (!isValidLogin) AppMessagingService.Send("HandshakePage", "sign-in-expired");
            }
        }
        else
        {
            // Not logged in but with biometrics on: refresh access, then require a biometric
            // result containing "Success" for "sign-in-valid"; every other case sends
            // "sign-in-expired".
            if (!someoneIsLoggedIn && SessionService.IsBiometricsEnabled)
            {
                var isValidLogin = await NavUtils.RefreshAccess(false);
                if (isValidLogin)
                {
                    var biometricsResult = await UIUtils.InitializeBiometricAuthentication(LanguageService.Instance["Use biometrics to log in."]);
                    
                    if (biometricsResult.Contains("Success"))
                        AppMessagingService.Send("HandshakePage", "sign-in-valid");
                    else AppMessagingService.Send("HandshakePage", "sign-in-expired");
                }
                else AppMessagingService.Send("HandshakePage", "sign-in-expired");
            }
            else AppMessagingService.Send("HandshakePage", "sign-in-expired");
        }
        
        // Reached whichever sign-in message was sent, since the company itself was restored.
        return true;
    }
    
    async void ShowSlideUpClientUrlEntry()
    {
        try
        {
            // Pushes the panel 275 units further down before showing it, then animates it back to
            // its resting position over 300 ms.
            _UserInteractionSection.TranslationY += 275;

            _UserInteractionSection.Opacity = 1.0;
            
            await _UserInteractionSection.TranslateTo( 0, 0, 300, Easing.CubicIn);

            _UserInteractionSection.Shadow = UIUtils.GetHandshakeShadow(Colors.Black);
        }
        catch (Exception ex)
        {
            AppLogger.LogError("HandshakePage", nameof(ShowSlideUpClientUrlEntry), ex);
        }
    }
    
    void ApplyLinearGradient()
    {
        // The solid color is cleared so the gradient brush is what shows.
        BackgroundColor = Colors.Transparent;
        
        // The gradient runs diagonally from the top-right corner (1,0) to the bottom-left (0,1);
        // before offset 0.4 the first color is solid, and past 0.7 the second.
        var gradientBrush = new LinearGradientBrush
        {
            StartPoint = new Point(1, 0),
            EndPoint = new Point(0, 1)
        };

        gradientBrush.GradientStops.Add(new GradientStop
        {
            Offset = 0.4f,
            Color = Color.FromArgb("#0072CE"),
        });
        
        gradientBrush.GradientStops.Add(new GradientStop
        {
            Offset = 0.7f,
            Color = Color.FromArgb("#0084f1"),
        });

        Background = gradientBrush;
    }

    void Clipboard_DeclineCopyFromClipBoard()
    {
        // Declining hides the card and reveals the entry panel for manual input.
        PageLayout.Children.Remove(_AcceptCopyFromClipBoard);
        
        _ShouldSlideUpClientUrlEntry = false;
        
        ShowSlideUpClientUrlEntry();
    }
    
    void Clipboard_AcceptCopyFromClipBoard()
    {
        PageLayout.Children.Remove(_AcceptCopyFromClipBoard);
        
        // When the pattern matches anywhere in the text, the whole clipboard text, not just the
        // match, becomes the deep link URL and query.
        var clipBoardText = ClipboardService.GetText();

        const string pattern = @"[a-zA-Z0-9]+.portal.example{1}";
    
        Regex regex = new Regex(pattern, 
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        
        var result = regex.Match(clipBoardText);

        if (result.Success)
        {
            SessionService.CurrentDeepLinkURL = clipBoardText;
            SessionService.CurrentDeepLinkQuery = clipBoardText;
            
            _ViewModel.DeepLinkURL = clipBoardText;
            
            AppLogger.LogInformation("HandshakePage", "DeepLinksCheck", $"Clipboard match >>> {result.Value} <<<");
            
            // Remove for next time
            ClipboardService.SetText(null);
           
            // The clipboard is emptied through both the app's service and the platform clipboard,
            // so the same link is not offered again.
            Clipboard.Default.SetTextAsync(null);
            
            // Not awaited: the flag below is set while CheckDeepLinks waits on its 250 ms delay,
            // before it writes the entry text that starts validation.
            CheckDeepLinks();
            
            _ViewModel.ShouldNavOnSuccess = true;

            UIUtils.CheckAppTheme();
            
            return;
        }
        
        // Without a match, the panel slides up only if SetupCompany asked for it; otherwise the
        // page stays as it is.
        if (_ShouldSlideUpClientUrlEntry)
        {
            _ShouldSlideUpClientUrlEntry = false;
            
            ShowSlideUpClientUrlEntry();
        }
    }

    void HelpButtonClicked(object s, EventArgs e)
    {
        HelpClicked();
    }
}
