/*
 * Drives a bottom-sheet recorder. The user records audio, reviews it with playback controls, then
 * either retakes it or uploads it through AudioRecordingViewModel, which does the actual
 * recording, playback, upload and WebSocket work. The page swaps two control groups that share row
 * 1 of the root grid, fading one out before showing the other. It runs System.Timers timers whose
 * Elapsed handlers marshal onto the main thread to advance the time labels, the seek slider and
 * the amplitude meter. The record and play handlers branch on their button's current icon, which
 * serves as the state flag.
 */
using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

/// <summary>
/// BindingContext must be an AudioRecordingViewModel; ViewModel casts it on every access, so any
/// other BindingContext type makes each ViewModel call throw InvalidCastException.
/// </summary>
public class AudioRecordingPage : DraggableSheetPage
{
    private AudioRecordingViewModel ViewModel => (AudioRecordingViewModel)BindingContext;

    /// <summary>
    /// Becomes true only when the microphone permission request returns Granted, and nothing sets
    /// it back to false; RecordButton_Clicked refuses to record while it is false.
    /// </summary>
    private bool canRecord = false;

    // Timer for counting up the recording
    private System.Timers.Timer? currentTimer;

    // Timer for counting up the playback or updating the level meter
    private System.Timers.Timer? secondaryTimer;

    // Time since starting the recording
    private int _currentRecordingDurationMs = 0;

    // Current time of the playback
    private int _playbackPostionMs;

    // Total duration of the playback
    private int _playbackDurationMs;

    // Root Content
    readonly Grid _contentGrid;

    // WebSocket Status
    Grid? _statusLabel = null;

    // Amplitude Visualizer
    public AmplitudeVisualizer _amplitudeVisualizer;
    /// <summary>
    /// Draws _amplitudeVisualizer and repaints only when Invalidate is called, so every change to
    /// the visualizer is followed by Invalidate.
    /// </summary>
    readonly GraphicsView _amplitudeViewer;

    // Playback Container
    readonly Grid _playbackContainer;
    readonly Label _currentPlaybackTime;
    readonly Label _totalPlaybackTime;
    readonly Slider _seekSlider;
    /// <summary>
    /// Created in SetupPlaybackControls rather than in the constructor body, hence the
    /// null-forgiving initializer; its icon (Play or Pause) is the playback state.
    /// </summary>
    private FAB _playPauseButton = null!;
    readonly Button _retakeButton;
    readonly Button _saveButton;

    // Record Container
    readonly Grid _recordControlContainer;
    readonly Label _recordingTimeLabel;
    /// <summary>
    /// Created in SetupRecordControls; its icon doubles as the recording state, Stop while
    /// recording and Microphone otherwise.
    /// </summary>
    private FAB _recordButton = null!;

    /// <summary>
    /// Builds every control first, then assigns BindingContext before anything reads ViewModel,
    /// because the dismiss and WebSocket callbacks below are installed through that cast.
    /// </summary>
    public AudioRecordingPage(AudioRecordingViewModel viewModel)
    {
        // Initialize Components
        _contentGrid = new Grid()
        {
            RowDefinitions = Rows.Define(Star, Auto),
            RowSpacing = 16
        };

        _amplitudeVisualizer = new AmplitudeVisualizer();
        _amplitudeViewer = new GraphicsView {
            HeightRequest = 250,
        };

        // Rows hold the time labels and slider, then the retake and play buttons, then a
        // full-width upload button. The star widths make the slider span the middle 0.59 share,
        // and give retake (columns 0–1) and play (column 2) 0.33 each.
        _playbackContainer = new Grid()
        {
            RowDefinitions = Rows.Define(25, 90, 60),
            RowSpacing = 8,
            Margin = new Thickness(8,0,8,16),
            ColumnDefinitions = Columns.Define(
                new GridLength(0.2, GridUnitType.Star),
                new GridLength(0.13, GridUnitType.Star),
                new GridLength(0.33, GridUnitType.Star),
                new GridLength(0.13, GridUnitType.Star),
                new GridLength(0.2, GridUnitType.Star)
            )
        };

        _currentPlaybackTime = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 16
        };

        _totalPlaybackTime = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 16
        };

        _seekSlider = new Slider
        {
            ThumbColor = Colors.Red,
            MinimumTrackColor = Colors.Red
        };

        _retakeButton = new Button
        {
            Padding = new Thickness(4, 0, 4, 0),
            FontSize = 16,
            HeightRequest = 45,
            WidthRequest = 120,
            HorizontalOptions = LayoutOptions.Center,
        };

        _saveButton = new Button
        {
            BackgroundColor = Colors.Green,
            Padding = 0,
            FontSize = 20,
            HeightRequest = 45
        };

        _recordControlContainer = new Grid()
        {
            RowDefinitions = Rows.Define(25, Star),
            RowSpacing = 8,
            Margin = new Thickness(0, 0, 0, 16)
        };

        _recordingTimeLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 20,
        };

        // Setup Page
        BindingContext = viewModel;
        SheetTitle = LangService["AudioRecording"].ToString();

        // Setup PageViews
        _amplitudeViewer.Drawable = _amplitudeVisualizer;

        _contentGrid.Children.Add(_amplitudeViewer.Row(0));

        SetupPlaybackControls();
        SetupRecordControls();

        // The view model calls this to close the sheet. It goes straight to base.Dismiss, so
        // unlike the Dismiss override it does not call CloseWebSocket. After a successful upload
        // the sheet closes only once the alert is dismissed.
        ViewModel.DismissPage = async (uploadedFile) =>
        {
            StopTimer();
            if (uploadedFile) {
                await DisplayAlert(LangService["Success"].ToString(), LangService["FileUploadedSuccessfully"].ToString(), LangService["Dismiss"].ToString());
                base.Dismiss();
                return;
            }

            base.Dismiss();
        };

        // Both socket callbacks only swap the status badge; the view model decides when to raise
        // them.
        ViewModel.WebSocketConnected = () =>
        {
            UpdateSocketContainerStatus(LangService["Connected"].ToString(), Colors.Green, IconSet.fas_Circle_Check);
        };

        ViewModel.WebSocketDisconnected = () =>
        {
            UpdateSocketContainerStatus(LangService["Disconnected"].ToString(), Colors.Red, IconSet.fas_Circle_Xmark);
        };

        SheetContent = _contentGrid;
    }

    /// <summary>
    /// The container starts transparent and hidden, so the record controls own row 1 until a
    /// recording stops.
    /// </summary>
    private void SetupPlaybackControls()
    {
        _playPauseButton = new FAB
        {
            ButtonType = FABType.Regular,
        };
        _playPauseButton.Clicked += PlayPauseButton_Clicked;

        _retakeButton.Clicked += TrashButton_Clicked;
        _saveButton.Clicked += UploadButton_Clicked;

        // Both positions are still 0 here, so the labels show MillisToString(0) until a finished
        // recording supplies real values.
        _currentPlaybackTime.Text = StringUtils.MillisToString(_playbackPostionMs);
        _totalPlaybackTime.Text = StringUtils.MillisToString(_playbackDurationMs);
        
        _playPauseButton.Icon = IconSet.fas_Play;
        _playbackContainer.Children.Add(_currentPlaybackTime.Row(0).Column(0));
        _playbackContainer.Children.Add(_seekSlider.Row(0).Column(1).ColumnSpan(3));
        _playbackContainer.Children.Add(_totalPlaybackTime.Row(0).Column(4));

        _retakeButton.BackgroundColor = Colors.DarkGray;
        _retakeButton.TextColor = Colors.Black;
        _playPauseButton.ForegroundColor = Colors.Black;
        _playPauseButton.BackgroundColor = Colors.DarkGray;

        _retakeButton.Text = LangService["Retake"].ToString();
        _playbackContainer.Children.Add(_retakeButton.Row(1).Column(0).ColumnSpan(2));
        _playbackContainer.Children.Add(_playPauseButton.Row(1).Column(2));

        _saveButton.Text = LangService["Upload"].ToString();
        _playbackContainer.Children.Add(_saveButton.Row(2).Column(0).ColumnSpan(5));

        _playbackContainer.Opacity = 0;
        _playbackContainer.IsVisible = false;

        // A seek is applied only when a drag ends, so the playback timer's own Value updates never
        // trigger one.
        _seekSlider.DragCompleted += SeekSlider_DragCompleted;

        // Shares row 1 with the record container; visibility decides which group is shown.
        _contentGrid.Add(_playbackContainer.Row(1));
    }

    private void SetupRecordControls()
    {
        _recordButton = new FAB
        {
            ButtonType = FABType.Regular,
            ForegroundColor = Colors.White,
            BackgroundColor = Colors.Red,
            Icon = IconSet.fas_Microphone
        };

        _recordButton.Clicked += RecordButton_Clicked;

        _recordingTimeLabel.Text = StringUtils.MillisToString(_currentRecordingDurationMs);

        _recordControlContainer.Children.Add(_recordingTimeLabel.Row(0));
        _recordControlContainer.Children.Add(_recordButton.Row(1));
        _contentGrid.Add(_recordControlContainer.Row(1));
    }

    /// <summary>
    /// The old badge fades out and is removed before the new one is created, so a status change
    /// replaces the badge instead of stacking another. ZIndex 1 draws it over the visualizer in row
    /// 0.
    /// </summary>
    private async void UpdateSocketContainerStatus(string status, Color color, IconSet Glyph)
    {
        if (_statusLabel is not null)
        {
            await _statusLabel.FadeTo(0);
            _contentGrid.Children.Remove(_statusLabel);
        }

        _statusLabel = UIUtils.StatusLabel(Glyph, status, color);
        _statusLabel.Margin = new Thickness(16,0,0,0);
        _statusLabel.WidthRequest = 200;
        _statusLabel.VerticalOptions = LayoutOptions.Start;
        _statusLabel.HorizontalOptions = LayoutOptions.Start;

        _contentGrid.Children.Add(_statusLabel.Row(0).ZIndex(1));
        await _statusLabel.FadeTo(1);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Not awaited, so canRecord can still be false if record is tapped before the permission
        // dialog is answered; the record handler then asks again.
        RequestPermissions();

        // The WebSocket is started only when the page was opened with a deep-link query.
        if (!string.IsNullOrEmpty(ViewModel.DeepLinkQuery))
        {
            ViewModel.StartWebSocket();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    private async void RequestPermissions()
    {
        var status = await Permissions.RequestAsync<Permissions.Microphone>();

        if (status is PermissionStatus.Granted)
        {
            canRecord = true;
        }
    }

    private void RecordButton_Clicked(object? sender, EventArgs e)
    {
        if (_recordButton is null)
        {
            return;
        }

        // Without permission the handler shows a toast, asks for permission again and records
        // nothing on this tap.
        if (!canRecord)
        {
            Toast.Make(LangService["PermissionsDenied"].ToString(), ToastDuration.Short, 14).Show();
            RequestPermissions();
            return;
        }

        // A Stop icon means a take is in progress, so this tap ends it.
        if (_recordButton.Icon == IconSet.fas_Stop)
        {
            // The callback gets the new recording's length in milliseconds. For example, 5300 sets
            // the slider range to 0–5300 and the total label to MillisToString(5300).
            ViewModel.StopRecording(async (durationOfNewRecording) =>
          {
              _playbackPostionMs = 0;
              _playbackDurationMs = durationOfNewRecording;
              _seekSlider.Minimum = _playbackPostionMs;
              _seekSlider.Value = _playbackPostionMs;
              _seekSlider.Maximum = _playbackDurationMs;

              _currentPlaybackTime.Text = StringUtils.MillisToString(_playbackPostionMs);
              _totalPlaybackTime.Text = StringUtils.MillisToString(_playbackDurationMs);

              // The icon goes back to Microphone before StopTimer runs, so StopTimer also zeroes
              // the recording clock for the next take.
              _recordButton.BackgroundColor = Colors.Red;
              _recordButton.Icon = IconSet.fas_Microphone;
              StopTimer();

              _retakeButton.BackgroundColor = Colors.DarkGray;

              // The record group is faded out and hidden before the playback group is shown and
              // faded in, so the two never appear in row 1 together.
              await _recordControlContainer.FadeTo(0);
              _recordControlContainer.IsVisible = false;
              
              _playbackContainer.IsVisible = true;
              await _playbackContainer.FadeTo(1);
          });
        }
        else
        {
            // Starting a take flips the icon to Stop, then starts the 1 s clock and the level
            // meter before ViewModel.StartRecording.
            _recordButton.BackgroundColor = Colors.DarkRed;
            _recordButton.Icon = IconSet.fas_Stop;
            StartRecordingTimer();
            StartPollingRecordingVolume();
            ViewModel.StartRecording();
        }
    }

    /// <summary>
    /// Each tick adds 1000 ms on the main thread, so 65 ticks show MillisToString(65000). The count
    /// continues from its current value; only StopTimer zeroes it.
    /// </summary>
    private void StartRecordingTimer()
    {
        currentTimer = new System.Timers.Timer();
        currentTimer.Interval = 1000;
        currentTimer.AutoReset = true;
        currentTimer.Enabled = true;
        currentTimer.Elapsed += (sender, args) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _currentRecordingDurationMs += 1000;
                _recordingTimeLabel.Text = StringUtils.MillisToString(_currentRecordingDurationMs);
            });
        };
    }

    /// <summary>
    /// Stops whichever timers exist. The recording clock is zeroed only when no take is running
    /// (the record icon is Microphone), and the amplitude meter is always cleared and repainted.
    /// </summary>
    private void StopTimer()
    {
        if (currentTimer is not null)
        {
            currentTimer.Stop();
        }

        if (secondaryTimer is not null)
        {
            secondaryTimer.Stop();
        }

        if (_recordButton?.Icon == IconSet.fas_Microphone)
        {
            _currentRecordingDurationMs = 0;
            _recordingTimeLabel.Text = StringUtils.MillisToString(_currentRecordingDurationMs);
        }

        _amplitudeVisualizer.Reset();
        _amplitudeViewer.Invalidate();
    }

    /// <summary>
    /// Cases are checked in order. At the end of playback a user tap rewinds and plays; while
    /// playing, a tap pauses; otherwise a tap resumes from the current position.
    /// </summary>
    private void PlayPauseButton_Clicked(object? sender, EventArgs e)
    {
        if (_playPauseButton is null)
        {
            return;
        }

        // sender is null only when the playback timer calls this at the end. That call must pause
        // rather than rewind, so it skips this branch and reaches the Pause case.
        if (_seekSlider.Value == _seekSlider.Maximum && _playPauseButton.Icon == IconSet.fas_Play && sender is not null)
        {
            _playbackPostionMs = 0;
            _seekSlider.Minimum = _playbackPostionMs;
            _seekSlider.Value = _playbackPostionMs;
            _currentPlaybackTime.Text = StringUtils.MillisToString(_playbackPostionMs);

            _playPauseButton.Icon = IconSet.fas_Pause;
            ViewModel.SeekTo(0);
            ViewModel.Play();
            StartPlayingTimer();
            return;
        }

        if (_playPauseButton.Icon == IconSet.fas_Pause)
        {
            _playPauseButton.Icon = IconSet.fas_Play;
            ViewModel.Pause();
            StopTimer();
            return;
        }

        _playPauseButton.Icon = IconSet.fas_Pause;
        ViewModel.Play();
        StartPlayingTimer();
    }

    /// <summary>
    /// Each 100 ms tick advances the position by 100 ms. The slider keeps Value within Maximum:
    /// with a 2350 ms recording, tick 24 sets the position to 2400 and the slider to 2350, and tick
    /// 25 sees Value == Maximum and pauses.
    /// </summary>
    private void StartPlayingTimer()
    {
        secondaryTimer = new System.Timers.Timer();
        secondaryTimer.Interval = 100;
        secondaryTimer.AutoReset = true;
        secondaryTimer.Enabled = true;
        secondaryTimer.Elapsed += (sender, args) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_seekSlider.Value == _seekSlider.Maximum)
                {
                    // A null sender sends this into the Pause branch, which also calls StopTimer.
                    PlayPauseButton_Clicked(null, new EventArgs());
                    secondaryTimer.Stop();
                    return;
                }
                _playbackPostionMs += 100;
                _currentPlaybackTime.Text = StringUtils.MillisToString(_playbackPostionMs);
                _seekSlider.Value = _playbackPostionMs;
            });
        };
    }

    /// <summary>
    /// After confirmation it pauses any running playback, rewinds the slider and has the view model
    /// delete the take, then swaps back to the record controls.
    /// </summary>
    private async void TrashButton_Clicked(object? sender, EventArgs e)
    {
        var deleteMsg = LangService["DeleteAudioRecordingMsg"].ToString();

        var delete = await DisplayAlert(LangService["AreYouSure"].ToString(), deleteMsg, LangService["Yes"].ToString(), LangService["No"].ToString());

        if (!delete)
        {
            return;
        }
        if (_playPauseButton.Icon == IconSet.fas_Pause)
        {
            // The icon is Pause here, so this call always takes the pause branch.
            PlayPauseButton_Clicked(_playPauseButton, EventArgs.Empty);
        }
        _seekSlider.Value = 0;
        ViewModel.DeletePreviousRecording();

        await _playbackContainer.FadeTo(0);
        _playbackContainer.IsVisible = false;

        _recordControlContainer.IsVisible = true;
        await _recordControlContainer.FadeTo(1);
    }

    /// <summary>
    /// Syncs the timer's position counter to the dropped thumb, so dropping it at 1800 makes the
    /// next tick show 1900.
    /// </summary>
    private void SeekSlider_DragCompleted(object? sender, EventArgs e)
    {
        _playbackPostionMs = (int)_seekSlider.Value;
        _currentPlaybackTime.Text = StringUtils.MillisToString(_playbackPostionMs);
        ViewModel.SeekTo(_playbackPostionMs);
    }

    private async void UploadButton_Clicked(object? sender, EventArgs e)
    {
        // The button text acts as the in-progress flag; while it reads the localized Uploading
        // text, further taps are ignored until Upload completes.
        if (_saveButton.Text == LangService["Uploading"].ToString())
        {
            return;
        }

        _saveButton.Text = LangService["Uploading"].ToString();

        await ViewModel.Upload();

        _saveButton.Text = LangService["Upload"].ToString();
    }

    /// <summary>
    /// Stops the timers and closes the WebSocket before the base sheet dismissal.
    /// </summary>
    public override void Dismiss()
    {
        StopTimer();
        ViewModel.CloseWebSocket();
        base.Dismiss();
    }

    /// <summary>
    /// Feeds the amplitude meter every 42 ms, about 24 samples a second. CurrentVoiceLevel is read
    /// on the timer thread, only readings from -160 to 0 reach the visualizer, and drawing happens
    /// on the main thread. It reuses secondaryTimer, so StopTimer also stops it.
    /// </summary>
    private void StartPollingRecordingVolume() {
        secondaryTimer = new System.Timers.Timer();
        secondaryTimer.Interval = 42;
        secondaryTimer.AutoReset = true;
        secondaryTimer.Enabled = true;
        secondaryTimer.Elapsed += (sender, args) => {
            double voice = ViewModel.CurrentVoiceLevel();

            if (voice >= -160 && voice <= 0) {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _amplitudeVisualizer.Add(voice);
                    _amplitudeViewer.Invalidate();
                });
            }

        };


    }
}
