/*
 * Builds a bottom-sheet popup for video coaching settings that lists the user's written speeches
 * and edits a set of coaching options. Two view models supply the data: WrittenSpeechesViewModel
 * feeds the speech list, and VideoCoachingSettingsViewModel holds a Settings object that every
 * control writes into. Each time the page appears, FetchSpeeches loads both view models and copies
 * the settings into the controls. After that, each control's change handler writes its value back
 * into Settings and, for most controls, calls UpdateSettings. The free-text boxes and the slider
 * go through debouncers, so rapid edits are collapsed before their handler body runs. The sheet
 * height is kept at 80% of the visible screen height and is recomputed whenever the display info
 * changes.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Markup;

using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

/// <summary>
/// All controls are created once in the constructor and kept in readonly fields, so the handlers
/// below can read and write them for the page's whole lifetime.
/// </summary>
public class VideoCoachingSettingsPopupPage: PopupPage
{
    readonly Grid _ContentLayout;
    readonly IconImage _Close;
    readonly Label _Title;

    readonly Label _SpeechesHeader;
    readonly Border _AddSpeech;
    readonly Label _NoSpeechesUI;
    readonly CollectionView _SpeechesCollection;

    readonly Label _PacingHeader;
    readonly Slider _PacingSlider;
    readonly Label _SlowSubheader;
    readonly Label _FastestSubheader;

    readonly Label _GazeEnabled;
    readonly CheckBox _GazeCheck;

    readonly Label _VolumeEnabled;
    readonly CheckBox _VolumeCheck;

    readonly Label _WordPerMinuteEnabled;
    readonly CheckBox _WPMCheck;
    readonly StyledEntry _ExpectedWPM;

    readonly Label _InclusionEnabled;
    readonly CheckBox _InclusionCheck;
    readonly StyledEntry _InclusionWords;

    readonly Label _ExclusionEnabled;
    readonly CheckBox _ExclusionCheck;
    readonly StyledEntry _ExclusionWords;

    /// <summary>
    /// Each debouncer is created with the same 0.5 argument, and inclusion and exclusion text have
    /// their own instances, so typing in one box does not cancel a pending save from the other.
    /// </summary>
    readonly Debouncer _TextDebounce;
    readonly Debouncer _ExclusionDebounce;
    readonly Debouncer _PacingDebounce;

    /// <summary>
    /// Both view models are handed in by the caller; the page does not create them, and it uses
    /// them both for bindings and for direct writes in the handlers.
    /// </summary>
    readonly WrittenSpeechesViewModel _WrittenSpeechesVM;
    readonly VideoCoachingSettingsViewModel _SettingsVM;

    /// <summary>
    /// Builds the whole view tree, wires bindings and taps, and subscribes the change handlers
    /// last, after the controls are built and laid out.
    /// </summary>
    public VideoCoachingSettingsPopupPage(WrittenSpeechesViewModel writtenSpeechesVM, VideoCoachingSettingsViewModel settingsVM)
    {
        // Setup
        _ContentLayout = new Grid()
        {
            RowDefinitions = Rows.Define(Auto, Star),
            RowSpacing = 16,
            Padding = new Thickness(4, 4, 4, 24)
        };
        _Close = new IconImage()
        {
            Icon = IconSet.fas_Xmark,
            IconSize = 32,
            IconColor = ColorUtils.AppColor("TextColor")
        };
        _Title = new Label()
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            FontFamily = "MuliSemiBold",
            FontSize = 18
        };

        _SpeechesHeader = new Label()
        {
            Text = LanguageService.Instance["Speeches"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        _AddSpeech = UIUtils.AngularLookingIconButton(IconSet.fasl_Question, "CaldanexBlue", LanguageService.Instance["New"], Colors.White)
            .Padding(8, 4, 8, 4);
        _NoSpeechesUI = new Label
        {
            Text = LanguageService.Instance["No speeches have been added."],
            FontFamily = "MuliSemiBold",
            FontSize = 16,
            HorizontalTextAlignment = TextAlignment.Center
        };
        _SpeechesCollection = new CollectionView();

        _PacingHeader = new Label()
        {
            Text = LanguageService.Instance["Teleprompter Scroll Speed"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        // The slider works on an inverted scale, where the shown value is 1000 minus the pacing in
        // milliseconds. The 10 to 990 range therefore maps to PacingMS values from 990 down to 10,
        // so the right end, labelled Fastest, means the shortest delay.
        _PacingSlider = new Slider()
        {
            Maximum = 990,
            Minimum = 10,
            ThumbColor = ColorUtils.AppColor("CaldanexBlue"),
            MinimumTrackColor = ColorUtils.AppColor("CaldanexBlue")
        };
        _SlowSubheader = new Label()
        {
            Text = LanguageService.Instance["Slowest"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 12,
            TextColor = Colors.DarkGray
        };
        _FastestSubheader = new Label()
        {
            Text = LanguageService.Instance["Fastest"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 12,
            TextColor = Colors.DarkGray
        };

        _GazeEnabled = new Label()
        {
            Text = LanguageService.Instance["Gaze Tracking Enabled"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        _GazeCheck = new CheckBox();

        _VolumeEnabled = new Label()
        {
            Text = LanguageService.Instance["Volume Tracking Enabled"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        _VolumeCheck = new CheckBox();

        _WordPerMinuteEnabled = new Label()
        {
            Text = LanguageService.Instance["Speed Enabled"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        _WPMCheck = new CheckBox();
        _ExpectedWPM = new StyledEntry(-1)
        {
            Placeholder = LanguageService.Instance["Expected WPM"],
            Keyboard = Keyboard.Numeric
        };

        _InclusionEnabled = new Label()
        {
            Text = LanguageService.Instance["Inclusion Words Enabled"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        _InclusionCheck = new CheckBox();
        _InclusionWords = new StyledEntry(-1)
        {
            Placeholder = LanguageService.Instance["Inclusion Words (Comma Seperated)"],
            Keyboard = Keyboard.Plain,
            IsMultiLine = true
        };
        
        _ExclusionEnabled = new Label()
        {
            Text = LanguageService.Instance["Exclusion Words Enabled"],
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "MuliSemiBold",
            FontSize = 16
        };
        _ExclusionCheck = new CheckBox();
        _ExclusionWords = new StyledEntry(-1)
        {
            Placeholder = LanguageService.Instance["Exclusion Words (Comma Seperated)"],
            Keyboard = Keyboard.Plain,
            IsMultiLine = true
        };

        // One debouncer is used for inclusion text, one for exclusion text and one for the pacing
        // slider; the WPM text box and the check boxes are not debounced.
        _TextDebounce = new Debouncer(0.5);
        _ExclusionDebounce = new Debouncer(0.5);
        _PacingDebounce = new Debouncer(0.5);

        // ViewModel
        _WrittenSpeechesVM = writtenSpeechesVM;
        _SettingsVM = settingsVM;

        // Layout View
        _Title.Text = LanguageService.Instance["Settings"];

        // The title and close icon share row 0 (the Auto row); the close icon is pushed to the end
        // so the centred title stays centred across the full width.
        _ContentLayout.Add(_Title.Row(0));
        _ContentLayout.Add(_Close.Row(0).CenterVertical().End());

        _ContentLayout.Add(new ScrollView()
        {
            Orientation = ScrollOrientation.Vertical,
            Content = new VerticalStackLayout()
            {
                Spacing = 0,
                Children =
                {
                    // Speeches
                    new Grid()
                    {
                        // Header and add button sit in one cell of a grid without column
                        // definitions, and their Start/End alignment places them at opposite
                        // edges.
                        Children =
                        {
                            _SpeechesHeader.Start().CenterVertical(),
                            _AddSpeech.End().CenterVertical()
                        }
                    },
                    new Grid()
                    {
                        HeightRequest = 300,
                        MaximumHeightRequest = 300,
                        Children =
                        {
                            _NoSpeechesUI.ZIndex(0).Center(),
                            _SpeechesCollection.ZIndex(1)
                        }
                    },

                    new BoxView()
                    {
                        Color = ColorUtils.AppColor("SecondaryColor"),
                        HeightRequest = 1
                    },
                    // Pacing
                    _PacingHeader.Padding(0, 12, 0, 0),
                    _PacingSlider,
                    new Grid()
                    {
                        Children =
                        {
                            _SlowSubheader.Start().Top(),
                            _FastestSubheader.End().Top()
                        }
                    },
                    // Gaze
                    new BoxView { Color = ColorUtils.AppColor("SecondaryColor"), HeightRequest = 1 }.Margin(0, 4, 0, 0),
                    new Grid()
                    {
                        Padding = new Thickness(0, 12, 0, 0),
                        ColumnSpacing = 8,
                        ColumnDefinitions = Columns.Define(Star, Auto),
                        Children =
                        {
                            _GazeEnabled,
                            _GazeCheck.Column(1)
                        }
                    },
                    // Volume
                    new BoxView { Color = ColorUtils.AppColor("SecondaryColor"), HeightRequest = 1 }.Margin(0, 4, 0, 0),
                    new Grid()
                    {
                        Padding = new Thickness(0, 12, 0, 0),
                        ColumnSpacing = 8,
                        ColumnDefinitions = Columns.Define(Star, Auto),
                        Children =
                        {
                            _VolumeEnabled,
                            _VolumeCheck.Column(1)
                        }
                    },
                    // WPM
                    new BoxView { Color = ColorUtils.AppColor("SecondaryColor"), HeightRequest = 1 }.Margin(0, 4, 0, 0),
                    new Grid()
                    {
                        Padding = new Thickness(0, 12, 0, 0),
                        ColumnSpacing = 8,
                        RowSpacing = 12,
                        ColumnDefinitions = Columns.Define(Star, Auto),
                        RowDefinitions = Rows.Define(Star, Star),
                        Children =
                        {
                            _WordPerMinuteEnabled.Row(0),
                            _WPMCheck.Row(0).Column(1),
                            _ExpectedWPM.Row(1).Column(0).ColumnSpan(2)
                        }
                    },
                    // Inclusion
                    new BoxView { Color = ColorUtils.AppColor("SecondaryColor"), HeightRequest = 1 }.Margin(0, 4, 0, 0),
                    new Grid()
                    {
                        Padding = new Thickness(0, 12, 0, 0),
                        ColumnSpacing = 8,
                        RowSpacing = 12,
                        ColumnDefinitions = Columns.Define(Star, Auto),
                        RowDefinitions = Rows.Define(Star, Star),
                        Children =
                        {
                            _InclusionEnabled.Row(0),
                            _InclusionCheck.Row(0).Column(1),
                            _InclusionWords.Row(1).Column(0).ColumnSpan(2)
                        }
                    },
                    // Exclusion
                    new BoxView { Color = ColorUtils.AppColor("SecondaryColor"), HeightRequest = 1 }.Margin(0, 4, 0, 0),
                    new Grid()
                    {
                        Padding = new Thickness(0, 12, 0, 0),
                        ColumnSpacing = 8,
                        RowSpacing = 12,
                        ColumnDefinitions = Columns.Define(Star, Auto),
                        RowDefinitions = Rows.Define(Star, Star),
                        Children =
                        {
                            _ExclusionEnabled.Row(0),
                            _ExclusionCheck.Row(0).Column(1),
                            _ExclusionWords.Row(1).Column(0).ColumnSpan(2)
                        }
                    },
                    new BoxView { Color = ColorUtils.AppColor("SecondaryColor"), HeightRequest = 1 }.Margin(0, 4, 0, 0),
                }
            }
        }.Row(1));

        // Binding Context
        _NoSpeechesUI.BindingContext = _WrittenSpeechesVM;
        // This label is stacked under the collection in a fixed 300-unit cell (ZIndex 0 under 1),
        // and its visibility follows the view model's NoItemsUIVisible flag.
        _NoSpeechesUI.SetBinding(IsVisibleProperty, "NoItemsUIVisible");
        _SpeechesCollection.BindingContext = writtenSpeechesVM;
        _SpeechesCollection.SetBinding(ItemsView.ItemsSourceProperty, "Speeches");
        // Each row view gets its item as its binding context through the "." path, and all rows
        // share the same ItemActions list from the speeches view model.
        _SpeechesCollection.ItemTemplate = new DataTemplate(() =>
        {
            WrittenSpeechRecordView itemView = new WrittenSpeechRecordView();
            itemView.SetBinding(BindingContextProperty, ".");
            itemView.ActionsList = writtenSpeechesVM.ItemActions;
            return itemView;
        });
        
        // Behaviour
        PopupStyle = PopupStyle.BottomSheet;
        PopupContent = _ContentLayout;
        // The add button flashes to the selected colour and back before it opens the speech
        // editor, so the animation finishes before navigation starts.
        _AddSpeech.TapGesture(async () =>
        {
            // Copies the current background through its ARGB hex so that the colour restored after
            // the flash is a separate Color value from the one the animation changes.
            Color cacheColor = Color.FromArgb(_AddSpeech.BackgroundColor.ToArgbHex());
            await _AddSpeech.BackgroundColorTo(ColorUtils.AppColor("CaldanexBlueSelected"), 70, 250);
            await _AddSpeech.BackgroundColorTo(cacheColor, 70, 250);
            // Passing null asks the editor for a new speech, not an edit of an existing one.
            Presenter.EditWrittenSpeech(_WrittenSpeechesVM, null);
        });
        // The close icon shrinks to 95% and back over 70 ms each way before it pops the top modal
        // page.
        _Close.TapGesture(async () =>
        {
            await _Close.ScaleTo(0.95, 70);
            await _Close.ScaleTo(1, 70);
            await Navigation.PopModalAsync();
        });
        // Sets the initial sheet height before the page is shown; DisplayChanged keeps it current
        // afterwards.
        DetermineContentHeight();

        // These handlers are subscribed after the constructor has set up the controls. Values
        // assigned later in FetchSpeeches can still raise them, so loaded settings may be written
        // back through UpdateSettings.
        _PacingSlider.ValueChanged += PacingChanged;
        _GazeCheck.CheckedChanged += GazeChanged;
        _VolumeCheck.CheckedChanged += VolumeChanged;
        // WPMChanged, InclusionsChanged and ExclusionsChanged each have two overloads, and C#
        // picks the CheckedChangedEventArgs or TextChangedEventArgs version from each event's
        // delegate type.
        _WPMCheck.CheckedChanged += WPMChanged;
        _ExpectedWPM.TextChanged += WPMChanged;
        _InclusionCheck.CheckedChanged += InclusionsChanged;
        _ExclusionCheck.CheckedChanged += ExclusionsChanged;
        _InclusionWords.TextChanged += InclusionsChanged;
        _ExclusionWords.TextChanged += ExclusionsChanged;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisappearing means display changes resize the sheet
    /// only while the page is shown. Speeches and settings are reloaded each time the page appears,
    /// for example on return from the speech editor.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;
        FetchSpeeches();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayChanged;
    }

    /// <summary>
    /// Runs as async void from OnAppearing, so exceptions from the awaited loads are not returned
    /// to the caller. A loading status stays up until all controls are filled.
    /// </summary>
    async void FetchSpeeches()
    {
        this.ShowLoadingWithStatus(LanguageService.Instance["Loading Speeches"]);
        // Speeches are loaded first and settings second; the controls are filled only after both
        // awaits finish.
        await _WrittenSpeechesVM.GetSpeeches();
        await _SettingsVM.FetchSettings();
        // Converts stored milliseconds to the inverted slider scale, for example PacingMS 200
        // becomes slider value 800.
        _PacingSlider.Value = 1000 - _SettingsVM.Settings.PacingMS;
        _GazeCheck.IsChecked = _SettingsVM.Settings.GazeEnabled;
        _VolumeCheck.IsChecked = _SettingsVM.Settings.VolumeEnabled;
        _WPMCheck.IsChecked = _SettingsVM.Settings.WpmEnabled;
        _ExpectedWPM.Text = _SettingsVM.Settings.ExpectedWMP.ToString();
        _InclusionCheck.IsChecked = _SettingsVM.Settings.InclusionEnabled;
        _ExclusionCheck.IsChecked = _SettingsVM.Settings.ExclusionEnabled;
        _InclusionWords.Text = _SettingsVM.Settings.InclusionWords;
        _ExclusionWords.Text = _SettingsVM.Settings.ExclusionWords;
        this.DismissStatus();
    }
    void DisplayChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        DetermineContentHeight();
    }
    /// <summary>
    /// Dividing the screen height in pixels by the display density gives device-independent units.
    /// For example, 2400 pixels at density 3 gives 800, so the content requests a height of 640.
    /// </summary>
    void DetermineContentHeight()
    {
        // Screen height in pixels divided by density, gets the pixels that are actually visible
        double visiableHeight = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;
        _ContentLayout.HeightRequest = visiableHeight * 0.8;
    }
    /// <summary>
    /// Only the latest slider movement inside the debounce window is applied. It turns the slider
    /// value back into milliseconds, so a slider value of 800 is stored as PacingMS 200.
    /// </summary>
    void PacingChanged(object sender, ValueChangedEventArgs e)
    {
        _PacingDebounce.Debounce(() =>
        {
            _SettingsVM.Settings.PacingMS = 1000 - (int)e.NewValue;
        });
    }
    /// <summary>
    /// Check box handlers write the new checked state into Settings and then save straight away,
    /// with no debounce.
    /// </summary>
    void WPMChanged(object sender, CheckedChangedEventArgs e)
    {
        _SettingsVM.Settings.WpmEnabled = e.Value;
        _SettingsVM?.UpdateSettings();
    }
    void VolumeChanged(object sender, CheckedChangedEventArgs e)
    {
        _SettingsVM.Settings.VolumeEnabled = e.Value;
        _SettingsVM?.UpdateSettings();
    }
    void GazeChanged(object sender, CheckedChangedEventArgs e)
    {
        _SettingsVM.Settings.GazeEnabled = e.Value;
        _SettingsVM?.UpdateSettings();
    }
    void ExclusionsChanged(object sender, CheckedChangedEventArgs e)
    {
        _SettingsVM.Settings.ExclusionEnabled = e.Value;
        _SettingsVM?.UpdateSettings();
    }
    void InclusionsChanged(object sender, CheckedChangedEventArgs e)
    {
        _SettingsVM.Settings.InclusionEnabled = e.Value;
        _SettingsVM?.UpdateSettings();
    }
    /// <summary>
    /// Saves on every keystroke that leaves a whole number, so typing 150 stores 1, then 15, then
    /// 150. Text that is empty or not an integer, such as "" or "12a", leaves the stored value
    /// unchanged.
    /// </summary>
    void WPMChanged(object sender, TextChangedEventArgs e)
    {
        if (int.TryParse(e.NewTextValue, out int value))
        {
            _SettingsVM.Settings.ExpectedWMP = value;
            _SettingsVM?.UpdateSettings();
        }
    }
    /// <summary>
    /// Debounced, so only the last text change inside the window is saved. Null text is skipped.
    /// </summary>
    void ExclusionsChanged(object sender, TextChangedEventArgs e)
    {
        _ExclusionDebounce.Debounce(() =>
        {
            if (e.NewTextValue != null)
            {
                // Removes every space before saving, so "um, uh, like" is stored as "um,uh,like".
                // Spaces inside a phrase are removed as well, so "you know" becomes "youknow".
                _SettingsVM.Settings.ExclusionWords = e.NewTextValue.Replace(" ", "");
                _SettingsVM.UpdateSettings();
            }
        });
    }
    /// <summary>
    /// Works like ExclusionsChanged, but for inclusion words and with its own debouncer.
    /// </summary>
    void InclusionsChanged(object sender, TextChangedEventArgs e)
    {
        _TextDebounce.Debounce(() =>
        {
            if (e.NewTextValue != null)
            {
                // Space stripping works as for exclusions: "great, thanks" is saved as
                // "great,thanks".
                _SettingsVM.Settings.InclusionWords = e.NewTextValue.Replace(" ", "");
                _SettingsVM.UpdateSettings();
            }
        });
    }
}
