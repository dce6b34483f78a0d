/*
 * Builds one section of a profile screen from whatever is assigned to the ProfileContent bindable
 * property. Assigning ProfileContent raises OnPropertyChanged, which calls Update. Update switches
 * on the content type, checks the runtime type of ContentModel and passes it to a builder that
 * replaces the view's whole Content; a missing or wrongly typed model gets a hidden zero-height
 * Grid instead. The builders attach model event handlers on Loaded and remove them on Unloaded, so
 * they stay attached only while the control is in the visual tree. The preferences builder writes
 * dark mode and culture into SessionService and then asks UIUtils to apply them.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

namespace Aspire.Common.Views;

public class ProfileContentView : ContentView
{
    /// <summary>
    /// The registered name "ProfileContentProperty" is the string that OnPropertyChanged compares
    /// against through PropertyName, so the two must stay the same. The binding is one-way, so the
    /// view never writes back to the source.
    /// </summary>
    public static readonly BindableProperty ProfileContentProperty = BindableProperty.Create("ProfileContentProperty", typeof(ProfileContent), typeof(ProfileContentView), defaultBindingMode: BindingMode.OneWay);
    public ProfileContent ProfileContent
    {
        get { return (ProfileContent)GetValue(ProfileContentProperty); }
        set { SetValue(ProfileContentProperty, value); }
    }

    /// <summary>
    /// Used only by the UserHeader case, which passes it on to ProfileHeadingView.
    /// </summary>
    private readonly IProfileService _ProfileService;
    public ProfileContentView(IProfileService profileService)
    {
        this._ProfileService = profileService;
    }

    /// <summary>
    /// The base call runs first so normal bindable-property notification still happens. Only a
    /// change to ProfileContent rebuilds the view, and each rebuild throws away the previous
    /// Content tree.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if(propertyName == ProfileContentProperty.PropertyName)
        {
            Update();
        }
    }

    private void Update()
    {
        // A null value returns early and leaves the last built Content in place, so clearing
        // ProfileContent does not blank the view.
        if(this.ProfileContent == null)
        {
            return;
        }

        switch (this.ProfileContent.ContentType)
        {
            case ProfileContentType.UserHeader:
                this.Content = new ProfileHeadingView(_ProfileService);
                break;
            case ProfileContentType.Skills:
                // Skills must be a non-empty List<string>. An empty list collapses the section,
                // whereas an empty actions list below still builds an empty ScrollView.
                if (this.ProfileContent.ContentModel is List<string> skills && skills.Count > 0)
                {
                    this.AddSkills(skills);
                }
                else
                {
                    // A zero-height, invisible Grid collapses the section so it takes no space in
                    // the parent layout.
                    this.Content = new Grid()
                    {
                        HeightRequest = 0,
                        IsVisible = false
                    };
                }
                break;
            case ProfileContentType.Actions:
                if (this.ProfileContent.ContentModel is List<FABModel> actions)
                {
                    this.AddActions(actions);
                }
                else
                {
                    this.Content = new Grid()
                    {
                        HeightRequest = 0,
                        IsVisible = false
                    };
                }
                break;
            case ProfileContentType.Entry:
                // Entry needs an AnnotatedLabelModel; any other model type collapses the section.
                if (this.ProfileContent.ContentModel is AnnotatedLabelModel annotation)
                {
                    this.AddEntry(annotation);
                }
                else
                {
                    this.Content = new Grid()
                    {
                        HeightRequest = 0,
                        IsVisible = false
                    };
                }
                break;
            case ProfileContentType.Preferences:
                if (this.ProfileContent.ContentModel is AspireUserPreferences preferences)
                {
                    this.AddPreferences(preferences);
                }
                else
                {
                    this.Content = new Grid()
                    {
                        HeightRequest = 0,
                        IsVisible = false
                    };
                }
                break;
            // Content types that no case handles also collapse to the hidden Grid.
            default:
                this.Content = new Grid()
                {
                    HeightRequest = 0,
                    IsVisible = false
                };
                break;
        }
    }

    private void AddSkills(List<string> skills)
    {
        // A horizontal GridItemsLayout with Span 2 lays the chips out in two rows and fills them
        // column by column. Five skills, for example, give columns of 2, 2 and 1. The height is 50
        // on iOS and 70 on other platforms.
        this.Content = new CollectionView()
        {
            Opacity = 1,
            IsVisible = true,
            ItemsSource = skills,
            HeightRequest = DeviceInfo.Current.Platform == DevicePlatform.iOS ? 50 : 70,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                HorizontalItemSpacing = 2,
                VerticalItemSpacing = 2,
                Span = 2
            },
            ItemTemplate = new DataTemplate(() =>
            {
                Border frame = new Border()
                {
                    Stroke = Colors.Transparent,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
                    {
                        CornerRadius = 5,
                    },
                    BackgroundColor = Utilities.ColorUtils.AppColor("CaldanexBlue"),
                    Padding = new Thickness(5, 0, 5, 0)
                };

                Label label = new Label()
                {
                    FontSize = 14,
                    TextColor = Colors.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 1
                };
                // The "." path binds to the item itself, so each chip shows the raw skill string.
                label.SetBinding(Label.TextProperty, ".");

                frame.Content = label;
                return frame;
            })
        };
    }

    private void AddActions(List<FABModel> actions)
    {
        HorizontalStackLayout layout = new HorizontalStackLayout()
        {
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            Spacing = 8,
            HeightRequest = 50
        };
        foreach(FABModel action in actions)
        {
            // Each button gets its own FABModel as BindingContext, so the paths below read that
            // model's properties.
            FAB button = new FAB();
            button.BindingContext = action;
            button.SetBinding(Button.BackgroundColorProperty, "BackgroundColor");
            button.SetBinding(FAB.ForegroundColorProperty, "ForegroundColor");
            button.SetBinding(FAB.IconProperty, "Icon");
            button.SetBinding(FAB.TextProperty, "Text");
            button.SetBinding(FAB.ButtonTypeProperty, "Style");
            // Clicked is attached on Loaded and removed on Unloaded, so each load and unload adds
            // and drops one handler. This keeps the model's ClickedActual from being invoked by a
            // button that is no longer shown.
            button.Loaded += (s, e) =>
            {
                button.Clicked += action.ClickedActual;
            };
            button.Unloaded += (s, e) =>
            {
                button.Clicked -= action.ClickedActual;
            };
            layout.Add(button);
        }
        // A horizontal ScrollView lets a row of buttons wider than the screen scroll rather than
        // clip.
        this.Content = new ScrollView()
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = layout,
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never
        };
    }

    private void AddEntry(AnnotatedLabelModel model)
    {
        StyledEntry entry = new StyledEntry(80);
        entry.BindingContext = model;
        // Only Text is two-way, so typed text flows back into model.Text; the other properties
        // follow the source under their defaults.
        entry.SetBinding(StyledEntry.TextProperty, "Text", BindingMode.TwoWay);
        entry.SetBinding(StyledEntry.PlaceholderProperty, "Placeholder");
        entry.SetBinding(StyledEntry.KeyboardProperty, "KeyboardType");
        entry.SetBinding(StyledEntry.IsPasswordProperty, "IsPassword");
        entry.SetBinding(StyledEntry.IsTextPredictionEnabledProperty, "IsTextPredictionOn");
        entry.SetBinding(StyledEntry.TextColorProperty, "TextColor");
        entry.SetBinding(StyledEntry.IsReadOnlyProperty, "IsReadOnly");
        // The model's TextChanged and TextHardReset handlers are attached only while the entry is
        // loaded, the same way as the action buttons.
        entry.Loaded += (s, e) =>
        {
            entry.TextChanged += model.TextChanged;
            entry.TextHardReset += model.TextHardReset;
        };
        entry.Unloaded += (s, e) =>
        {
            entry.TextChanged -= model.TextChanged;
            entry.TextHardReset -= model.TextHardReset;
        };
        // These delegates are set at build time, not on Loaded, so the model can move focus
        // without holding the control. They keep pointing at this entry after it is unloaded,
        // until another entry is built for the same model.
        model.FocusEntry = entry.FocusEntry;
        model.UnfocusEntry = entry.UnfocusEntry;
        this.Content = entry;
    }

    private void AddPreferences(AspireUserPreferences preferences)
    {
        Microsoft.Maui.Controls.Switch darkThemeSwitch = new Microsoft.Maui.Controls.Switch()
        {
            ThumbColor = Utilities.ColorUtils.AppColor("CaldanexBlue"),
            VerticalOptions = LayoutOptions.Center,
        };
        // The binding source is the preferences object, inherited from the BindingContext of
        // innerSettingsContent.
        darkThemeSwitch.SetBinding(Microsoft.Maui.Controls.Switch.IsToggledProperty, "IsDarkModeOn");
        // Toggled fires on any change of IsToggled, including one pushed in by the binding. Each
        // change stores the value in SessionService and then reapplies the app theme.
        darkThemeSwitch.Toggled += (s, e) =>
        {
            if (e.Value)
            {
                SessionService.IsDarkModeOn = true;
            }
            else
            {
                SessionService.IsDarkModeOn = false;
            }
            Utilities.UIUtils.CheckAppTheme();
        };
        Label darkThemeLabel = new Label()
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        // The caption text comes from the preferences object, like the switch state.
        darkThemeLabel.SetBinding(Label.TextProperty, "DarkModePlaceholder");

        Grid innerSettingsContent = new Grid()
        {
            BindingContext = preferences,
            ColumnDefinitions = CommunityToolkit.Maui.Markup.GridRowsColumns.Columns.Define(
                        CommunityToolkit.Maui.Markup.GridRowsColumns.Star,
                        CommunityToolkit.Maui.Markup.GridRowsColumns.Auto
                     ),
            ColumnSpacing = 8,
            Children =
                        {
                            darkThemeLabel.Column(0),
                            darkThemeSwitch.Column(1)
                        }
        };
        IconImage languageImage = new IconImage()
        {
            IconSize = 21,
            Icon = IconSet.fas_Language,
            IconColor = Utilities.ColorUtils.AppColor("CaldanexBlue"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        // The picker is filled directly from preferences rather than through bindings.
        Picker languagePicker = new Picker();
        languagePicker.ItemsSource = preferences.Cultures;
        // SelectedItem is assigned before the SelectedIndexChanged handler is attached, so the
        // initial selection does not reapply the language.
        languagePicker.SelectedItem = preferences.CurrentLanguage;
        languagePicker.SelectedIndexChanged += (s, e) =>
        {
            if(s is Picker picker && picker.SelectedItem is string langDescription)
            {
                // The chosen description is matched to a culture code through AvailableCultures.
                // If that list is null or has no entry with that description, the code falls back
                // to "en-US", while CurrentLanguage still records the chosen description.
                string languageCode = preferences.AvailableCultures?.FirstOrDefault(culture => culture.Description == langDescription)?.CultureCode ?? "en-US";
                preferences.CurrentLanguage = langDescription;
                // The culture is saved to the session before CheckAppLanguage runs, so it reads
                // the new code.
                SessionService.CurrentCulture = languageCode;
                Utilities.UIUtils.CheckAppLanguage();
            }
        };
        Grid languageSelector = new Grid()
        {
            BindingContext = preferences,
            ColumnDefinitions = CommunityToolkit.Maui.Markup.GridRowsColumns.Columns.Define(
                        CommunityToolkit.Maui.Markup.GridRowsColumns.Auto,
                        CommunityToolkit.Maui.Markup.GridRowsColumns.Star
                     ),
            ColumnSpacing = 8,
            Children =
                        {
                            languageImage.Column(0),
                            languagePicker.Column(1)
                        }
        };

        // The columns are star, a fixed 2 and star. The middle column holds a 2-wide, 35-high
        // BoxView that divides the theme settings from the language selector, and the two sides
        // share the remaining width equally.
        this.Content = new Grid()
        {
            ColumnDefinitions = CommunityToolkit.Maui.Markup.GridRowsColumns.Columns.Define(
                        CommunityToolkit.Maui.Markup.GridRowsColumns.Star,
                        2,
                        CommunityToolkit.Maui.Markup.GridRowsColumns.Star
                     ),
            ColumnSpacing = 8,
            Padding = new Thickness(4, 0, 4, 0),
            Children =
                        {
                            innerSettingsContent.Column(0),
                            new BoxView()
                            {
                                HeightRequest = 35,
                                WidthRequest = 2,
                                Color = Utilities.ColorUtils.AppColor("Primary"),
                            }.Column(1),
                            languageSelector.Column(2)
                        }
        };
    }
}
