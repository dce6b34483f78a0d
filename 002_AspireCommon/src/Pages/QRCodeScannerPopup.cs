/*
 * Presents a bottom-sheet popup with an instruction label and a close button on top, a QR scanner
 * view in the middle and a help button below. Scanning runs only while the popup is on screen:
 * appearing starts the scanner and tracks display changes, and disappearing stops both. The first
 * non-empty scan goes to ScannedCode handlers, and then the popup closes itself. A denied camera
 * permission shows an alert and closes it too. The scanner height follows the display size and
 * orientation.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Aspire.Common.Components;
using Aspire.Common.PlatformViews;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Plugin;
using Aspire.Plugin.Models;
using Aspire.Plugin.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
    public class QRCodeScannerPopupPage : PopupPage
    {
        /// <summary>
        /// The property is bindable so that callers can set or bind the text, and OnPropertyChanged
        /// copies each new value into the label.
        /// </summary>
        public static BindableProperty InstructionsProperty = BindableProperty.Create("Instructions", typeof(string), typeof(QRCodeScannerPopupPage), null, BindingMode.OneWay);
        public string Instructions
        {
            get { return (string)GetValue(InstructionsProperty); }
            set { SetValue(InstructionsProperty, value); }
        }

        private readonly Grid _ContentLayout = new Grid() { RowDefinitions = Rows.Define(50, Star, Auto), RowSpacing = 8 };
        private readonly Label _Instructions = new Label() { FontSize = 16, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, TextColor = ColorUtils.AppColor("TextColor") };
        private readonly QRScannerView _ScannerView = new QRScannerView();
        private readonly CommonButton _Close = new CommonButton() { ButtonType = CommonButtonType.Outlined, Icon = IconSet.fas_Xmark, ForegroundColor = ColorUtils.AppColor("TextColor") };
        private readonly CommonButton _Help = new CommonButton() { ButtonType = CommonButtonType.Outlined, Icon = IconSet.fas_Question, ForegroundColor = ColorUtils.AppColor("TextColor") };
        /// <summary>
        /// Raised with the scan result just before the popup closes. It is a public delegate field,
        /// so callers attach handlers to it directly.
        /// </summary>
        public EventHandler<QRScanEventArgs> ScannedCode;

        public QRCodeScannerPopupPage()
        {
            ApplyScannerHeight();
            _ContentLayout.Add(_Instructions.CenterVertical().Row(0));
            // No row is set, so the close button takes Grid's default row 0 and shares it with the
            // instructions, aligned to the end.
            _ContentLayout.Add(_Close.End().CenterVertical());
            _ContentLayout.Add(_ScannerView.Row(1));
            _ContentLayout.Add(new HorizontalStackLayout() { Padding = new Thickness(0, 12, 0, 12), Spacing = 16, Children = { _Help } }.Row(2).Center());
            // Instructions still holds its default null at this point, so the label gets real text
            // only when the property changes later.
            _Instructions.Text = Instructions;
            PopupStyle = PopupStyle.BottomSheet;
            PopupContent = _ContentLayout;
            _ScannerView.CodeScanned += CodeScanned;
            _ScannerView.CameraPermissionResult += CameraPermissionResults;
            _Close.Clicked += Close;
            _Help.Clicked += Help;
        }

        ~QRCodeScannerPopupPage()
        {
            _ScannerView.CodeScanned -= CodeScanned;
            _ScannerView.CameraPermissionResult -= CameraPermissionResults;
            _Close.Clicked -= Close;
            _Help.Clicked -= Help;
            DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInforChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInforChanged;
            _ScannerView.StartScanning?.Invoke();
        }

        protected override void OnDisappearing()
        {
            _ScannerView.StopScanning?.Invoke();
            DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInforChanged;
            base.OnDisappearing();
        }

        private void CodeScanned(object sender, QRScanEventArgs e)
        {
            // Null or empty results are ignored, and the popup stays open until real content is
            // read.
            if (!String.IsNullOrEmpty(e.ScannedContent))
            {
                ScannedCode?.Invoke(this, e);
                Close(null, new EventArgs());
            }
        }

        private void CameraPermissionResults(object sender, CameraPermissionsEventArgs e)
        {
            // Only a refusal is acted on. The alert is shown through the application's main page
            // on the main thread, and the popup is closed after it is dismissed.
            if (!e.Granted)
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(LanguageService.Instance[LanguageServiceTags.CameraPermissions].ToString(), LanguageService.Instance[LanguageServiceTags.AllowCameraPermissions].ToString(), LanguageService.Instance[LanguageServiceTags.Dismiss].ToString());
                    Navigation.PopModalAsync();
                });
        }

        private void DisplayInforChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            ApplyScannerHeight();
        }

        private void ApplyScannerHeight()
        {
            var info = DeviceDisplay.Current.MainDisplayInfo;
            // Height is in pixels, and dividing by density gives device-independent units. For
            // example, 2400 px at density 3 is 800 units, which makes the scanner 400 tall in
            // portrait or 80 in landscape.
            var height = (info.Height) / info.Density;
            _ScannerView.HeightRequest = (info.Orientation == DisplayOrientation.Landscape) ? height * .1 : height * .5;
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            // The name is compared because this override sees every property change on the page,
            // not just Instructions.
            if (propertyName == InstructionsProperty.PropertyName)
                _Instructions.Text = this.Instructions;
        }

        void Close(object sender, EventArgs e) => Navigation.PopModalAsync();
     
        void Help(object sender, EventArgs e)
        {
            // Opens the help content for this page with fixed context options.
            AspireServices.OpenCaldanexHelp(this, new CaldanexHelpOptions()
            {
                ContextKeyword = "https://help.example/MobileQRCodeScannerPage",
                Token = "YOUR_HELP_TOKEN",
                ClientPin = "",
                SelectorCheckResult = ",-104501"
            });
        }
    }
}
