/*
 * Shows a page as a bottom sheet: a rounded card at the bottom of a dimmed page, with a grab pill,
 * a title and a content slot. A pan gesture moves the card with the finger and, on release, either
 * dismisses the page or springs the card back. Dismiss slides the card down and pops the page off
 * the modal stack, and the back button is routed to Dismiss. _IsDismissing, cleared in
 * OnAppearing, keeps that slide-and-pop from running twice.
 */
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

/// <summary>A modal bottom sheet with a grab pill and a title; dragging it down or Dismiss() closes it.</summary>
public class DraggableSheetPage : ContentPage, IStatusReadyPage
{
    /// <summary>
    /// Release threshold in device-independent units: a drag that leaves the card 100 or more below
    /// its resting place closes the sheet.
    /// </summary>
    private const double DismissDistance = 100;

    private readonly Border _Sheet;
    private readonly Grid _SheetLayout;
    private readonly Label _Title;
    private readonly ContentView _ContentContainer;
    private bool _IsDismissing;

    public static readonly BindableProperty SheetContentProperty =
        BindableProperty.Create(nameof(SheetContent), typeof(View), typeof(DraggableSheetPage), null);

    public static readonly BindableProperty SheetTitleProperty =
        BindableProperty.Create(nameof(SheetTitle), typeof(string), typeof(DraggableSheetPage), string.Empty);

    public View SheetContent { get => (View)GetValue(SheetContentProperty); set => SetValue(SheetContentProperty, value); }
    public string SheetTitle { get => (string)GetValue(SheetTitleProperty); set => SetValue(SheetTitleProperty, value); }

    public LanguageService LangService => LanguageService.Instance;
    public Grid PageLayout { get; private set; }

    public DraggableSheetPage()
    {
        // Semi-transparent black behind the card dims the page underneath.
        BackgroundColor = Color.FromArgb("#80000000");

        var pill = new Border
        {
            WidthRequest = 40,
            HeightRequest = 5,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("DragPillCornerRadius") }
        };
        pill.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

        _Title = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
        _Title.SetDynamicResource(Label.TextColorProperty, "TextColor");
        _ContentContainer = new ContentView();

        _SheetLayout = new Grid
        {
            RowDefinitions = Rows.Define(Auto, Auto, Star),
            RowSpacing = 8,
            Children =
            {
                pill.Row(0).CenterHorizontal(),
                _Title.Row(1),
                _ContentContainer.Row(2)
            }
        };

        var radius = RUtils.GetInt("PopupPageCornerRadius");
        // Only the top corners are rounded, because the card sits flush on the bottom edge.
        _Sheet = new Border
        {
            Padding = new Thickness(16, 8, 16, 16),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(radius, radius, 0, 0) },
            VerticalOptions = LayoutOptions.End,
            Content = _SheetLayout
        };
        _Sheet.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupColor");

        var pan = new PanGestureRecognizer();
        pan.PanUpdated += SheetPanned;
        _Sheet.GestureRecognizers.Add(pan);

        PageLayout = new Grid { Children = { _Sheet } };
        Content = PageLayout;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resetting here lets a page instance that was dismissed earlier be shown and dismissed
        // again, with the card back in place.
        _IsDismissing = false;
        _Sheet.TranslationY = 0;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == SheetContentProperty.PropertyName)
            _ContentContainer.Content = SheetContent;
        else if (propertyName == SheetTitleProperty.PropertyName)
            _Title.Text = SheetTitle;
    }

    public virtual void Dismiss()
    {
        if (_IsDismissing)
            return;
        _IsDismissing = true;
        // The card slides down by its own height, which takes it off screen, before the pop. The
        // ModalStack check skips the pop when this page is no longer modal.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await _Sheet.TranslateTo(0, _Sheet.Height, 150);
            if (Navigation.ModalStack.Contains(this))
                await Navigation.PopModalAsync();
        });
    }

    protected override bool OnBackButtonPressed()
    {
        Dismiss();
        // Returning true consumes the back press, so the platform does not pop the page at once
        // and the slide animation still plays.
        return true;
    }

    private void SheetPanned(object? sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            case GestureStatus.Running:
                // The value is clamped at 0, so the card follows downward drags only and an upward
                // drag leaves it at rest. TotalY is measured from the start of the gesture.
                _Sheet.TranslationY = Math.Max(0, e.TotalY);
                break;
            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                // For example, a drag released at 140 closes the sheet, while a drag released at
                // 60 animates the card back to 0 over 150 ms.
                if (_Sheet.TranslationY >= DismissDistance)
                    Dismiss();
                else
                    _Sheet.TranslateTo(0, 0, 150);
                break;
        }
    }
}
