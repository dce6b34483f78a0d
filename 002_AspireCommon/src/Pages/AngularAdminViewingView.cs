/*
 * Shows an admin web page in a hybrid web view under a slim title bar, and acts on messages the
 * page's JavaScript sends back. Each navigation passes through a debouncer that runs scripts to
 * hide the site's own header and restyle modals for a phone screen. A message can print an
 * attendee list, save a PNG the page produced, or ask the user to rotate when an editor opens in
 * portrait. In landscape the title bar is hidden and the web view fills the screen, and portrait
 * restores the bar.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.Devices;
using Aspire.Plugin.Services;
using static Aspire.Common.Services.Remote.MobileRequest;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
    public partial class AngularAdminViewingView : ContentView, IStatusReadyPage
    {
        public Grid PageLayout
        {
            get; set;
        }
        readonly IStatusIndicatorManager _statusIndicator;
        readonly ITrainingService _TrainingService;
        readonly Debouncer _CleanUpDebounce;
        readonly LanguageService LangService = LanguageService.Instance;
        readonly Border _SimpleNav;
        readonly Border _BackButtonContainer;
        readonly IconImage _BackImage;
        readonly IconImage _HelpImage;
        readonly Label _PageTitle;
        readonly AngularWebviewView _AngView;
        /// <summary>
        /// Set when the rotate prompt is shown, so that turning to landscape later dismisses that
        /// prompt in DisplayChanged.
        /// </summary>
        bool _showingRotate = false;
        /// <summary>
        /// Blocks new print or save requests from the page while one is still running; it is
        /// cleared after the awaited call returns.
        /// </summary>
        bool _alreadyDoingAction = false;

        public AngularAdminViewingView(IStatusIndicatorManager statusIndicator, ITrainingService trainingService, IStatusReadyPage parent, string endpoint, string title,
            Action? openFlyout = null, bool canAutoPlayVideo = true, bool isFromModal = false, bool isOnDashboardInPlace = false)
        {
            _statusIndicator = statusIndicator;
            _TrainingService = trainingService;
            _CleanUpDebounce = new Debouncer(0.5);

            // Shows a menu icon when a flyout action is given and a back chevron otherwise,
            // matching what a tap does below.
            _BackImage = new IconImage
            {
                Icon = openFlyout != null ? IconSet.fas_Bars : IconSet.fas_Chevron_Left,
                IconSize = 25,
                IconColor = ColorUtils.AppColor("TextColor")
            };
            _BackButtonContainer = new Border
            {
                Stroke = Colors.Transparent,
                BackgroundColor = Colors.Transparent,
                WidthRequest = 30,
                HeightRequest = 30,
                Content = _BackImage
            };
            // The tap plays a short shrink-and-restore animation, then opens the flyout if one was
            // given, else pops the modal stack when opened from a modal, else pops the navigation
            // stack.
            _BackButtonContainer.TapGesture(async () =>
            {
                await _BackButtonContainer.ScaleTo(0.95, 70);
                await _BackButtonContainer.ScaleTo(1, 70);

                if (openFlyout != null)
                    openFlyout();
                else if (isFromModal)
                    await Navigation.PopModalAsync();
                else
                    await Navigation.PopAsync();
            });

            _PageTitle = new Label
            {
                Text = title,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorUtils.AppColor("TextColor")
            };

            _SimpleNav = new Border
            {
                Padding = 8,
                StrokeThickness = 0,
                BackgroundColor = ColorUtils.AppColor("CardColor"),
                Content = new Grid
                {
                    ColumnDefinitions = Columns.Define(30, Star, 30),
                    Children = { _BackButtonContainer.Column(0), _PageTitle.Column(1).Center() }
                }
            };

            _AngView = new AngularWebviewView(statusIndicator, trainingService, parent, canAutoPlayVideo, isFromModal, isOnDashboardInPlace, endpoint);
            // Navigated drives the page cleanup and JSInvokedCSharp delivers the page's messages;
            // both come from the web view held by AngularWebviewView.
            _AngView.WebView.Navigated += Navigated;
            _AngView.WebView.JSInvokedCSharp += RunCSharpFromJS;
            // The display event is static, so it is attached only while the view is loaded and
            // detached on unload, which keeps a removed view from reacting to rotation.
            Loaded += (_, _) => DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;
            Unloaded += (_, _) => DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayChanged;

            PageLayout = new Grid
            {
                RowDefinitions = Rows.Define(Auto, Star),
                Children = { _SimpleNav.Row(0), _AngView.Row(1) }
            };
            Content = PageLayout;
        }

        /// <summary>
        /// In landscape the title bar is hidden and the web view moves to row 0, spanning both rows
        /// to fill the screen; in portrait it returns to row 1 under the visible bar.
        /// </summary>
        private void DisplayChanged(object? sender, DisplayInfoChangedEventArgs e)
        {
            if(_showingRotate)
            {
                if(e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
                    _statusIndicator.Dismiss();
            }
            
            if(e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                _SimpleNav.IsVisible = false;
                _AngView.Row(0).RowSpan(2);
            }
            else 
            {
                _SimpleNav.IsVisible = true;
                _AngView.Row(1).RowSpan(1);
            }
        }

        private void RunCSharpFromJS(object? sender, Plugin.JSInvokeCSharpEventArgs e)
        {
            // Ignores empty messages and any message that arrives while a print or save is in
            // progress; these checks run on the event's thread before the work moves to the main
            // thread.
            if(string.IsNullOrEmpty(e.Data) || _alreadyDoingAction) return;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // For example "print-42" parses to training 42 and prints its attendee list; a
                // suffix that is not a number matches no branch, so the message is dropped.
                if(e.Data.StartsWith("print-") && int.TryParse(e.Data.Replace("print-", ""), out var trainingId))
                {
                    _alreadyDoingAction = true;
                    await UIUtils.PrintAttendeeList(_statusIndicator, this, _TrainingService, trainingId);
                    _alreadyDoingAction = false;
                }
                else if (e.Data.StartsWith("data:image/png"))
                {
                    _alreadyDoingAction = true;
                    // The data URL prefix is removed so only the base64 payload is passed on,
                    // saved under the name "download" with a png extension.
                    var base64 = e.Data.Replace("data:image/png;base64,", "");
                    string fileExtention = "png";
                    await UIUtils.FileSave(_statusIndicator, this, "download", fileExtention, base64);
                    _alreadyDoingAction = false;
                }
                else if (e.Data == "editor-present")
                {
                    if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                    {
                        _showingRotate = true;
                        _statusIndicator.ShowRotateWithStatus(new(this), LangService["RotateForBestExp"].ToString());
                    }
                }
            });
        }

        void Navigated(object? sender, Plugin.HybridWebNavigationEventArgs e)
        {   
            WebCleanUps();
        }

        void WebCleanUps()
        {
            // The scripts run through the debouncer created with 0.5 rather than directly on each
            // Navigated event, and their results are ignored.
            _CleanUpDebounce.Debounce(() =>
            {
                _AngView.WebView.EvaluteJavascript.Invoke("document.getElementById('header').style.display = 'none'", _ => { });
                _AngView.WebView.EvaluteJavascript.Invoke("document.body.classList.add('from-mobile-app')", _ => { });

                // Injects a style element that makes modal dialogs fill the full width and height
                // and adjusts a few fonts and widths for a small screen; each run appends another
                // such element to the head.
                _AngView.WebView.EvaluteJavascript.Invoke(@"
document.getElementById('header').style.display = 'none'; // hides navbar 
var styleStr = '.modal-dialog { width: 100% !important; max-width: 100% !important; margin: 0 !important; min-height: 100% !important; } .modal-dialog .modal-content { min-height: 100% !important; max-height: unset; }';
styleStr += 'aspire-test-edit-modal .modal-header { padding-bottom: 90px !important; }';
styleStr += 'aspire-event-details .dropdown-item span { font-size: 14px !important; }'; 
styleStr += '.course-detail-header-title { font-size: 16px !important; }';
styleStr += '.contactMessage { max-width: 100% !important; width: 100% !important; }';
styleStr += '.contactMessage textarea { max-width: 100% !important; width: 100% !important; }';

var head = document.getElementsByTagName('head')[0];

var style = document.createElement('style');
style.setAttribute('type', 'text/css');
style.innerHTML = styleStr;
head.appendChild(style);", _ => { });

            });
        }
    }   
}
