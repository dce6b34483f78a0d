/*
 * Bottom-sheet popup for creating or editing a written speech. A null speech starts a new one that
 * Save inserts; a non-null speech is edited in place and updated. The content field shows a live
 * word count against a 120-word minimum. Save requires a name and content and rechecks the count
 * before it copies the text into the speech, calls the view model, and closes. Keyboard and
 * display events adjust the sheet's margin and height while it is shown.
 */
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Pages;

public class EditWrittenSpeechPopupPage : PopupPage
{
    #region Properties
    // Tools
    private readonly KeyboardService _KB;

    // ViewModel
    private readonly WrittenSpeechesViewModel _ViewModel;
    
    // Data 
    private readonly WrittenSpeech _CurrentSpeech;
    /// <summary>
    /// True only when an existing speech was passed in; it decides between UpdateSpeech and
    /// InsertSpeech.
    /// </summary>
    private readonly bool _InEditMode;

    // UI Handlers
    private readonly Label _Title;
    /// <summary>
    /// Rows hold the title, the name entry, the content (which takes the remaining Star height),
    /// and the button row.
    /// </summary>
    private readonly Grid _ContentLayout;
    
    private readonly StyledEntry _SpeechTitle;
    private readonly StyledEntry _SpeechContent;
    
    private readonly Border _Cancel;
    private readonly Border _Save;
    #endregion

    public EditWrittenSpeechPopupPage(WrittenSpeechesViewModel viewModel, WrittenSpeech speech, KeyboardService kb)
    {
        #region Layout
        _Title = new Label
        {
            VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 18, FontFamily = "MuliSemiBold"
        };
        
        _ContentLayout = new Grid
        {
            RowDefinitions = Rows.Define(Auto, Auto, Star, Auto),
            RowSpacing = 24, Padding = new Thickness(4, 4, 4, 24),
        };

        _SpeechTitle = new StyledEntry(-1)
        {
            Placeholder = LanguageService.Instance["Name"], ForceAlwaysTopPlaceholder = true
        };
        _SpeechContent = new StyledEntry(-1)
        {
            Placeholder = LanguageService.Instance["Speech Content"],
            IsMultiLine = true, ForceAlwaysTopPlaceholder = true
        };

        _Cancel = UIUtils.AngularLookingIconButton(IconSet.fasl_Question,
            "SecondaryColor", LanguageService.Instance["Cancel"]);
        _Save = UIUtils.AngularLookingIconButton(IconSet.fasl_Question,
            "CaldanexBlue", LanguageService.Instance["Save"], Colors.White);

        #endregion

        _KB = kb;
        
        // A null speech means create mode, with a fresh WrittenSpeech as the object that will be
        // filled.
        if (speech == null)
        {
            _Title.Text = LanguageService.Instance["New Speech"];
            speech = new WrittenSpeech();
        }
        else
        {
            _Title.Text = LanguageService.Instance["Edit Speech"];
            _InEditMode = true;
        }

        _SpeechTitle.Text = speech.Name;
        _SpeechContent.Text = speech.Content;

        // In edit mode this is the caller's own instance, so Save changes that object before the
        // view model is called.
        _CurrentSpeech = speech;
        _ViewModel = viewModel;
        
        _ContentLayout.Add(_Title.Row(0));
        _ContentLayout.Add(_SpeechTitle.Row(1));
        _ContentLayout.Add(_SpeechContent.Row(2));

        _ContentLayout.Add(new Grid
        {
             ColumnDefinitions = Columns.Define(Auto, Star), ColumnSpacing = 12,
             Children = { _Cancel.Column(0), _Save.Column(1) }
             
        }.Row(3));
        
        PopupStyle = PopupStyle.BottomSheet;
        PopupContent = _ContentLayout;

        DetermineContentHeight();
        
        // Events
        _Cancel.TapGesture(async () =>
        {
            // Caches the colour, flashes a dim grey, and restores the colour before closing, as
            // tap feedback.
            var cacheColor = Color.FromArgb(_Cancel.BackgroundColor.ToArgbHex(false));
            await _Cancel.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
            await _Cancel.BackgroundColorTo(cacheColor);
                    
            await Navigation.PopModalAsync();
        });
        
        _Save.TapGesture(Save);
        
        // Runs the content handler once by hand, because TextChanged is only attached in
        // OnAppearing. Example: empty content shows "Minimum 0/120 words needed."
        ContentChanged(this, new TextChangedEventArgs("", speech.Content ?? ""));
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;
        _SpeechContent.TextChanged += ContentChanged;
        _SpeechTitle.TextChanged += TitleChanged;
        
        // The keyboard service is prepared before the height handler is attached; OnDisappearing
        // ends it and detaches the handler.
        _KB.Prepare();
        _KB.KeyboardHeightDidChange += KBHeightChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        
        _KB.End();
        _KB.KeyboardHeightDidChange -= KBHeightChanged;

        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayChanged;
    }

    private void KBHeightChanged(object sender, KeyboardServiceEventArgs e)
    {
        // Applies only on iOS, and only while the name entry is not focused. It lifts the sheet by
        // the keyboard height plus 16; for example, a 300-unit keyboard gives a 316 bottom margin.
        if (DeviceInfo.Current.Platform != DevicePlatform.iOS || _SpeechTitle.EntryFocused) return;
        
        if (e.OverlapDistance > 0)
            ContentContainer.Margin = new Thickness(0, 0, 0, e.KeyboardHeight + 16);
        else ContentContainer.Margin = 0;
    }

    private void TitleChanged(object sender, TextChangedEventArgs e)
    {
        // Clears any "Required" status once the user types a name.
        _SpeechTitle.ResetStatus();
    }

    private void ContentChanged(object sender, TextChangedEventArgs e)
    {
        var status = LanguageService.Instance["Minimum word count met!"];
        // Splitting with a null separator breaks on any whitespace, and RemoveEmptyEntries stops
        // runs of spaces from counting as words. Example: "one  two\nthree" counts as 3.
        var words = e.NewTextValue.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

        if (words < 120)
        {
            status = $"{LanguageService.Instance["Minimum"]} {words}/120 {LanguageService.Instance["words needed"]}.";
        }
        
        _SpeechContent.SetStatus(IconSet.fas_Circle_Info, status, ColorUtils.AppColor("TextColor"));
    }

    /// <summary>
    /// Sets both "Required" statuses before returning, so both missing fields are flagged at once.
    /// The word count is checked again after the button flash, before the speech is changed. After
    /// saving, the completed status stays visible for 1125 ms and then the popup closes.
    /// </summary>
    private async void Save()
    {
        var hasTitle = !string.IsNullOrEmpty(_SpeechTitle.Text);
        var hasContent = !string.IsNullOrEmpty(_SpeechContent.Text);
        
        if (!hasTitle)
        {
            _SpeechTitle.SetStatus(IconSet.fas_Circle_Info, LanguageService.Instance["Required"], Colors.Red);
        }
        
        if (!hasContent)
        {
            _SpeechContent.SetStatus(IconSet.fas_Circle_Info, LanguageService.Instance["Required"], Colors.Red);
        }

        if (!hasTitle || !hasContent) return;
        
        var cacheColor = Color.FromArgb(_Save.BackgroundColor.ToArgbHex(false));
        await _Save.BackgroundColorTo(ColorUtils.AppColor("CaldanexBlueSelected"));
        await _Save.BackgroundColorTo(cacheColor);
        
        // Check word count
        var wordCount = _SpeechContent.Text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        
        if (wordCount < 120)
        {
            _SpeechContent.SetStatus(IconSet.fas_Circle_Info, LanguageService.Instance["120 words minimum."], Colors.Red);
            return;
        }

        _CurrentSpeech.Name = _SpeechTitle.Text;
        _CurrentSpeech.Content = _SpeechContent.Text;
        
        this.ShowLoadingWithStatus(LanguageService.Instance["Saving"]);
        
        if (_InEditMode)
        {
            await _ViewModel.UpdateSpeech(_CurrentSpeech);
        }
        else
        {
            await _ViewModel.InsertSpeech(_CurrentSpeech);
        }
        
        this.ShowCompletedWithStatus(LanguageService.Instance["Saved!"]);
        await Task.Delay(1125);
        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// Sets the sheet to 80% of the screen height in device-independent units. Example: 2400 px at
    /// density 3 is 800, so the height is 640.
    /// </summary>
    private void DetermineContentHeight()
    {
        var height = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;
        _ContentLayout.HeightRequest = height * 0.8;
    }

    /// <summary>
    /// Same flash-then-close sequence as the Cancel tap handler.
    /// </summary>
    private async void ClosePopup()
    {
        var cacheColor = Color.FromArgb(_Cancel.BackgroundColor.ToArgbHex(false));
        await _Cancel.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
        await _Cancel.BackgroundColorTo(cacheColor);
                    
        await Navigation.PopModalAsync();
    }

    private void DisplayChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        // Recomputes the height when the display changes, such as on rotation.
        DetermineContentHeight();
    }
}
