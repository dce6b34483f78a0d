/*
 * Displays one event's details and acts on them. The injected EventViewModel calls GotDetails once
 * details are loaded, which styles the main action button and hands the details to the shared
 * EventDetailsView. The button, take-test and unregister handlers are attached only while the page
 * is visible. The main button opens the event's join link, take-test navigates to the event's
 * test, and unregister reports its outcome through the status indicator before returning to the
 * previous page.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using System;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Layouts;

namespace Aspire.Common.Pages
{
    public class EventPage : BasePage
    {
        public EventViewModel ViewModel => BindingContext as EventViewModel;

        readonly IStatusIndicatorManager _statusIndicator;
        EventDetailsView _EventDetailsView = new EventDetailsView()
        {
            EventDetailsType = Views.EventDetailsType.Viewing
        };

        public EventPage(IStatusIndicatorManager statusIndicator, IAnnouncementService annoucementService, EventViewModel viewModel)
        : base(statusIndicator, annoucementService, true)
        {
            _statusIndicator = statusIndicator;
            BindingContext = viewModel;
            // The view model invokes this delegate when details arrive, so the details view stays
            // empty until then.
            viewModel.GotDetails = GotDetails;
            NavBar.IsBackEnabled = true;
            PageTitle.Text = LangService["Event"];
            Page.Content = _EventDetailsView;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Handlers are attached here and detached in OnDisappearing, so repeated appearances
            // do not stack duplicate subscriptions.
            this._EventDetailsView.MainActionButton.Clicked += ActionButtonClicked;
            this._EventDetailsView.TakeTestClicked += TakeTest;
            this._EventDetailsView.UnregisterClicked += Unregister;
        }
        protected override void OnDisappearing()
        {
            this._EventDetailsView.MainActionButton.Clicked -= ActionButtonClicked;
            this._EventDetailsView.TakeTestClicked -= TakeTest;
            this._EventDetailsView.UnregisterClicked -= Unregister;
            base.OnDisappearing();
        }
        void GotDetails()
        {
            this._EventDetailsView.MainActionButton.ForegroundColor = Colors.White;
            // Only events with a join link get the green, link-iconed "JoinEvent" button. Without
            // a link the button keeps its existing text and icon but still becomes extended with a
            // white foreground.
            if(string.IsNullOrEmpty(ViewModel.EventDetails.JoinURL) == false)
            {
                this._EventDetailsView.MainActionButton.Icon = IconSet.fas_Link;
                this._EventDetailsView.MainActionButton.Text = LangService["JoinEvent"];
                _EventDetailsView.MainActionButton.BackgroundColor = Colors.Green;
            }
            this._EventDetailsView.MainActionButton.ButtonType = FABType.Extended;
            _EventDetailsView.EventDetails = ViewModel.EventDetails;
            // Moves the details view's kebab menu into the navigation bar's actions area, aligned
            // to the end.
            NavBar.ActionsView = _EventDetailsView.KebabMenuContainer.End();
        }

        async void Unregister(object sender, EventArgs e)
        {
            _statusIndicator.ShowLoadingWithStatus(new System.WeakReference<IStatusReadyPage>(this), LangService["Loading"]);
            if(await ViewModel.UnregisterFromEvent(this._EventDetailsView.EventDetails) == true)
            {
                _statusIndicator.ShowCompletedWithStatus(new System.WeakReference<IStatusReadyPage>(this), LangService["Unregistered"]);
            }
            else
            {
                _statusIndicator.ShowErrorWithStatus(new System.WeakReference<IStatusReadyPage>(this), LangService["Error"]);
            }
            // Success and failure both end by leaving the page. A background task waits 1000 ms so
            // the status stays readable for about a second. It then returns to the main thread,
            // which UI and navigation calls need, to dismiss the indicator and pop.
            _ = Task.Run(async () =>
               {
                   await Task.Delay(1000);
                   MainThread.BeginInvokeOnMainThread(async ()  =>
                     {
                       _statusIndicator.Dismiss();
                       await Navigation.PopAsync();
                   });
               });
        }

        void TakeTest (object sender, EventArgs e)
        {
            if(ViewModel.EventDetails != null)
            {
                // Only runs once details are loaded; a tap before GotDetails has filled them does
                // nothing.
                NavUtils.NavigateToTestWithId((int)ViewModel.EventDetails.TestId, this);
            }
        }

        async void ActionButtonClicked(object sender, EventArgs e)
        {
            // With no details or no link, a tap does nothing. A malformed link makes the Uri
            // constructor throw; the catch logs the raw link and shows it in an alert instead of
            // letting the exception escape.
            if (ViewModel.EventDetails != null && string.IsNullOrEmpty(ViewModel.EventDetails.JoinURL) == false)
            {
                try 
                {
                    var url = new Uri(ViewModel.EventDetails.JoinURL);
                    await Launcher.Default.OpenAsync(url);
                }
                catch (Exception ex)
                {
                    AppLogger.LogInformation("LogToCloud", "ActionButtonClicked", $"CAUGHT EXCEPTION BAD EVENT URL >>> {ViewModel.EventDetails.JoinURL}, Exception >>> {ex}");
                    await DisplayAlert(LangService["Error"], LangService["Could not open link"] + " " + ViewModel.EventDetails.JoinURL, LangService["OK"]);
                }
            }
        }
    }
}
