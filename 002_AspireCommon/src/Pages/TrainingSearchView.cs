/*
 * A MAUI view for searching training items, bound to a TrainingSearchViewModel. It has a header
 * with the title, an optional back button and a past-due line, a card list, and a bottom search
 * bar with a text entry and a filter picker. Fetch loads data once, showing a Lottie loading
 * animation until the view model has fetched metadata and training. Typing goes through a
 * debouncer to Filter(true), while picker changes and the clear button call Filter(false). Filter
 * puts either the list or an empty-state message in the content row, and on iOS keyboard events
 * move the search bar.
 */
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Helpers;
using Aspire.Common.Models;
using Aspire.Common.Views;
using Aspire.Common.Services.Device;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Extensions.Logging;
using static Aspire.Common.Utilities.UIUtils;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using static CommunityToolkit.Maui.Markup.GridExtensions;
using static CommunityToolkit.Maui.Markup.GesturesExtensions;
using static CommunityToolkit.Maui.Markup.ViewExtensions;
using static CommunityToolkit.Maui.Markup.LayoutExtensions;
using static Aspire.Plugin.PluginProvider;
using SkiaSharp.Extended.UI.Controls;
using Aspire.Common.Components;
using DeviceInfo = Microsoft.Maui.Devices.DeviceInfo;
using DevicePlatform = Microsoft.Maui.Devices.DevicePlatform;
using Label = Microsoft.Maui.Controls.Label;
using Panel = Aspire.Common.Components.Panel;

namespace Aspire.Common.Pages;

/// <summary>
/// The BindingContext must stay a TrainingSearchViewModel, because _TrainingSearchVM casts it
/// directly and any other object would throw on first use.
/// </summary>
public class TrainingSearchView : ContentView
{
    #region Declarations

    /// <summary>
    /// LangID Hooking
    /// </summary>
    private LanguageService LangService => LanguageService.Instance;

    /// <summary>
    /// Prepared in the constructor and ended in the finalizer; its KeyboardHeightDidChange event
    /// drives AdjustKeyboard.
    /// </summary>
    private readonly IKeyboardService _KBService;

    /// <summary>
    /// Collapses bursts of TextChanged events so that Filter(true) runs once after typing pauses,
    /// not on every keystroke.
    /// </summary>
    private readonly Debouncer _Debouncer = new(.5);
    /// <summary>
    /// The Binding Context.
    /// </summary>
    private TrainingSearchViewModel _TrainingSearchVM => (TrainingSearchViewModel)BindingContext;

    /// <summary>
    /// UI Related
    /// </summary>
    private readonly CollectionView _Training = new CollectionView()
    {
        ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
        ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
        {
            ItemSpacing = 8,
        },
        Margin = new Thickness(8, 16, 8, 16),
    };

    /// <summary>
    /// Navigation
    /// </summary>
    private readonly Border _SimpleNav = new Border()
    {
        HeightRequest = 120,
        Stroke = Colors.Transparent,
        StrokeThickness = 0,
        Margin = new Thickness(-1, -12, -1, 0),
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
        {
            CornerRadius = new(0, 0, RUtils.GetInt("TrainingSearchHeaderCornerRadius"),
                RUtils.GetInt("TrainingSearchHeaderCornerRadius"))
        },
        Padding = 8,
        ZIndex = 1
    };

    /// <summary>
    /// Column 0 (30 wide) holds the back button across both rows; column 1 holds the title in row 0
    /// and the past-due line in row 1.
    /// </summary>
    private readonly Grid _SimpleNavLayout = new Grid()
    {
        ColumnDefinitions = Columns.Define(30, Star),
        RowDefinitions = Rows.Define(Star, Auto),
        RowSpacing = 0,
        ColumnSpacing = 4
    };

    private readonly Label _Title = new Label()
    {
        FontSize = 24,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Start,
        VerticalTextAlignment = TextAlignment.Center,
        VerticalOptions = LayoutOptions.Center
    };

    /// <summary>
    /// Gives the back icon a tap target; the tap gesture animates this container and then pops the
    /// navigation stack.
    /// </summary>
    private readonly Border _BackButtonContainer = new()
    {
        Stroke = Colors.Transparent,
        BackgroundColor = Colors.Transparent,
        WidthRequest = 30,
        HeightRequest = 30
    };
    private readonly IconImage _BackButton = new()
    {
        Icon = IconSet.fas_Chevron_Left,
        IconSize = 30,
        IconColor = ColorUtils.AppColor("TextColor"),
        HeightRequest = 30,
        WidthRequest = 30,
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.Center
    };

    /// <summary>
    /// Not in the visual tree at first: SearchFocused adds it to column 2 of _SearchContainer, and
    /// tapping it removes it again.
    /// </summary>
    private readonly IconImage _ClearSearchButton = new()
    {
        Icon = IconSet.fas_Xmark,
        IconSize = 25,
        IconColor = ColorUtils.AppColor("TextColor"),
        HeightRequest = 25,
        WidthRequest = 25,
        VerticalOptions = LayoutOptions.Center
    };

    /// <summary>
    /// FetchTraining replaces this instance with a new one on every fetch, so each load adds a
    /// fresh animation to the layout.
    /// </summary>
    private SKLottieView _LottieView = new()
    {
        RepeatCount = -1,
        HeightRequest = 80,
        WidthRequest = 80,
        Source = new SKFileLottieImageSource() { File = "loading_animated.json" }
    };

    /// <summary>
    /// Rows are a 120-high header, a star-sized content row and a 70-high search bar. Row 1 holds
    /// either _Training or _NoTrainingUI, and the loading animation is laid over it during a fetch.
    /// </summary>
    private readonly Grid _ContentLayout = new()
    {
        RowDefinitions = Rows.Define(120, Star, 70),
        Margin = 0
    };

    /// <summary>
    /// Columns are the search border (star), the filter icon (20) and the picker (auto); while
    /// searching, the border spans all three and the other two are hidden.
    /// </summary>
    private readonly Grid _SearchControls = new()
    {
        ColumnDefinitions = Columns.Define(Star, 20, Auto),
        ColumnSpacing = 4,
        Padding = 8,
        ZIndex = 5,
    };

    private readonly IconImage _AddtionalFilterIcon = new()
    {
        Icon = IconSet.fas_Filter,
        IconSize = 18,
        IconColor = ColorUtils.AppColor("TextColor")
    };

    /// <summary>
    /// Its ItemsSource and SelectedItem are bound in the constructor to the view model's Filters
    /// and CurrentFilter.
    /// </summary>
    private readonly Picker _AdditionalFilter = new();

    private readonly Border _SearchBorder = new()
    {
        Stroke = ColorUtils.AppColor("TextColor"),
        StrokeThickness = 2,
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
        {
            CornerRadius = RUtils.GetInt("TextInputCornerRadius")
        },
        Padding = new Thickness(13, 0, 13, 0),
        BackgroundColor = Colors.Transparent
    };

    private readonly IconImage _SearchIcon = new()
    {
        Icon = IconSet.fas_Magnifying_Glass,
        IconSize = 18,
        IconColor = ColorUtils.AppColor("TextColor"),
        VerticalOptions = LayoutOptions.Center
    };

    /// <summary>
    /// The Search Entry
    /// </summary>
    private readonly Entry _SearchEntry = new()
    {
        VerticalOptions = LayoutOptions.Center,
        FontSize = 16,
        FontAttributes = FontAttributes.None,
        Placeholder = LanguageService.Instance["Search"].ToString(),
        TextColor = ColorUtils.AppColor("TextColor")
    };

    /// <summary>
    /// Stays hidden until SetupMetadata finds a past-due count above zero.
    /// </summary>
    private readonly HorizontalStackLayout _PastDueLayout = new() { Spacing = 8, VerticalOptions = LayoutOptions.Center, IsVisible = false};

    /// <summary>
    /// Empty-state message that Filter swaps into row 1 when the filtered training list is empty.
    /// </summary>
    private readonly Grid _NoTrainingUI = new()
    {
        Padding = 16,
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.Center,
        Children =
        {
            new Label()
            {
                Text = LanguageService.Instance["NoTraining"].ToString(), FontSize = 21,
                FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }
        }
    };

    /// <summary>
    /// Columns are the search icon (30), the entry (star) and a slot (30) for the clear button.
    /// </summary>
    private readonly Grid _SearchContainer = new Grid()
    {
        ColumnDefinitions = Columns.Define(30, Star, 30),
        ColumnSpacing = 4,
    };

    /// <summary>
    /// Draws the warning-triangle icon as text, using the font family that holds that icon's glyph.
    /// </summary>
    private readonly Label _pastDueLabel = new Label()
    {
        FontFamily = GetFontFamily(IconSet.fas_Triangle_Exclamation.ToString()),
        Text = EnumHelper.GetEnumDescription(IconSet.fas_Triangle_Exclamation),
        TextColor = Colors.Red,
        FontSize = 21,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Center
    };
    
    private readonly Label _pastDueTextLabel = new()
    {
        FontSize = 18,
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.Start,
        MaxLines = 1,
        TextColor = Colors.Red
    };
    /// <summary>
    /// Internal Bools
    /// </summary>
    public bool FetchedOnceThisAppearance = false;
    /// <summary>
    /// One-shot flag: the clear button sets it before emptying the text, so the debounced callback
    /// from that change consumes it and skips Filter(true).
    /// </summary>
    private bool _DontSearch = false;
    #endregion

    /// <summary>
    /// Builds the whole tree and wires events. With backEnabled false no back button is added, so
    /// header column 0 stays empty.
    /// </summary>
    public TrainingSearchView(IKeyboardService kbService,TrainingSearchViewModel trainingSearchVM,bool backEnabled = true)
    {
        _KBService = kbService;

        BindingContext = trainingSearchVM;

        // Setup Header
        _SimpleNav.Content = _SimpleNavLayout;
        if (backEnabled)
        {
            _SimpleNavLayout.Children.Add(_BackButtonContainer.Column(0).Row(0).RowSpan(2));
        }

        _SimpleNavLayout.Children.Add(_Title.Column(1).Row(0));
        _SimpleNavLayout.Children.Add(_PastDueLayout.Column(1).Row(1).CenterVertical());

        // Setup Search UI
        _AdditionalFilter.SetBinding(Picker.ItemsSourceProperty,"Filters");
        // Two-way, so a picker selection also writes CurrentFilter back to the view model.
        _AdditionalFilter.SetBinding(Picker.SelectedItemProperty, "CurrentFilter", BindingMode.TwoWay);
        _SearchControls.Children.Add(_SearchBorder.Column(0));
        _SearchControls.Children.Add(_AddtionalFilterIcon.Column(1));
        _SearchControls.Children.Add(_AdditionalFilter.Column(2));

        // Add Icon and data to the Searchs
        _SearchContainer.Children.Add(_SearchIcon.Column(0));
        _SearchContainer.Children.Add(_SearchEntry.Column(1));

        _SearchBorder.Content = _SearchContainer;

        // Back Button
        _BackButtonContainer.Content = _BackButton;
        // Shrinks to 0.95 and back over 70 ms each as tap feedback, then pops the page that hosts
        // this view.
        _BackButtonContainer.TapGesture(async () =>
        {
            await _BackButtonContainer.ScaleTo(.95, 70);
            await _BackButtonContainer.ScaleTo(1, 70);
            await this.Navigation.PopAsync();
        });

        // Setup Training Items
        _Training.SetBinding(ItemsView.ItemsSourceProperty, "Training");
        // Each card is bound to its whole TrainingItem and themed through dynamic resources; a
        // tapped card is handed to NavUtils together with the current main page.
        _Training.ItemTemplate = new DataTemplate(() =>
        {
            TrainingItemView trainingItem = new TrainingItemView();
            trainingItem.SetBinding(TrainingItemView.TrainingItemProperty, ".");
            trainingItem.SetDynamicResource(TrainingItemView.ContentColorProperty, "TextColor");
            trainingItem.SetDynamicResource(TrainingItemView.BackgroundColorProperty, "CardColor");
            trainingItem.CardTapped += delegate(TrainingItem? item)
            {
                NavUtils.TrainingItemTapped(item, Application.Current.MainPage);
            };
            return trainingItem;
        });

        // Order matters: _DontSearch is set before the text is cleared so that the resulting
        // TextChanged does not trigger a text search. The layout is then restored and the list
        // refiltered without text.
        _ClearSearchButton.TapGesture(() =>
        {
            KeyboardHelper.HideKeyboard();
            _DontSearch = true; 
            _SearchEntry.Text = string.Empty;
            _SearchContainer.Children.Remove(_ClearSearchButton);
            _SearchBorder.ColumnSpan(1);
            _AddtionalFilterIcon.IsVisible = true;
            _AdditionalFilter.IsVisible = true;
            Filter(false);
        });

        // Setup stuff together, so I can be a balling boss
        _SearchEntry.SetBinding(Entry.TextProperty, "SearchText");
        _SearchEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "TextColor");
        _SearchEntry.SetDynamicResource(Entry.TextColorProperty, "TextColor");

        _SearchControls.SetDynamicResource(BackgroundColorProperty, "CardColor");
        _SimpleNav.SetDynamicResource(BackgroundColorProperty, "CardColor");
        _Title.SetDynamicResource(Label.TextColorProperty, "TextColor");
        _ContentLayout.SetDynamicResource(BackgroundColorProperty, "PageColor");
        _ContentLayout.Children.Add(_SimpleNav.Row(0));
        _ContentLayout.Children.Add(_Training.Row(1));
        _ContentLayout.Children.Add(_SearchControls.Row(2));
        
        _PastDueLayout.Children.Add(_pastDueLabel);
        _PastDueLayout.Children.Add(_pastDueTextLabel);

        // Events are attached only after the tree is complete, so handlers never run against a
        // half-built layout.
        Content = _ContentLayout;
        _KBService.Prepare();
        _SearchEntry.TextChanged += SearchChanged;
        _SearchEntry.Focused += SearchFocused;
        _AdditionalFilter.SelectedIndexChanged += FilterChanged;
        _KBService.KeyboardHeightDidChange += AdjustKeyboard;
        Unloaded += HasUnloaded;

        // Tells the current Android activity to resize its window when the soft keyboard appears.
        Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
    }

    private void HasUnloaded(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// A finalizer runs only when the garbage collector reclaims the object, not when the view
    /// unloads. Until then the keyboard service and the handlers stay attached.
    /// </summary>
    ~TrainingSearchView()
    {
        _KBService.End();
        _SearchEntry.TextChanged -= SearchChanged;
        _SearchEntry.Focused -= SearchFocused;
        _AdditionalFilter.SelectedIndexChanged -= FilterChanged;
        _KBService.KeyboardHeightDidChange -= AdjustKeyboard;
        FetchedOnceThisAppearance = false;
    }

    /// <summary>
    /// The Contains check makes repeated focus events harmless. The first focus adds the clear
    /// button, widens the search border over all three columns and hides the filter controls.
    /// </summary>
    private void SearchFocused(object? sender, FocusEventArgs e)
    {
        if (!_SearchContainer.Children.Contains(_ClearSearchButton))
        {
            _SearchContainer.Children.Add(_ClearSearchButton.Column(2));
            _AddtionalFilterIcon.IsVisible = false;
            _AdditionalFilter.IsVisible = false;
            _SearchBorder.ColumnSpan(3);
        }
    }

    #region Methods

    /// <summary>
    /// Guarded by FetchedOnceThisAppearance, so later calls do nothing until that public flag is
    /// reset. The title is set at once, before the data arrives.
    /// </summary>
    public void Fetch()
    {
        if (!FetchedOnceThisAppearance)
        {
            _Title.Text = _TrainingSearchVM.Title;
            FetchedOnceThisAppearance = true;
            FetchTraining();
        }
    }

    /// <summary>
    /// Adjusts the keyboard so that the search box is read by the user.
    /// The on iOS I swear they're mimicking the chat interface. Cause
    /// this is the only way to somewhat fix it properly.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AdjustKeyboard(object sender, KeyboardServiceEventArgs e)
    {
        // Acts only on iOS. A positive overlap lifts the bar by the overlap plus 8 from its
        // current translation; for example, an overlap of 300 lowers TranslationY by 308.
        // Otherwise the bar animates back to a vertical translation of 0 over 250 ms.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            if (e.OverlapDistance > 0)
            {
                _SearchControls.TranslationY -= e.OverlapDistance + 8;
            }
            else
            {
                _SearchControls.TranslateTo(X, 0, 250, Easing.CubicIn);    
            }
        }
    }

    /// <summary>
    /// Async void, so callers cannot await it and any exception is not returned to Fetch. Metadata
    /// is awaited before training; the animation is then removed, the header updated, and the list
    /// filtered, as a text search if the entry already has text.
    /// </summary>
    private async void FetchTraining()
    {
        _LottieView = new SKLottieView()
        {
            RepeatCount = -1,
            HeightRequest = 80,
            WidthRequest = 80,
            Source = new SKFileLottieImageSource() { File = "loading_animated.json" }
        };
        // Added to row 1 after the existing children, so the centered animation sits on top of the
        // list or the empty-state message.
        _ContentLayout.Children.Add(_LottieView.Row(1).Center());

        await _TrainingSearchVM.GetMeta();
        await _TrainingSearchVM.FetchTraining();
        _ContentLayout.Children.Remove(_LottieView);
        SetupMetadata();
        Filter(!string.IsNullOrEmpty(_SearchEntry.Text));
    }

    /// <summary>
    /// Ignores selections that are not strings; the filter is applied as a non-text filter.
    /// </summary>
    private void FilterChanged(object? sender, EventArgs e)
    {
        if (sender is Picker picker)
        {
            if (picker.SelectedItem is string pickerText)
            {
                _TrainingSearchVM.CurrentFilter = pickerText;
                Filter(false);
            }
        }
    }

    /// <summary>
    /// Each keystroke restarts the debounce, so only the last change in a burst reaches the
    /// callback.
    /// </summary>
    private void SearchChanged(object? sender, TextChangedEventArgs e)
    {
        _Debouncer.Debounce(() =>
        {
            if (_DontSearch)
            {
                _DontSearch = false;
                return;
            }
            Filter(true);
        });
    }

    /// <summary>
    /// A null title becomes an empty string. When PastDueCount is positive, the count is formatted
    /// into the localized PastDueAmount template and the line is shown; zero or less hides it.
    /// </summary>
    private void SetupMetadata()
    {
        _Title.Text = _TrainingSearchVM.Title ?? "";
        if (_TrainingSearchVM.PastDueCount > 0)
        {
            _pastDueTextLabel.Text = string.Format(LangService["PastDueAmount"].ToString(),
                _TrainingSearchVM.PastDueCount);
            _PastDueLayout.IsVisible = true;
        }
        else
        {
            _PastDueLayout.IsVisible = false;
        }
    }

    /// <summary>
    /// Both candidates are removed first so that row 1 ends up holding exactly one of them. The
    /// view model's Training count is read only after its Filter has run.
    /// </summary>
    private void Filter(bool isTextSearching)
    {
        _ContentLayout.Children.Remove(_Training);
        _ContentLayout.Children.Remove(_NoTrainingUI);
        _TrainingSearchVM.Filter(isTextSearching);
        if (_TrainingSearchVM.Training.Count > 0)
        {
            _ContentLayout.Children.Add(_Training.Row(1));
        }
        else
        {
            _ContentLayout.Children.Add(_NoTrainingUI.Row(1));
        }
    }

    #endregion
}
