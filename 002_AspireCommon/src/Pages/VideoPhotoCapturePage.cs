/*
 * Builds a draggable sheet where the user captures a photo or video, previews it and uploads it
 * through the view model. The constructor fills a content grid with a capture view that covers
 * both rows and a 100-high controls row, and it hooks the view model's callbacks for websocket
 * status, errors and dismissal. OnAppearing copies the title and capture type from the view model,
 * adds the matching preview and starts the websocket when a deep-link query is present. A capture
 * callback fades out and removes the capture view and loads the saved file into the preview. The
 * action button brings the capture view back, and the upload button sends the last saved path.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
  public class VideoPhotoCapturePage : DraggableSheetPage
  {
    private readonly IStatusIndicatorManager _statusIndicator;
    private HorizontalStackLayout _wbStatusContainer;
    private Image _wbStatusImg;
    private Label _wbStatusLabel;
    private Grid _contentGrid;
    private Grid _controlsContainer;
    private Image _imagePreview;
    private MediaElement _videoPreview;
    private FAB _actionButton;
    private Button _uploadButton;
    private ACameraView _theCaptureView;
    private Aspire.Common.Services.LanguageService _LangService => Aspire.Common.Services.LanguageService.Instance;

    private VideoPhotoCaptureViewModel ViewModel => (VideoPhotoCaptureViewModel)BindingContext;

    public VideoPhotoCapturePage(IStatusIndicatorManager statusIndicator, VideoPhotoCaptureViewModel viewModel, Action succesfullyFinished = null)
    {
      _wbStatusContainer = new HorizontalStackLayout
      {
        Spacing = 8,
        HorizontalOptions = LayoutOptions.Center
      };

      _wbStatusImg = new Image
      {
        VerticalOptions = LayoutOptions.Center
      };

      _wbStatusLabel = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        FontSize = 16
      };

      // Row 0 is the flexible preview area; row 1 is fixed at 100 to match the height of the
      // controls container.
      _contentGrid = new Grid
      {
        RowDefinitions = Rows.Define(Star, 100)
      };

      // Starts fully transparent and is faded in by SetupWorkflowUI. Its columns are the status on
      // the left, a fixed 80-wide action button in the centre and the upload button on the right.
      _controlsContainer = new Grid
      {
        Opacity = 0,
        ColumnSpacing = 8,
        Padding = 8,
        ColumnDefinitions = Columns.Define(Star, 80, Star),
        HeightRequest = 100
      };

      _imagePreview = new Image
      {
        Aspect = Aspect.AspectFit
      };

      _videoPreview = new MediaElement();

      _uploadButton = new Button
      {
        VerticalOptions = LayoutOptions.Center
      };

      _theCaptureView = new ACameraView();

      _statusIndicator = statusIndicator;

      // Must be set before the callback assignments below, because ViewModel is a cast of
      // BindingContext.
      BindingContext = viewModel;

      _actionButton = new FAB();
      _actionButton.ButtonType = FABType.Regular;
      _actionButton.SetDynamicResource(FAB.ForegroundColorProperty, "TextColor");

      ViewModel.WebSocketConnected = () =>
      {
        UpdateWebSocketStatus(IconSet.fas_Circle_Check, LangService["Connected"].ToString(), Colors.Green);
      };

      ViewModel.WebSocketDisconnected = () =>
      {
        UpdateWebSocketStatus(IconSet.fas_Circle_Xmark, LangService["Disconnected"].ToString(), Colors.Red);
      };

      // The error is shown for the given localization key and dismissed after 2000 ms. The delay
      // runs on a pool thread, so the dismiss is posted back to the main thread.
      ViewModel.ShowErrorWithKey = (string localizationKey) =>
      {
        _statusIndicator.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(this), _LangService[localizationKey].ToString());
        Task.Run(async () =>
        {
          await Task.Delay(2000);
          MainThread.BeginInvokeOnMainThread(_statusIndicator.Dismiss);
        });
      };

      // After a successful upload, the caller's callback runs first and the success alert is
      // awaited before the sheet closes.
      ViewModel.DismissPage = async(bool uploadedFile) =>
      {
        if (uploadedFile)
        {
          succesfullyFinished?.Invoke();
          await DisplayAlert(LangService["Success"].ToString(), LangService["FileUploadedSuccessfully"].ToString(), LangService["Dismiss"].ToString());
        }
        base.Dismiss();
      };

      _wbStatusContainer.Children.Add(_wbStatusImg.Column(0));
      _wbStatusContainer.Children.Add(_wbStatusLabel.Column(1));

      _controlsContainer.Children.Add(_wbStatusContainer.Column(0));
      _controlsContainer.Children.Add(_actionButton.Column(1));
      _controlsContainer.Children.Add(_uploadButton.Column(2));

      _uploadButton.Clicked += _uploadButton_Clicked;

      // The capture view spans both rows at ZIndex 1, so while it is present it covers the preview
      // and the controls.
      _contentGrid.Children.Add(_theCaptureView.Row(0).RowSpan(2).ZIndex(1));
      _contentGrid.Children.Add(_controlsContainer.Row(1));

      SheetContent = _contentGrid;

      _theCaptureView.TookPhoto = TookPhoto;
      _theCaptureView.TookVideo = TookVideo;
    }

    /// <summary>
    /// Closes the view model's websocket before the base class dismisses the sheet.
    /// </summary>
    public override void Dismiss()
    {
      ViewModel.CloseWebSocket();
      base.Dismiss();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // These values are read again on each appearing, and SetupWorkflowUI adds the preview that
      // fits the capture type.
      SheetTitle = ViewModel.Title;
      _theCaptureView.CaptureType = ViewModel.CaptureType;
      SetupWorkflowUI();

      // The websocket is only started when a deep-link query is set.
      if (string.IsNullOrEmpty(ViewModel.DeepLinkQuery) == false)
      {
        ViewModel.StartWebSocket();
      }
    }

    /// <summary>
    /// Path of the latest capture. It stays empty until TookPhoto or TookVideo runs and is passed
    /// as-is to Upload.
    /// </summary>
    private string _currentAssetPath = "";

    private void _uploadButton_Clicked(object? sender, EventArgs e)
    {
      // The button text acts as state: only the "Upload" text starts an upload. While the text
      // reads "Uploading", taps do nothing, and the completion callback restores the text.
      if (_uploadButton.Text == LangService["Upload"].ToString())
      {
        _uploadButton.Text = LangService["Uploading"].ToString();
        ViewModel.Upload(_currentAssetPath, () =>
        {
          _uploadButton.Text = LangService["Upload"].ToString();
        });
      }
    }

    void TookPhoto(string savedPath)
    {
      RemoveCaptureView();
      _currentAssetPath = savedPath;
      _imagePreview.Behaviors.Clear();
      // The preview height is the grid height minus the 100-high controls row; for example, an
      // 800-high grid gives a 700-high image.
      _imagePreview.HeightRequest = _contentGrid.Height - 100;
      _imagePreview.Source = ImageSource.FromFile(savedPath);
    }

    void TookVideo(string savedPath)
    {
      RemoveCaptureView();
      _currentAssetPath = savedPath;
      _videoPreview.Source = MediaSource.FromFile(savedPath);
    }

    /// <summary>
    /// Because the method is async void, callers return at once and the view is removed only after
    /// the 250 ms fade.
    /// </summary>
    private async void RemoveCaptureView()
    {
      await _theCaptureView.FadeTo(0, 250);
      _contentGrid.Children.Remove(_theCaptureView);
    }

    private async void BringBackCaptureView()
    {
      // Re-adds the view with the same row span and ZIndex as the constructor, so it again covers
      // the preview and the controls.
      _contentGrid.Children.Add(_theCaptureView.Row(0).RowSpan(2).ZIndex(1));
      await _theCaptureView.FadeTo(1, 250);
    }

    public async void UpdateWebSocketStatus(IconSet glyph, string label, Color color)
    {
      // Fades out while the icon, label text and colour are swapped, then fades back in over 500
      // ms.
      _wbStatusContainer.FadeTo(0, 500);

      _wbStatusImg.Source = UIUtils.FontAwesomeSolidIcon(glyph, color, 20);
      _wbStatusLabel.Text = label;
      _wbStatusLabel.TextColor = color;

      await _wbStatusContainer.FadeTo(1, 500);
    }

    public void SetupWorkflowUI()
    {
      _actionButton.BackgroundColor = ColorUtils.AppColor("Primary");
      _uploadButton.Text = LangService["Upload"].ToString();
      _uploadButton.BackgroundColor = Colors.Green;
      _uploadButton.TextColor = Colors.White;

      // Only Video and Photo add a preview. For any other capture type, row 0 stays without a
      // preview and the action icon is left unchanged.
      if (ViewModel.CaptureType == MRCaptureType.Video)
      {
        _contentGrid.Children.Add(_videoPreview.Row(0).ZIndex(0));
        _actionButton.Icon = IconSet.fas_Video;
      }
      else if (ViewModel.CaptureType == MRCaptureType.Photo)
      {
        _contentGrid.Children.Add(_imagePreview.Row(0).ZIndex(0));
        _actionButton.Icon = IconSet.fas_Camera;
      }

      // Detaching before attaching keeps a single handler, even though SetupWorkflowUI runs on
      // every appearing.
      _actionButton.Clicked -= ActionClicked; _actionButton.Clicked += ActionClicked;
      _controlsContainer.FadeTo(1, 250);
    }

    private void ActionClicked(object? sender, EventArgs e)
    {
      // The action button only restores the capture view; the capture itself is reported through
      // the TookPhoto and TookVideo callbacks.
      BringBackCaptureView();
    }
  }
}
