/*
 * Plays a learning-plan step's recorded video and lets the user delete it. OnAppearing loads the
 * URL from the view model, and OnDisappearing pauses playback. Delete asks for confirmation, shows
 * a loading status and awaits the view model's DeleteVideo. It then shows success or error and,
 * after a short delay, dismisses the status and pops the page only on success.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Services.Remote;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
  public class VideoPreviewPopupPage : BasePage
  {
    private readonly IStatusIndicatorManager _statusIndicator;
    private readonly Grid _ContentLayout;
    private readonly VideoPlayerControl _VideoPreview;
    private readonly FAB _Delete;

    private VideoPreviewViewModel _ViewModel => (VideoPreviewViewModel)BindingContext;

    public VideoPreviewPopupPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, VideoPreviewViewModel viewModel) : base(statusIndicator, announcementService, true)
    {
      // The video fills the star row; the delete button takes its natural height in the Auto row
      // below.
      _ContentLayout = new Grid
      {
        RowDefinitions = Rows.Define(Star, Auto),
        RowSpacing = 8,
        Padding = new Thickness(16, 8, 16, 16),
      };

      _VideoPreview = new VideoPlayerControl();

      _Delete = new FAB
      {
        Text = LanguageService.Instance["Delete"].ToString(),
        ForegroundColor = Colors.White,
        BackgroundColor = Colors.Red,
        ButtonType = FABType.Extended,
      };

      _statusIndicator = statusIndicator;
      BindingContext = viewModel;

      PageTitle.Text = LanguageService.Instance["VideoPreview"].ToString();
      NavBar.IsBackEnabled = true;

      _ContentLayout.Children.Add(_VideoPreview.Row(0));
      _ContentLayout.Children.Add(_Delete.Row(1));

      Page.Content = _ContentLayout;

      _Delete.Clicked += Delete;
    }

    ~VideoPreviewPopupPage()
    {
      _Delete.Clicked -= Delete;
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // The source is set on every appearing from the step's progress text, through the view
      // model.
      _VideoPreview.Source = _ViewModel.VideoURL();
    }

    protected override void OnDisappearing()
    {
      // Pauses before the base handler runs, so playback stops when the user navigates away.
      _VideoPreview.Pause();
      base.OnDisappearing();
    }

    private async void Delete(object? sender, EventArgs e)
    {
      bool response = await DisplayAlert(LangService["Delete"], LangService["Are you sure you want to delete?"], LangService["Yes"], LangService["No"]);

      // Answering "No" leaves the page without showing any status.
      if (response == false)
      {
        return;
      }

      _statusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Deleting"].ToString());

      bool deleted = await _ViewModel.DeleteVideo();
      int dismissIntervalMs;

      // Success stays on screen for 1000 ms and an error for 1500 ms before it is dismissed.
      if (deleted)
      {
        dismissIntervalMs = 1000;
        _statusIndicator.ShowCompletedWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Deleted"].ToString());
      }
      else
      {
        dismissIntervalMs = 1500;
        _statusIndicator.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Error"].ToString());
      }

      // The delay runs on a pool thread and the UI work is posted to the main thread. The page is
      // popped only after a successful delete, so after a failure the user stays on it.
      _ = Task.Run(async () =>
      {
        await Task.Delay(dismissIntervalMs);
        MainThread.BeginInvokeOnMainThread(() =>
        {
          _statusIndicator.Dismiss();

          if (deleted)
          {
            Navigation.PopAsync();
          }
        });
      });
    }
  }
}
