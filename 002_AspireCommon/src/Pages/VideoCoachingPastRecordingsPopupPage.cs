/*
 * Shows a bottom-sheet popup that lists past coaching sessions from a view model. The list binds
 * to PastSessions, and an overlay label binds to NoItemsVisible. Appearing asks the view model to
 * load the sessions and subscribes to display changes, so the sheet stays at 80% of the screen
 * height. Tapping the close icon animates it and then pops the modal.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Utilities;
using Aspire.Common.Services;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Graphics;
using static Aspire.Common.Services.LanguageService;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class VideoCoachingPastRecordingsPopupPage : PopupPage
{
    readonly Grid
        _ContentLayout = new Grid { RowDefinitions = Rows.Define(Auto, Star) , RowSpacing = 16 }
        .Padding(8);
    
    readonly Label
        _Title = new()
        {
            VerticalOptions = LayoutOptions.Center,
            FontSize = 18,
            FontFamily = "MuliSemiBold",
            Text = LanguageService.Instance["Past Sessions"],
            HorizontalTextAlignment = TextAlignment.Center,
        };
    
    readonly IconImage
        _Close = new() { Icon = IconSet.fas_Xmark, IconSize = 32, IconColor = ColorUtils.AppColor("TextColor") };

    /// <summary>
    /// Casts the BindingContext on every access, so it throws if the context is replaced by
    /// anything other than this view model type.
    /// </summary>
    VideoCoachingPastRecordingsViewModel _ViewModel
        => (VideoCoachingPastRecordingsViewModel)BindingContext;

    readonly CollectionView
        _PastRecordings = new CollectionView();

    readonly Label
        _NoSessions = new Label
        {
            Text = LanguageService.Instance["No previous sessions found."],
            FontFamily = "MuliSemiBold",
            FontSize = 16,
            HorizontalTextAlignment = TextAlignment.Center,
        };
    
    public VideoCoachingPastRecordingsPopupPage(VideoCoachingPastRecordingsViewModel viewModel)
    {
        BindingContext = viewModel;
        
        _PastRecordings.Bind(ItemsView.ItemsSourceProperty, nameof(viewModel.PastSessions));
        // Each item view is built with the view model's ItemActions, which are read from the
        // current BindingContext when the template creates that view.
        _PastRecordings.ItemTemplate(
            new DataTemplate(() => new VideoRecordingRecordView()
                .Bind(BindableObject.BindingContextProperty, path: ".")
                .Invoke(view => view.ActionsList = _ViewModel.ItemActions)
            )
        );

        _ContentLayout.Add(_Close.CenterVertical().End().Row(0));
        _ContentLayout.Add(_Title.Row(0).Center());
        _ContentLayout.Add(_PastRecordings.Row(1));
        // Shares row 1 with the list, and ZIndex 10 draws the message above it when NoItemsVisible
        // is true.
        _ContentLayout.Add(_NoSessions.Row(1).Center().ZIndex(10));

        _NoSessions.Bind(VisualElement.IsVisibleProperty, nameof(viewModel.NoItemsVisible));

        PopupStyle = PopupStyle.BottomSheet;
        PopupContent = _ContentLayout;
        
        _Close.TapGesture(async () =>
        {
            // Shrinks to 95% and back over 70 ms per step, then closes the popup.
            await _Close.ScaleTo(0.95, 70);
            await _Close.ScaleTo(1, 70);
            await Navigation.PopModalAsync();
        });
        
        // Sets the height in the constructor so the sheet has a size before its first layout, not
        // only after a display change.
        ReMeasureContentLayoutHeight();
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _ViewModel.GetPastSessions();
        // Subscribed here and removed in OnDisappearing, so the static display event holds this
        // page only while it is showing.
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;
    }
    
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayChanged;
    }
    
    void DisplayChanged(object sender, DisplayInfoChangedEventArgs e)
        => ReMeasureContentLayoutHeight();

    void ReMeasureContentLayoutHeight()
    {
        // Pixels divided by density gives device-independent units. For example, 2400 px at
        // density 3 is 800, and 0.8 of that is a 640 height request.
        var deviceHeight = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;
        _ContentLayout.HeightRequest = deviceHeight * 0.8;
    }
}
