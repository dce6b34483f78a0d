/*
 * Modal popup that asks for one required line of text. Submitting empty text shows a red Required
 * status and keeps the popup open. Otherwise the text goes to the completion callback, the entry
 * is unfocused and the modal is popped. A discard button is placed beside Submit only when both a
 * discard name and a discard action are given; it runs the action and closes. Typing clears the
 * status and the placeholder, and emptying the entry restores both.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Devices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class GetStringPopupView : PopupPage
{
    readonly VerticalStackLayout _ContentLayout = new()
    {
        Spacing = 16
    };
    readonly Label _Title = new()
    {
        FontFamily = "MuliSemiBold",
        FontSize = 16,
    };

    readonly StyledEntry _TextEntry = new(-1);
    readonly CommonButton _DiscardButton = new()
    {
        ButtonType = CommonButtonType.Outlined,
        ForegroundColor = Colors.Red
    };
    readonly CommonButton _Submit = new()
    {
        ButtonType = CommonButtonType.Outlined,
        ForegroundColor = "TextColor".AppColor()
    };
    /// <summary>
    /// Kept so the placeholder can be restored when the entry becomes empty again.
    /// </summary>
    string _placeholder = string.Empty;
    Action<string> _Completion;

    public GetStringPopupView(string title, string placeholder, string actionName, Action<string> completion, string discardName = null, Action discardAction = null)
    {
        _Completion = completion;
        _placeholder = placeholder;
        _Title.Text = title;
        _TextEntry.Placeholder = placeholder;
        _Submit.Text = actionName;

        _ContentLayout.Add(_Title.Center());
        _ContentLayout.Add(_TextEntry);

        // Needs both the name and the action; otherwise Submit is added alone.
        if (!string.IsNullOrEmpty(discardName) && discardAction != null)
        {
            _DiscardButton.Text = discardName;
            _DiscardButton.Clicked += (s, e) =>
            {
                discardAction?.Invoke();
                Navigation.PopModalAsync();
            };
            _ContentLayout.Add(new Grid
            {
                ColumnDefinitions = Columns.Define(
                    Star,
                    Star),
                ColumnSpacing = 4,
                Children =
                {
                    _DiscardButton.Column(0),
                    _Submit.Column(1)
                }
            });
        }
        else
             _ContentLayout.Add(_Submit);

        PopupStyle = PopupStyle.Center;
        PopupContent = _ContentLayout;

        _TextEntry.TextChanged += TextChanged;
        _Submit.Clicked += Submit;

        // Converts pixel width to device-independent units; for example, 1080 px at density 3
        // gives 360, so the content width is 270.
        var screenWidth = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        _ContentLayout.WidthRequest = screenWidth * 0.75;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChange;
        // A value of -1 returns the container height to automatic sizing.
        ContentContainer.HeightRequest = -1;
    }

    void Submit(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(_TextEntry.Text))
        {
            _TextEntry.SetStatus(IconSet.fas_Circle_Info, LanguageService.Instance["Required"], Colors.Red);
            return;
        }
        _Completion?.Invoke(_TextEntry.Text);
        _TextEntry.UnfocusEntry();
        Navigation.PopModalAsync();
    }

    /// <summary>
    /// The check runs on every edit, so the Required status appears as soon as the text is deleted,
    /// not only when Submit is pressed.
    /// </summary>
    void TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.NewTextValue))
        {
            _TextEntry.ResetStatus();
            _TextEntry.Placeholder = string.Empty;
            return;
        }

        _TextEntry.SetStatus(IconSet.fas_Circle_Info, LanguageService.Instance["Required"], Colors.Red);
        _TextEntry.Placeholder = _placeholder;
    }
}
