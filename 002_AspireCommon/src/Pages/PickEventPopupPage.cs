/*
 * Shows a centered popup that lists the events for one tag, opens one event's details and
 * registers the user for it. A fixed 50-unit navigation row sits above a single body slot in row
 * 1. That slot holds the refreshable event list, a no-events message or the details view, and the
 * page swaps between them. The corner icon's `Icon` value records which screen is showing: a red X
 * means the list, so tapping closes the popup, and a left chevron means details, so tapping goes
 * back. Setting the view model's `IsRefreshing` to true, in `OnAppearing` and on going back,
 * starts the refresh command through the binding, and that command reloads the events.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class PickEventPopupPage : PopupPage
{
    /// <summary>
    /// Shows loading, completed and error overlays; each call gets a weak reference to this page.
    /// </summary>
    private readonly IStatusIndicatorManager _statusIndicator;

    private readonly Grid _ContentLayout;
    private readonly Grid _Nav;
    private readonly Label _Title;
    private readonly RefreshView _RefreshView;
    private readonly CollectionView _EventsCollection;
    private readonly EventDetailsView _EventDetailsView;
    private readonly IconImage _CloseIcon;
    private readonly Grid _NoEventsUI;

    /// <summary>
    /// Casts on every read, so replacing BindingContext with another type makes this throw
    /// InvalidCastException.
    /// </summary>
    private PickEventViewModel _PickedEventViewModel => (PickEventViewModel)BindingContext;

    public PickEventPopupPage(IStatusIndicatorManager statusIndicator, PickEventViewModel pickEventViewModel)
    {
        // Row 0 is the 50-unit nav bar; the star row 1 holds whichever body view is current.
        _ContentLayout = new Grid
        {
            RowDefinitions = Rows.Define(50, Star)
        };

        // The same icon moves between column 0 (back, on details) and column 2 (close, on the
        // list); the title stays in column 1.
        _Nav = new Grid
        {
            ColumnDefinitions = Columns.Define(30, Star, 30)
        };

        _Title = new()
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center
        };

        _RefreshView = new RefreshView();

        _EventsCollection = new()
        {
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 8.0 }
        };

        _EventDetailsView = new EventDetailsView
        {
            EventDetailsType = EventDetailsType.Register
        };

        _CloseIcon = new()
        {
            VerticalOptions = LayoutOptions.Center,
            Icon = IconSet.fas_Xmark,
            IconColor = Colors.Red,
            IconSize = 25,
        };

        // Shown in row 1 instead of the refresh view when a reload returns zero events.
        _NoEventsUI = new Grid
        {
            Padding = 16,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                new Label
                {
                    Text = LanguageService.Instance["NoTagEvents"].ToString(),
                    FontSize = 21,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
            }
        };

        // Plays a short press animation, 62 ms down to 0.8 and 62 ms back, before acting on the
        // icon's current state.
        _CloseIcon.TapGesture(async () =>
        {
            await _CloseIcon.ScaleTo(0.8, 62);
            await _CloseIcon.ScaleTo(1, 62);
            DealWithCloseAction();
        });

        _Title.Text = LangService["PickEvent"].ToString();

        _Nav.Children.Add(_Title.Column(1));
        _Nav.Children.Add(_CloseIcon.Column(2));

        _ContentLayout.Children.Add(_Nav.Row(0));

        _statusIndicator = statusIndicator;

        BindingContext = pickEventViewModel;

        // Resolves against the view model's ObservableCollection, so the Clear and Add calls in
        // GetEvents update the list as they happen.
        _EventsCollection.SetBinding(ItemsView.ItemsSourceProperty, "Events");
        _EventsCollection.ItemTemplate = new DataTemplate(() =>
        {
            var cell = new PickEventCardView();
            // "." binds each card to its whole event item; UserPickedEvent later reads that item
            // from the card.
            cell.SetBinding(PickEventCardView.PickEventProperty, ".");
            cell.SetDynamicResource(PickEventCardView.CardColorProperty, "CardColor");
            cell.SetDynamicResource(PickEventCardView.ContentColorProperty, "TextColor");
            cell.Clicked += UserPickedEvent;
            return cell;
        });

        _RefreshView.Content = new Grid
        {
            Padding = 8,
            Children =
            {
                _EventsCollection
            }
        };

        // Setting IsRefreshing to true on the view model runs the Command below, and GetEvents
        // sets it back to false, which ends the spinner.
        _RefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

        _RefreshView.Command = new Command(async () =>
        {
            _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"].ToString());

            await _PickedEventViewModel.GetEvents();
            _statusIndicator.Dismiss();

            // Removes both possible bodies before adding one, so row 1 ends with exactly one child
            // whichever was shown before.
            _ContentLayout.Children.Remove(_RefreshView);
            _ContentLayout.Children.Remove(_NoEventsUI);

            if (_PickedEventViewModel.Events.Count > 0)
            {
                _ContentLayout.Children.Add(_RefreshView.Row(1));
            }
            else
            {
                _ContentLayout.Children.Add(_NoEventsUI.Row(1).Center());
            }
        });

        // The details view's button is set up once here; each tap goes to RegisterForEvent.
        _EventDetailsView.MainActionButton.BackgroundColor = ColorUtils.AppColor("CaldanexBlue");
        _EventDetailsView.MainActionButton.Icon = IconSet.fas_Pen_Swirl;
        _EventDetailsView.MainActionButton.Text = LangService["Register"].ToString();
        _EventDetailsView.MainActionButton.ForegroundColor = Colors.White;
        _EventDetailsView.MainActionButton.Clicked += RegisterForEvent;
        _EventDetailsView.MainActionButton.ButtonType = FABType.Extended;

        // The list starts empty; OnAppearing triggers the first load.
        _ContentLayout.Children.Add(_RefreshView.Row(1));

        PopupStyle = PopupStyle.Center;

        PopupContent = _ContentLayout;
    }

    /// <summary>
    /// Branches on the icon's state: X closes the modal, and chevron swaps the details view back to
    /// the list.
    /// </summary>
    private async void DealWithCloseAction()
    {
        if (_CloseIcon.Icon == IconSet.fas_Xmark)
        {
            await Navigation.PopModalAsync();
        }
        else if (_CloseIcon.Icon == IconSet.fas_Chevron_Left)
        {
            await _EventDetailsView.FadeTo(0, 40);
            _ContentLayout.Children.Remove(_EventDetailsView);

            _ContentLayout.Children.Add(_RefreshView.Row(1));
            // Restores the list's opacity, which UserPickedEvent faded to 0.
            await _RefreshView.FadeTo(1, 40);

            _CloseIcon.Icon = IconSet.fas_Xmark;
            _CloseIcon.IconColor = Colors.Red;

            _Title.Text = LangService["PickEvent"].ToString();
            // Updates the attached column on the icon, which is already in _Nav, moving it back to
            // the right.
            _CloseIcon.Column(2);

            // Reloads the list through the refresh binding, which also re-checks the empty case.
            _PickedEventViewModel.IsRefreshing = true;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Starts the initial load through the RefreshView binding.
        _PickedEventViewModel.IsRefreshing = true;
    }

    private async void UserPickedEvent(object? sender, EventArgs e)
    {
        // Ignores senders that aren't cards or cards with no event bound.
        if (sender is PickEventCardView senderView)
        {
            if (senderView.PickEvent != null)
            {
                _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"].ToString());

                var evntDetails = await _PickedEventViewModel.GetEventDetailsForEventID(senderView.PickEvent.EventID);

                await _RefreshView.FadeTo(0, 40);
                _statusIndicator.Dismiss();

                _Title.Text = LangService["EventDetails"].ToString();

                // Sets opacity back to 1 after the details view was added, undoing the fade to 0
                // from an earlier back action.
                _EventDetailsView.Opacity = 0;
                _ContentLayout.Children.Remove(_RefreshView);

                _ContentLayout.Children.Add(_EventDetailsView.Row(1));
                _EventDetailsView.Opacity = 1;
                _EventDetailsView.EventDetails = evntDetails;


                _CloseIcon.Icon = IconSet.fas_Chevron_Left;
                _CloseIcon.IconColor = ColorUtils.AppColor("CaldanexBlue");

                // Moving the icon to column 0 with a chevron puts DealWithCloseAction into its
                // back branch.
                _CloseIcon.Column(0);
            }
        }
    }

    private async void RegisterForEvent(object? sender, EventArgs e)
    {
        _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"].ToString());

        // Registers for whichever event details are currently shown.
        var result = await _PickedEventViewModel.RegisterForEvent(_EventDetailsView.EventDetails);

        if (result)
        {
            _statusIndicator.ShowCompletedWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Registered"].ToString());
        }
        else
        {
            _statusIndicator.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Error"].ToString());
        }

        // After about one second the overlay is dismissed and the popup closes, on success or
        // failure; UI calls are sent back to the main thread.
        _ = Task.Run(async () =>
        {
            await Task.Delay(1000);

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _statusIndicator.Dismiss();

                await Navigation.PopModalAsync();
            });
        });
    }
}
