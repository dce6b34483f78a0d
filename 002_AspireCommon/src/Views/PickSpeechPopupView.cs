/*
 * Shows a centered modal popup that lists the speeches held by a `WrittenSpeechesViewModel` and
 * hands the one the user taps back to the caller. The view model is the binding context. The
 * speech list and the empty-state label share one grid row, and the view model's flag decides
 * whether the empty-state label shows. Each time the popup appears it asks the view model to
 * reload its speeches under a loading indicator. Tapping a speech, or the close icon, calls the
 * completion callback (with the speech, or with null) and then pops the modal.
 */
using CommunityToolkit.Maui.Extensions;
namespace Aspire.Common.Views;

using System;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Markup;
using SkiaSharp.Extended.UI.Controls;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

public class PickSpeechPopupView : PopupPage
{
    readonly Grid _ContentLayout;
    readonly Label _Title;
    readonly Span _GearIconSpan;
    readonly Label _NoSpeechUI;
    readonly IconImage _Close;
    readonly CollectionView _Speeches;

    readonly Action<WrittenSpeech> _Completion;

    /// <summary>
    /// Cast on every read, so it throws if `BindingContext` is later set to anything other than a
    /// `WrittenSpeechesViewModel`.
    /// </summary>
    WrittenSpeechesViewModel _ViewModel => (WrittenSpeechesViewModel)BindingContext;

    public PickSpeechPopupView(WrittenSpeechesViewModel viewModel, Action<WrittenSpeech> completion)
    {
        _ContentLayout = new Grid
        {
            RowDefinitions = Rows.Define(Auto, Star),
            RowSpacing = 16,
            Padding = 8
        };

        _Title = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            FontSize = 18,
            FontFamily = "MuliSemiBold",
            Text = LanguageService.Instance["What are we practicing today?"],
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(40, 0, 40, 0),
        };
        _GearIconSpan = new Span { Text = "gear", FontFamily = "FontAwesomeSolid", FontSize = 16 };
        _NoSpeechUI = new Label { HorizontalTextAlignment = TextAlignment.Center };
        _Close = new IconImage { Icon = IconSet.fas_Xmark, IconSize = 32, IconColor = ColorUtils.AppColor("TextColor") };
        _Speeches = new CollectionView();

        BindingContext = viewModel;
        _Completion = completion;

        // Tapping anywhere on the empty-state label, not only the gear span, calls
        // `Presenter.ViewVideoCoachingSettings`.
        _NoSpeechUI.TapGesture(() => Presenter.ViewVideoCoachingSettings());
        _NoSpeechUI.FormattedText =
            new FormattedString
            {
                Spans =
                {
                    new Span { Text = LanguageService.Instance["There is no speeches to practice."], FontSize = 16, FontFamily = "MuliRegular" },
                    new Span { Text = "\n" },
                    new Span { Text = LanguageService.Instance["Tap  "], FontSize = 16, FontFamily = "MuliSemiBold" },
                    _GearIconSpan,
                    new Span { Text = LanguageService.Instance["  to add a speech."] },
                }
            };
        _NoSpeechUI.SetBinding(IsVisibleProperty, nameof(WrittenSpeechesViewModel.NoItemsUIVisible));

        _Speeches.SetBinding(ItemsView.ItemsSourceProperty, nameof(WrittenSpeechesViewModel.Speeches));
        _Speeches.ItemTemplate = new DataTemplate
        (
            () =>
            {
                var view = new WrittenSpeechRecordView();
                // Binding to "." gives each row the `WrittenSpeech` item itself, which
                // `SpeechClicked` relies on when it pattern-matches the row's `BindingContext`.
                view.SetBinding(BindingContextProperty, ".");
                view.MoreOptionsVisible = false;
                // Every row the template creates subscribes to this page's handler.
                view.Clicked += SpeechClicked;
                return view;
            }
        );

        _ContentLayout.Add(_Close.Row(0).CenterVertical().End());
        _ContentLayout.Add(_Title.Row(0).Center());
        _ContentLayout.Add(_Speeches.Row(1));
        // Added after `_Speeches` in the same row, so when visible it draws on top of the (empty)
        // list.
        _ContentLayout.Add(_NoSpeechUI.Row(1).Center());

        _Close.TapGesture(async () =>
        {
            await _Close.ScaleTo(0.95, 70);
            await _Close.ScaleTo(1, 70);
            // A close counts as "no selection": the callback gets null before the modal is
            // removed, so callers must handle null.
            completion?.Invoke(null);
            await Navigation.PopModalAsync();
        });

        PopupStyle = PopupStyle.Center;
        PopupContent = _ContentLayout;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the list is fetched again whenever the popup is shown.
        FetchSpeeches();
    }

    async void FetchSpeeches()
    {
        this.ShowLoadingWithStatus(LanguageService.Instance["Fetching Speeches"]);
        await _ViewModel.GetSpeeches();
        this.DismissStatus();
    }

    async void SpeechClicked(object sender, EventArgs e)
    {
        // Taps are ignored unless the sender is a row whose context is a `WrittenSpeech`.
        if (sender is WrittenSpeechRecordView view &&
            view.BindingContext is WrittenSpeech speech)
        {
            // Flashes the row dark and back to transparent as tap feedback. The callback and
            // dismissal wait until both animations finish.
            await view.BackgroundColorTo(Colors.DarkGray.WithAlpha(0.5f));
            await view.BackgroundColorTo(Colors.Transparent);
            _Completion?.Invoke(speech);
            await Navigation.PopModalAsync();
        }
    }
}
