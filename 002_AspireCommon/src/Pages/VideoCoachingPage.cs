/*
 * Runs a video speech-coaching session over a front-camera face-detection view, with a score that
 * starts at 1000. OnAppearing checks camera and microphone permission and then either pushes the
 * instructions modal or switches the camera to the front. The main button drives SessionToggled,
 * which picks a speech, plays a countdown, starts a teleprompter and recording, and starts up to
 * three System.Timers timers that penalise gaze and volume and count speaking seconds. A finished
 * recording goes through RecordingHasFinished to DealWithRecordingResult, which either deletes the
 * files or hands them to SaveRecording. SaveRecording transcribes the audio, applies word-rate and
 * word-list scoring, stores the result and resets the score and counters. Timer callbacks run off
 * the UI thread and send score and banner changes through MainThread.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using SkiaSharp.Extended.UI.Controls;
using Aspire.Common;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.PlatformViews;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

/// <summary>
/// Relies on BasePage for HideNavBar, Presenter, Page and the status helpers
/// (ShowLoadingWithStatus, ShowCompletedWithStatus, ShowErrorWithStatus, DismissStatus) used
/// throughout.
/// </summary>
public class VideoCoachingPage : BasePage
{
    //content
    private readonly Grid _ContentLayout;
    /// <summary>
    /// Created with Position Unset, and switched to the front camera only by SetupCamera, after
    /// permissions pass.
    /// </summary>
    private FaceDetectionCameraView _FDCameraView;
    private readonly Border _PointsContainer;
    /// <summary>
    /// Shows the localized "Points" caption outside a session and "{score} pts." while a session
    /// runs.
    /// </summary>
    private Label _Points;
    /// <summary>
    /// Holds the countdown messages during StartCountDown and the three live warnings during a
    /// session, and is cleared when the session ends.
    /// </summary>
    private readonly VerticalStackLayout _WarningLayout;
    private readonly Border _GazeWarning; 
    private readonly Border _VolumeUpWarning; 
    private readonly Border _VolumeDownWarning;
    private readonly Border _CenterYourself;
    private readonly Border _DeepBreaths;
    private readonly Border _HaveFun;
    /// <summary>
    /// Null whenever no teleprompter is on screen; RemoveTeleprompter and StartTeleprompterWith
    /// keep it in step with the layout.
    /// </summary>
    private Views.TeleprompterView? _Teleprompter;
    /// <summary>
    /// Non-null only while StartCountDown runs.
    /// </summary>
    private SKLottieView _CountDown;
    private readonly Border _Close;
    private readonly IconImage _PastRecords;
    private readonly IconImage _Settings;
    private readonly IconImage _Help;
    /// <summary>
    /// Its text alternates between "Start Session" and "End Session", and its Clicked event is
    /// wired to SessionToggled.
    /// </summary>
    private readonly CommonButton _MainAction;

    //data
    private readonly VideoCoachingViewModel _ViewModel;
    private readonly VideoCoachingSettingsViewModel _SettingsVM;
    private readonly IStatusIndicatorManager _StatusIndicator;
    /// <summary>
    /// Shared modal, pushed by PermissionsCheck when permission is missing and by the Help icon.
    /// </summary>
    private readonly VideoCoachingPopupInstructions _Instructions;
    /// <summary>
    /// The three timers stay null until a session starts with the matching check enabled, are
    /// rebuilt by RunSpeed, RunDetection and RunVolume, and are stopped when a session ends or the
    /// page closes during one.
    /// </summary>
    private System.Timers.Timer _SpeedTimer;
    private System.Timers.Timer _GazeTimer;
    private System.Timers.Timer _VolumeTimer;
    /// <summary>
    /// True from the end of the countdown until the session is ended. CloseThis reads it to decide
    /// whether to stop the camera and leave at once or save the running recording first.
    /// </summary>
    private bool _SessionStarted = false;
    private readonly bool _IsPushedModally;
    /// <summary>
    /// Starting score. Gaze and volume penalties, the word-rate penalty and exclusion words lower
    /// it, and inclusion words raise it. It is put back to 1000 after every save or discard.
    /// </summary>
    private int _PointsInt = 1000;
    /// <summary>
    /// Set when the user leaves through the instructions modal, so that OnAppearing skips the
    /// permission check and settings fetch and does not push the instructions again.
    /// </summary>
    private bool _MaybeLater = false;
    private string _Transcription = string.Empty;
    /// <summary>
    /// Incremented once per second by the speed timer. It is the elapsed time behind the word-rate
    /// penalty and the stored words-per-minute figure.
    /// </summary>
    private int _SecondsTranscribed = 0;
    private int _TimesSpokeTooLoud = 0;
    private int _TimesSpokeTooLow = 0;
    private int _TimesGazedMovedAway = 0;

    public VideoCoachingPage(bool isPushedModally, 
                             IStatusIndicatorManager statusIndicator, 
                             IAnnouncementService announceService,
                             VideoCoachingSettingsViewModel settingsViewModel,
                             VideoCoachingViewModel viewModel,
                             bool shouldDoSpecialHideOfNav = true) 
                                 : base(statusIndicator, announceService, shouldDoSpecialHideOfNav)
    {
        HideNavBar(true, true);

        _StatusIndicator = statusIndicator;
        _IsPushedModally = isPushedModally;
        _SettingsVM = settingsViewModel;
        _ViewModel = viewModel;

        _ContentLayout = new Grid();

        // Unset keeps the camera off until SetupCamera runs.
        _FDCameraView = new FaceDetectionCameraView()
        {
            Position = FDCameraPosition.Unset,
        };

        _PointsContainer = new Border()
        {
            ZIndex = 2,
            BackgroundColor = Colors.Black.WithAlpha(0.5f),
            StrokeThickness = 0,
            Stroke = Colors.Transparent,
            StrokeShape = new RoundRectangle()
            {
                CornerRadius = 13
            },
            Padding = 8,
            Margin = new(0, 16, 0, 0),
        };

        _Points = new()
        {
            FontSize = 18,
            FontFamily = "MuliSemiBold",
            HorizontalTextAlignment = TextAlignment.Center,
            Text = LanguageService.Instance["Points"],
            TextColor = Colors.White
        };

        _WarningLayout = new VerticalStackLayout()
        {
            Spacing = 8,
            ZIndex = 2,
            Margin = new(32, 0, 32, 70),
        };

        // The six banners are built once and reused. The first three become live warnings during a
        // session, and the last three are shown one after another by StartCountDown.
        _GazeWarning = Warning("error_circle.json", LanguageService.Instance["Face Forward"] + "\n" + LanguageService.Instance["Center Yourself"]);
        _VolumeUpWarning = Warning("raise_volume.json", LanguageService.Instance["Speak Louder"]);
        _VolumeDownWarning = Warning("lower_volume.json", LanguageService.Instance["Lower Voice"]);
        _CenterYourself = Warning("waves.json", LanguageService.Instance["Get Ready"]);
        _DeepBreaths = Warning("waves.json", LanguageService.Instance["Deep Breaths"]);
        _HaveFun = Warning("waves.json", LanguageService.Instance["Have Fun!"]);


        // Close button in the top-end corner. CornerRadius(0, 0, 8, 0) rounds only its bottom-left
        // corner, the one facing into the page.
        _Close = new Border()
        {
            ZIndex = 2,
            BackgroundColor = Colors.Black.WithAlpha(.5f),
            StrokeThickness = 0,
            Stroke = Colors.Transparent,
            StrokeShape = new RoundRectangle()
            {
                CornerRadius = new(0, 0, 8, 0)
            },
            Padding = 8,
            Margin = 0,
            Content = new Grid()
            {
                Padding = 0,
                Margin = 0,
                Children =
                {
                    new IconImage()
                    {
                        Icon = IconSet.fas_Xmark,
                        IconSize = 24,
                        IconColor = Colors.White,
                    }.Center()
                }
            }
        }.Top().End();

        _PastRecords = new()
        {
            Icon = IconSet.fas_List,
            IconSize = 24,
            IconColor = Colors.White,
        };

        _Settings = new()
        {
            Icon = IconSet.fas_Gear,
            IconSize = 24,
            IconColor = Colors.White,
        };

        _Help = new()
        {
            Icon = IconSet.fas_Circle_Question,
            IconSize = 24,
            IconColor = Colors.White,
        };

        _MainAction = new()
        {
            ButtonType = CommonButtonType.Text,
            Text = LanguageService.Instance["Start Session"],
            ForegroundColor = Colors.White,
        };

        _PointsContainer.Content = _Points;
        // Every overlay sets ZIndex 2 or 10, so it draws above the camera view, which keeps the
        // default, whatever the order of these Add calls.
        _ContentLayout.Add(_Close);
        _ContentLayout.Add(_FDCameraView);
        _ContentLayout.Add(_WarningLayout.Bottom().ZIndex(10));
        _ContentLayout.Add(_PointsContainer.CenterHorizontal().Top().ZIndex(10));
        // Bottom bar. Column 1 is left empty, so the Star column holding the main action has two
        // 32-wide columns on each side and stays centered.
        _ContentLayout.Add(new Border()
        {
            ZIndex = 2,
            Stroke = Colors.Transparent,
            StrokeThickness = 0,
            Padding = new(8, 2, 8, 2),
            StrokeShape = new RoundRectangle()
            {
                CornerRadius = 0
            },
            BackgroundColor = Colors.Black.WithAlpha(.5f),
            Content = new Grid()
            {
                ColumnDefinitions = Columns.Define(32, 32, Star, 32, 32),
                ColumnSpacing = 12,
                Children =
                {
                    _PastRecords.Center().Column(0),
                    _MainAction.Column(2),
                    _Help.Center().Column(3),
                    _Settings.Center().Column(4),
                }
            }
        }.Bottom().FillHorizontal());

        // The maybeLater callback and the denied branch of beginCoaching both set _MaybeLater
        // before popping the modal, so the reappearing page does not loop back into the permission
        // flow.
        _Instructions = new(maybeLater: new(async () =>
        {
            _MaybeLater = true;
            await _Instructions.Navigation.PopModalAsync();
            // Android closes straight away, and iOS closes on the main thread after a 125 ms
            // delay. On any other platform the page stays open after the modal is popped.
            if(DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                CloseThis();
            }
            else if(DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(125);
                    MainThread.BeginInvokeOnMainThread(() => CloseThis());
                });
            }
            
        }), beginCoaching: new(async () =>
        {
            // Unlike PermissionsCheck, this path asks the user through RequestAsync, and camera is
            // requested before microphone.
            PermissionStatus cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            PermissionStatus micStatus = await Permissions.RequestAsync<Permissions.Microphone>();

            // Only Denied or Unknown on either permission blocks the session. Every other status,
            // Granted included, goes on to SetupCamera.
            if(cameraStatus is PermissionStatus.Denied or PermissionStatus.Unknown ||
               micStatus is PermissionStatus.Denied or PermissionStatus.Unknown)
            {
                await DisplayAlert(LanguageService.Instance["Required"], LanguageService.Instance["The requested permission was needed in order to use this feature. You may enable it at a later time in the Settings app, and return to this screen."], LanguageService.Instance["OK"]);

                _MaybeLater = true;
                await _Instructions.Navigation.PopModalAsync();

                CloseThis();
            }
            else
            {
                await _Instructions.Navigation.PopModalAsync();

                SetupCamera();
            }
        }));

        // A tap closes the page. During a session, CloseThis saves the recording before leaving.
        _Close.TapGesture(() => CloseThis());

        _PastRecords.TapGesture(async () =>
        {
            await _PastRecords.ScaleTo(.95, 70);
            await _PastRecords.ScaleTo(1, 70);
            Presenter.ViewVideoCoachingPastRecordings();
        });

        _Settings.TapGesture(async () =>
        {
            await _Settings.ScaleTo(.95, 70);
            await _Settings.ScaleTo(1, 70);
            Presenter.ViewVideoCoachingSettings();
        });

        _Help.TapGesture(async () =>
        {
            // ShowOptions is turned off before Help pushes the shared modal. The push is not
            // awaited.
            _Instructions.ShowOptions = false;
            await _Help.ScaleTo(.95, 70);
            await _Help.ScaleTo(1, 70);
            Navigation.PushModalAsync(_Instructions);
        });

        _MainAction.Clicked += SessionToggled;

        // Default finish handler, used when a session is ended with the main button. CloseThis
        // replaces it with a save-and-leave handler.
        _FDCameraView.RecordingHasFinished = new((RecordingFinishedEventArgs args) =>
        {
            DealWithRecordingResult(args);
        });

        Page.Content = _ContentLayout;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing can run more than once. Each run that is not after "maybe later" re-checks
        // permissions and refetches the settings that the later scoring reads.
        if (!_MaybeLater)
        {
            PermissionsCheck();
            _SettingsVM.FetchSettings();
        }
    }

    /// <summary>
    /// The press animation on _Close plays even when CloseThis is called from the instructions
    /// callbacks.
    /// </summary>
    private async void CloseThis()
    {
        await _Close.ScaleTo(.95, 70);
        await _Close.ScaleTo(1, 70);
        if (!_SessionStarted)
        {
            // With no session running, there is nothing to save, so the camera stops and the page
            // pops by the same route it was shown, modal or not.
            _FDCameraView.Stop();
            if (_IsPushedModally)
                Navigation.PopModalAsync();
            else
                Navigation.PopAsync();
        }
        else
        {
            // During a session, the finish handler is replaced before StopRecording, so the
            // recording is saved under the localized "Quit Session" name and the page pops only
            // after SaveRecording finishes.
            _FDCameraView.RecordingHasFinished = new((RecordingFinishedEventArgs args) =>
            {
                SaveRecording(args, LanguageService.Instance["Quit Session"], () =>
                {
                    _FDCameraView.Stop();
                    if (_IsPushedModally)
                        Navigation.PopModalAsync();
                    else
                        Navigation.PopAsync();
                });
            });
            _FDCameraView.StopRecording();
            // Stopping the timers ends further gaze, volume and seconds updates while the save
            // runs.
            _GazeTimer?.Stop();
            _VolumeTimer?.Stop();
            _SpeedTimer?.Stop();
        }
    }

    /// <summary>
    /// Ends a running session, or starts a new one once the user picks a speech.
    /// </summary>
    private void SessionToggled(object sender, EventArgs e)
    {
        if (_SessionStarted)
        {
            // End branch: tears down the overlays and timers and stops recording. Results then
            // arrive through RecordingHasFinished.
            RemoveTeleprompter();
            _WarningLayout.Clear();
            _SessionStarted = false;
            _MainAction.Text = LanguageService.Instance["Start Session"];
            _FDCameraView.StopRecording();
            _GazeTimer?.Stop();
            _VolumeTimer?.Stop();
            _SpeedTimer?.Stop();
        }
        else
        {
            Presenter.PickSpeech(async (speechChoice) =>
            {
                // Only a WrittenSpeech choice starts a session. Any other result leaves the page
                // idle.
                if(speechChoice is WrittenSpeech speech)
                {
                    // The countdown is awaited, so _SessionStarted stays false until it finishes.
                    await StartCountDown();
                    _SessionStarted = true;
                    _MainAction.Text = LanguageService.Instance["End Session"];
                    StartTeleprompterWith(speech.Content);
                    _Points.Text = $"{_PointsInt} pts.";

                    // The three warnings are added and then hidden. The timers show each one for
                    // one second when a penalty fires.
                    _WarningLayout.Add(_GazeWarning);
                    _WarningLayout.Add(_VolumeUpWarning);
                    _WarningLayout.Add(_VolumeDownWarning);
                    
                    _GazeWarning.IsVisible = false;
                    _VolumeUpWarning.IsVisible = false;
                    _VolumeDownWarning.IsVisible = false;

                    if (_SettingsVM.Settings.GazeEnabled) { RunDetection(); }
                    if (_SettingsVM.Settings.VolumeEnabled) { RunVolume(); }
                    if (_SettingsVM.Settings.WpmEnabled) 
                    {
                        // Seconds are reset only when word rate is enabled. Otherwise they stay at
                        // 0 from the last reset, and SaveRecording then stores a words-per-minute
                        // of 0.
                        _Transcription = string.Empty;
                        _SecondsTranscribed = 0;
                        RunSpeed();
                    }
                    // A new GUID names each recording.
                    _FDCameraView.StartRecording(Guid.NewGuid().ToString());                                         
                }
            });
        }
    }

    /// <summary>
    /// Detaches the countdown animation and drops the reference. It does nothing when none is
    /// shown.
    /// </summary>
    private void RemoveCountDown()
    {
        if(_CountDown is not null)
        {
            _ContentLayout.Remove(_CountDown);
            _CountDown.IsEnabled = false;
            _CountDown.RepeatCount = 0;
            _CountDown = null;
        }
    }

    /// <summary>
    /// Each message fades in over 700 ms and out over 300 ms, so the three take about 3 s. With the
    /// final 70 ms pause, the countdown overlay is removed after roughly 3.07 s.
    /// </summary>
    private async Task StartCountDown()
    {
        RemoveCountDown();
       
        _CountDown = new SKLottieView()
        {
            Source = new SKFileLottieImageSource()
            {
                File = "countdown_from_3.json"
            },
            RepeatCount = 0,
            IsAnimationEnabled = true,
            IsEnabled = true,
            IsVisible = true,
            HeightRequest = 100,
            WidthRequest = 100,
        };

        _ContentLayout.Add(_CountDown.ZIndex(10).Center());

        // Opacity starts at 0 so each FadeTo(1) begins from invisible, including on later sessions
        // that reuse the banners after they faded out.
        _CenterYourself.Opacity = 0;
        _DeepBreaths.Opacity = 0;
        _HaveFun.Opacity = 0;
        
        _WarningLayout.Add(_CenterYourself);
        await _CenterYourself.FadeTo(1, 700);
        await _CenterYourself.FadeTo(0, 300);
        _WarningLayout.Remove(_CenterYourself);

        _WarningLayout.Add(_DeepBreaths);
        await _DeepBreaths.FadeTo(1, 700);
        await _DeepBreaths.FadeTo(0, 300);
        _WarningLayout.Remove(_DeepBreaths);

        _WarningLayout.Add(_HaveFun);
        await _HaveFun.FadeTo(1, 700);
        await _HaveFun.FadeTo(0, 300);
        _WarningLayout.Remove(_HaveFun);
        await Task.Delay(70);

        RemoveCountDown();
    }

    private void RemoveTeleprompter()
    {
        if(_Teleprompter is not null)
        {
            _ContentLayout.Remove(_Teleprompter);
            _Teleprompter.IsRunning = false;
            _Teleprompter = null;
        }
    }

    private void StartTeleprompterWith(string content)
    {
        // Any earlier teleprompter is removed first, so the layout never holds two.
        RemoveTeleprompter();

        _Teleprompter = new Views.TeleprompterView()
        {
            ZIndex = 10,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };

        _ContentLayout.Add(_Teleprompter);
        _Teleprompter.Text = content;
        // Pacing comes from the settings fetched in OnAppearing.
        _Teleprompter.PacingMS = _SettingsVM.Settings.PacingMS;
        _Teleprompter.IsRunning = true;
    }

    /// <summary>
    /// Only checks the current status without prompting. A missing permission leads to the
    /// instructions modal, whose beginCoaching callback does the actual request.
    /// </summary>
    private async void PermissionsCheck()
    {
        PermissionStatus cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
        PermissionStatus micStatus = await Permissions.CheckStatusAsync<Permissions.Microphone>();

        if(cameraStatus is PermissionStatus.Denied or PermissionStatus.Unknown ||
           micStatus is PermissionStatus.Denied or PermissionStatus.Unknown)
        {
            // Waits 250 ms before pushing the modal.
            await Task.Delay(250);
            await Navigation.PushModalAsync(_Instructions);
        }
        else
        {
            SetupCamera();
        }
    }

    private void SetupCamera()
    {
        _FDCameraView.Position = FDCameraPosition.Front;
    }

    /// <summary>
    /// Samples detection every 200 ms. A penalty needs the off-center condition on more than
    /// trigger consecutive samples: with trigger 5 on non-Android platforms, samples 1 to 5 raise
    /// gracePeriod to 5 and the 6th fires (about 1.2 s). The counter then restarts, so a held
    /// look-away is penalised again every 6 samples.
    /// </summary>
    private void RunDetection()
    {
        int gracePeriod = 0;
        int trigger = DeviceInfo.Current.Platform == DevicePlatform.Android ? 7 : 5;

        // Any earlier timer is stopped so only one samples at a time. gracePeriod is a local
        // captured by this timer's handler, so each session starts counting from 0.
        if (_GazeTimer is not null)
        {
            _GazeTimer.Stop();
            _GazeTimer = null;
        }

        _GazeTimer = new System.Timers.Timer();
        _GazeTimer.Interval = 200;
        _GazeTimer.AutoReset = true;
        // Elapsed fires on a thread-pool thread, so UI changes below go through MainThread. The
        // try/catch keeps a failing detection call from escaping the handler.
        _GazeTimer.Elapsed += async (object? s, System.Timers.ElapsedEventArgs e) =>
        {
            try
            {
                DetectResult<float[]> maybe = await _FDCameraView.CurrentDetectionAsync();

                // A sample with no data returns before the error message is checked, so such
                // samples are neither logged nor counted.
                float[] pair = maybe.Data ?? [];
                if(pair.Length == 0) { return; }

                if (!string.IsNullOrEmpty(maybe.ErrorMessage))
                {
                    AppLogger.LogError(nameof(VideoCoachingPage), nameof(RunDetection), maybe.ErrorMessage);
                    return;
                }

                int penalty = 0;
                // Each of the two values is measured by its distance from 0.5. For example (0.70,
                // 0.52) gives 0.20 and 0.02, and 0.20 ≥ 0.15 exceeds the threshold.
                double horizOffCenter = Math.Abs(pair[0] - 0.5);
                double vertOffCenter = Math.Abs(pair[1] - 0.5);
                bool thresholdExceeded = horizOffCenter >= 0.15 || vertOffCenter >= 0.15;

                if (thresholdExceeded && gracePeriod >= trigger)
                {
                    gracePeriod = 0;
                    penalty += VideoCoachingConsts.GAZE_PENALTY;
                    _TimesGazedMovedAway++;
                    // The score change and the one-second warning run on the main thread. The
                    // counter of times gazed away is updated here on the timer thread.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        _PointsInt -= penalty;
                        _Points.Text = $"{_PointsInt} pts.";
                        _GazeWarning.IsVisible = true;
                        await Task.Delay(1000);
                        _GazeWarning.IsVisible = false;
                    });
                }
                else if(thresholdExceeded)
                {
                    gracePeriod++;
                }
                else if(!thresholdExceeded && gracePeriod > 0)
                {
                    // Any in-threshold sample resets the count, so only an unbroken run of
                    // off-center samples leads to a penalty.
                    gracePeriod = 0;
                }
            }
            catch(Exception ex)
            {
                AppLogger.LogError(nameof(VideoCoachingPage), nameof(RunDetection), ex);
            }
        };
        
        _GazeTimer.Start();
    }

    /// <summary>
    /// Samples the recorded level every 200 ms and keeps separate counters for too quiet and too
    /// loud, each with its own platform trigger.
    /// </summary>
    private void RunVolume()
    {
        int gracePeriod = 0;
        int trigger = DeviceInfo.Current.Platform == DevicePlatform.Android ? 7 : 5;
        
        int gracePeriodLoud = 0;
        int triggerLoud = DeviceInfo.Current.Platform == DevicePlatform.Android ? 7 : 5;
        
        if (_VolumeTimer is not null)
        {
            _VolumeTimer.Stop();
            _VolumeTimer = null;
        }

        _VolumeTimer = new System.Timers.Timer();
        _VolumeTimer.Interval = 200;
        _VolumeTimer.AutoReset = true;
        _VolumeTimer.Elapsed += (object? s, System.Timers.ElapsedEventArgs e) =>
        {
            int penalty = 0;

            double maxAmplitude = _FDCameraView.GetMaxAmplitude();

            bool isTooLow = false;
            bool isTooHigh = false;

            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                // On Android the amplitude maps to db = 60 - (int)(20·log10(amplitude)). For 1000:
                // 60 - 60 = 0, neither. For 100: 60 - 40 = 20 > 10, too low. For 100000: 60 - 100
                // = -40 < -27, too high. Zero or ≥ 1000000 leaves both false.
                if (maxAmplitude > 0 && maxAmplitude < 1000000)
                {
                    var relativeDb = (int)(20 * Math.Log10(maxAmplitude));
                    var db = 60 - (relativeDb);

                    isTooLow = db > 10;
                    isTooHigh = db < -27;
                }
            }

            // This uses decibels
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                // At -40 or below counts as too quiet, and -10 or above as too loud. Platforms
                // other than Android and iOS never flag either.
                isTooLow = maxAmplitude <= -40;
                isTooHigh = maxAmplitude >= -10;
            }

            // Same grace scheme as gaze. With trigger 5, the 6th consecutive quiet sample fires
            // the penalty and resets the count.
            if (isTooLow && gracePeriod >= trigger)
            {
                gracePeriod = 0;
                penalty += VideoCoachingConsts.LOW_PENALTY;
                _TimesSpokeTooLow++;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    _PointsInt -= penalty;
                    _Points.Text = $"{_PointsInt} pts.";
                    _VolumeUpWarning.IsVisible = true;
                    await Task.Delay(1000);
                    _VolumeUpWarning.IsVisible = false;
                });
            }
            else if(isTooLow)
            {
                gracePeriod++;
            }
            else if(!isTooLow && gracePeriod > 0)
            {
                gracePeriod = 0;
            }

            // This check uses > rather than >=, so with trigger 5 the loud penalty fires on the
            // 7th consecutive loud sample, one later than the quiet one.
            if(isTooHigh && gracePeriodLoud > triggerLoud)
            {
                gracePeriodLoud = 0;
                penalty += VideoCoachingConsts.LOUD_PENALTY;
                _TimesSpokeTooLoud++;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    _PointsInt -= penalty;
                    _Points.Text = $"{_PointsInt} pts.";
                    _VolumeDownWarning.IsVisible = true;
                    await Task.Delay(1000);
                    _VolumeDownWarning.IsVisible = false;
                });
            }
            else if(isTooHigh)
            {
                gracePeriodLoud++;
            }
            else if(!isTooHigh && gracePeriodLoud > 0)
            {
                gracePeriodLoud = 0;
            }
        };

        _VolumeTimer.Start();
    }

    /// <summary>
    /// Counts whole seconds of the session. The handler runs on a thread-pool thread.
    /// </summary>
    private void RunSpeed()
    {
        if(_SpeedTimer is not null)
        {
            _SpeedTimer.Stop();
            _SpeedTimer = null;
        }

        _SpeedTimer = new System.Timers.Timer();
        _SpeedTimer.Interval = 1000;
        _SpeedTimer.AutoReset = true;
        _SpeedTimer.Elapsed += (object? s, System.Timers.ElapsedEventArgs e) =>
        {
            _SecondsTranscribed++;
        };

        _SpeedTimer.Start();
    }

    /// <summary>
    /// Asks for a session name. Save goes to SaveRecording. Discard deletes the recorded files that
    /// exist, resets the score state and flashes "Discarded" for one second.
    /// </summary>
    private void DealWithRecordingResult(RecordingFinishedEventArgs args)
    {
        Presenter.GetString(LanguageService.Instance["Enter Session Name"], LanguageService.Instance["Speech Practice"], LanguageService.Instance["Save"], (yourText) =>
        {
            SaveRecording(args, yourText);
        }, LanguageService.Instance["Discard"], async () =>
        {
            if (File.Exists(args.VideoPath)) 
            { 
                File.Delete(args.VideoPath);
            }
            if (File.Exists(args.AudioPath)) 
            { 
                File.Delete(args.AudioPath);
            }
            // Same reset as the end of SaveRecording, so the next session starts at 1000 with zero
            // counts.
            _PointsInt = 1000;
            _TimesGazedMovedAway = 0;
            _TimesSpokeTooLow = 0;
            _TimesSpokeTooLoud = 0;
            _SecondsTranscribed = 0;
            _Points.Text = LanguageService.Instance["Points"];
            this.ShowCompletedWithStatus(LanguageService.Instance["Discarded"]);
            await Task.Delay(1000);
            this.DismissStatus();
        });
    }

    /// <summary>
    /// Transcribes the audio, scores it against the settings, stores a result and resets state. The
    /// optional completion runs last, after the status is dismissed.
    /// </summary>
    private async void SaveRecording(RecordingFinishedEventArgs args, string sessionName, Action? completion = null)
    {
        this.ShowLoadingWithStatus(LanguageService.Instance["Transcribing Session..."]);
        _Transcription = await _ViewModel.TranscriveWAVAt(args.AudioPath);

        if (!string.IsNullOrEmpty(_Transcription))
        {
            _Transcription = _Transcription.CleanCaldanexProductNames();
        }
        
        this.DismissStatus();

        // Words are space-separated transcription tokens. The inclusion and exclusion settings are
        // comma-separated lists, trimmed, with empties dropped.
        string[] words = _Transcription.Split(" ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string[] inclusions = _SettingsVM.Settings.InclusionWords.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string[] exclusions = _SettingsVM.Settings.ExclusionWords.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        bool wpmPenalty = false;
        // Compares the expected word count for the elapsed seconds with the words spoken. With 120
        // expected WPM (2 words/s) and 60 s, 120 are expected; 110 spoken gives diff 10, so the
        // penalty applies when word rate is enabled. A gap under 5 either way escapes it.
        double wordsPerSecond = _SettingsVM.Settings.ExpectedWMP / 60.0;
        int wordsTotal = words.Length;
        double diff = (_SecondsTranscribed * wordsPerSecond) - wordsTotal;

        if(diff is >= 5 || diff <= -5)
        {
            if (_SettingsVM.Settings.WpmEnabled)
            {
                _PointsInt -= VideoCoachingConsts.WPM_PENALTY;
                wpmPenalty = true;
            }
        }

        int includedWords = 0;
        int excludedWords = 0;

        // Each word is stripped of punctuation and matched case-insensitively. A word matching an
        // inclusion is not also checked against the exclusions, so it counts on one side at most.
        foreach(string word in words)
        {
            string cleaned = word.StripPunctuation();
            bool isInclusion = false;

            foreach(string inclusion in inclusions)
            {
                if (cleaned.Equals(inclusion, StringComparison.OrdinalIgnoreCase))
                {
                    includedWords++;
                    isInclusion = true;
                    break;
                }
            }

            if(!isInclusion)
            {
                foreach(string exclusion in exclusions)
                {
                    if (cleaned.Equals(exclusion, StringComparison.OrdinalIgnoreCase))
                    {
                        excludedWords++;
                        break;
                    }
                }
            }
        }

        // Each included word adds INCLUSION_PTS and each excluded one subtracts EXCLUSION_PTS,
        // only when that check is enabled. The counts are stored either way.
        if (_SettingsVM.Settings.InclusionEnabled) { _PointsInt += (includedWords * VideoCoachingConsts.INCLUSION_PTS); }
        if (_SettingsVM.Settings.ExclusionEnabled) { _PointsInt -= (excludedWords * VideoCoachingConsts.EXCLUSION_PTS); }

        this.ShowLoadingWithStatus(LanguageService.Instance["Saving Recording"]);
        // A result above 0 from InsertRecording counts as saved. The stored words per minute is
        // words / seconds × 60, e.g. 110 words over 60 s gives 110; with 0 seconds it is 0.
        if (await _ViewModel.InsertRecording(new VideoCoachingResult()
        {
            SessionName = sessionName,
            VideoFilename = args.VideoFileName,
            AudioFilename = args.AudioFileName,
            RecordedOn = DateTime.Now,
            Score = _PointsInt,
            Transcription = _Transcription,
            TimesGazeMovedAway = _TimesGazedMovedAway,
            TimesSpokeTooLoud = _TimesSpokeTooLoud,
            TimesSpokeTooLow = _TimesSpokeTooLow,
            WordPerMinute = _SecondsTranscribed > 0 ? (int)((wordsTotal / (double)_SecondsTranscribed) * 60) : 0,
            IncludedWordCount = includedWords,
            ExcludedWordCount = excludedWords,
            ExpectedWPM = _SettingsVM.Settings.ExpectedWMP,
            WpmPenaltyApplied = wpmPenalty,
            GazeEnabled = _SettingsVM.Settings.GazeEnabled,
            VolumeEnabled = _SettingsVM.Settings.VolumeEnabled,
            WpmEnabled = _SettingsVM.Settings.WpmEnabled,
            InclusionEnabled = _SettingsVM.Settings.InclusionEnabled,
            ExclusionEnabled = _SettingsVM.Settings.ExclusionEnabled,
        }) > 0)
        {
            this.ShowCompletedWithStatus(LanguageService.Instance["Recording Saved!"]);
        }
        else
        {
            this.ShowErrorWithStatus(LanguageService.Instance["Error Saving Recording."]);
        }
        // Holds the success or error status on screen for 1125 ms before resetting.
        await Task.Delay(1125);
        
        _PointsInt = 1000;
        _TimesGazedMovedAway = 0;
        _TimesSpokeTooLow = 0;
        _TimesSpokeTooLoud = 0;
        _SecondsTranscribed = 0;
        _Points.Text = LanguageService.Instance["Points"];
        this.DismissStatus();
        if (completion is not null) completion();
    }

    /// <summary>
    /// Builds a translucent rounded banner with the label between two copies of the same Lottie
    /// animation.
    /// </summary>
    private static Border Warning(string lottieSource, string label) => new()
    {
        BackgroundColor = Colors.Black.WithAlpha(0.5f),
        StrokeThickness = 0,
        Stroke = Colors.Transparent,
        StrokeShape = new RoundRectangle()
        {
            CornerRadius = 13
        },
        Padding = new(8, 2, 8, 2),
        Margin = 0,
        Content = new Grid()
        {
            ColumnDefinitions = Columns.Define(40, Star, 40),
            ColumnSpacing = 8,
            Children =
            {
                new SKLottieView()
                {
                    // RepeatCount -1 keeps the animation looping for as long as the banner is
                    // shown.
                    Source = new SKFileLottieImageSource()
                    {
                        File = lottieSource
                    },
                    HeightRequest = 40, 
                    WidthRequest = 40,
                    RepeatCount = -1,
                    IsEnabled = true,
                    IsAnimationEnabled = true,
                }.Center().Column(0),
                new Label()
                {
                    Text = label,
                    TextColor = Colors.White,
                    FontFamily = "MuliSemiBold",
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.Center
                 }.CenterVertical().Column(1),
                 new SKLottieView()
                 {
                   Source = new SKFileLottieImageSource()
                   {
                       File = lottieSource
                   },
                   HeightRequest = 40,
                   WidthRequest = 40,
                   RepeatCount = -1,
                   IsEnabled = true,
                   IsAnimationEnabled = true,
                 }.Center().Column(2),
            }
        }
    };
}
