/*
 * Builds a camera screen with a native preview, a recording-time badge over the top of it, and a
 * control strip holding a capture button and a camera-switch button. CaptureType sets up the
 * capture button, and from then on the button's icon is the state that ActionButton_Clicked
 * switches on: the camera icon takes a photo, the video icon starts recording and the timer, and
 * the stop icon ends recording. Saved file paths from the native view are passed out through
 * TookPhoto or TookVideo on the main thread. A messaging registration lets a file-size-reached
 * message stop the current recording.
 */
using Aspire.Common.Components;
using Aspire.Common.PlatformViews;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.Fingerprint;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class ACameraView : Grid
{
	#region Public Properties

	public MRCaptureType CaptureType
	{
		get { return (MRCaptureType)GetValue(CaptureTypeProperty); }
		set	{ SetValue(CaptureTypeProperty, value); }
	}

	/// <summary>
	/// Changing the value reconfigures the controls that the constructor built. Photo hides the
	/// time badge, shows the camera icon and removes the info box. Video shows the badge reset to
	/// 00:00:00, shows the red video icon and adds the info box at the end of the control strip.
	/// Any other value, including the default Unknown, changes nothing, so the capture button has
	/// no icon that ActionButton_Clicked recognises.
	/// </summary>
	public static readonly BindableProperty CaptureTypeProperty = BindableProperty.Create(nameof(CaptureType), typeof(MRCaptureType), typeof(ACameraView), MRCaptureType.Unknown, BindingMode.OneWay, null, (BindableObject bindable, object oldval, object newval) =>
	{
		ACameraView cameraView = (ACameraView)bindable;
		MRCaptureType captureType = (MRCaptureType)newval;

		if(cameraView == null) return;

		switch(captureType)
		{
			case MRCaptureType.Photo:
				cameraView._recordTimeLabelBG.IsVisible = false;
				cameraView._recordingTimeLabel.IsVisible = false;
				cameraView._actionButton.Icon = IconSet.fas_Camera;
				cameraView._actionButton.BackgroundColor = ColorUtils.AppColor("Primary");
				cameraView._ControlsLayout.Children.Remove(cameraView._InfoBoxLayout);
				break;

			case MRCaptureType.Video:
				cameraView._recordTimeLabelBG.IsVisible = true;
				cameraView._recordingTimeLabel.IsVisible = true;
				cameraView._recordingTimeLabel.Text = "00:00:00";
				cameraView._actionButton.Icon = IconSet.fas_Video;
				cameraView._actionButton.BackgroundColor = Colors.Red;
				cameraView._ControlsLayout.Children.Add(cameraView._InfoBoxLayout.CenterVertical().End());
				break;
		}
	});

	private readonly Border _recordTimeLabelBG;
	private readonly Label _recordingTimeLabel;
	private readonly FAB _switchCameraPositionButton;
	private readonly FAB _actionButton;
	private readonly System.Timers.Timer _recordingTimer;
	/// <summary>
	/// Seconds elapsed in the current recording. The timer increments it and stopping a recording
	/// resets it to zero.
	/// </summary>
	private int _recordingTime = 0;
	private readonly NativeCameraView _cameraView;
	private readonly Grid _ControlsLayout;
	private readonly VerticalStackLayout _InfoBoxLayout;
	private readonly Label _Info;
	private readonly IconImage _MoreInfo;
	/// <summary>
	/// Set by the first file-size-reached message so that repeated messages during one recording
	/// show the alert only once. It is cleared when a new recording starts.
	/// </summary>
	private bool _GotSizeMessage;

	#endregion

	#region Public Properties

	/// <summary>
	/// Each callback receives the saved file path and is invoked on the main thread, or skipped if
	/// no handler is assigned.
	/// </summary>
	public Action<string> TookPhoto;
	public Action<string> TookVideo;

	#endregion

	#region Life Cycle

	~ACameraView()
	{
		AppMessagingService.Unregister(this);
	}

	public ACameraView()
	{
		// Create initial layouts
		_recordTimeLabelBG = new Border
		{
			Stroke = Colors.Transparent,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
			{
				CornerRadius = new CornerRadius(0, 0, 12, 12)
			},
			Padding = 8, Margin = 0,
			BackgroundColor = Colors.Black.WithAlpha(.5f)
		};

		_recordingTimeLabel = new Label
		{
			IsVisible = false,
			FontSize = 21,
			TextColor = Colors.White
		};

		// Create timer
		_recordingTimer = new System.Timers.Timer()
		{
			Interval = 1000,
			AutoReset = true,
			Enabled = false
		};

		// Create Camera View
		_cameraView = new NativeCameraView() 
		{ 
			CameraPosition = CameraPosition.RearFacing
		};

		_ControlsLayout = new Grid
		{
			BackgroundColor = Colors.Black.WithAlpha(.5f)
		};

		_InfoBoxLayout = new VerticalStackLayout
		{
			Spacing = 8
		};

		_Info = new Label
		{
			Text = LanguageService.Instance["VideoLength"].ToString(),
			FontSize = 14,
			MaxLines = 2,
			Padding = new Thickness(4, 0, 4, 0),
			FontAttributes = FontAttributes.Bold
		};

		_MoreInfo = new IconImage
		{
			Icon = IconSet.fas_Circle_Info,
			IconColor = Color.FromRgb(0, 122, 255),
			IconSize = 25
		};

		// Set up the layout

		// If you don't do this when the screen
		// is horizontal, the camera preview will
		// take the entire width and be very squashed
		if(OperatingSystem.IsAndroid())
		{
			_cameraView.HorizontalOptions = LayoutOptions.Center;
		}

		this.SetDynamicResource(BackgroundColorProperty, "PopupColor");

		// The first row takes all remaining height for the preview and the time badge, and the
		// second row is fixed at 112 units.
		RowDefinitions = Rows.Define(Star,112);
		RowSpacing = 0;
		Padding = 0;
		Margin = 0;

		// Info button click event
		_InfoBoxLayout.TapGesture(() =>
		{
			Application.Current.MainPage.DisplayAlert(LanguageService.Instance["Notice"].ToString(), LanguageService.Instance["VideoLengthMoreInfo"].ToString(), LanguageService.Instance["OK"].ToString());
		});

		_InfoBoxLayout.Add(_MoreInfo.Center());
		_InfoBoxLayout.Add(_Info.Center());

		// Action button
		_actionButton = new FAB
		{
			ButtonType = FABType.Regular,
			Margin = 16
		};
		_actionButton.SetDynamicResource(FAB.ForegroundColorProperty, "TextColor");

		// Switch camera button
		_switchCameraPositionButton = new FAB
		{
			ButtonType = FABType.Regular,
			Icon = IconSet.fas_Rotate,
			BackgroundColor = Colors.Transparent,
			Margin = 16
		};
		_switchCameraPositionButton.SetDynamicResource(FAB.ForegroundColorProperty, "TextColor");

		// Add event handlers
		_actionButton.Clicked += ActionButton_Clicked;
		// System.Timers.Timer raises Elapsed on a pool thread, so the handler must marshal its
		// label update to the main thread.
		_recordingTimer.Elapsed += _recordingTimer_Elapsed;
		_switchCameraPositionButton.Clicked += SwitchCameraPostision_Clicked;

		// Add Views to the time label container
		_recordTimeLabelBG.Content = _recordingTimeLabel;

		// Add Views to layout
		_ControlsLayout.Children.Add(_actionButton.Center());
		_ControlsLayout.Children.Add(_switchCameraPositionButton.Start().CenterVertical());

		// Add Views to main layout
		Children.Add(_recordTimeLabelBG.CenterHorizontal().Top().ZIndex(1).Row(0));
		// The preview shares row 0 with the time badge, and its lower ZIndex keeps the badge drawn
		// on top of it.
		Children.Add(_cameraView.ZIndex(0).Row(0));
		Children.Add(_ControlsLayout.Row(2));

		// Messages can arrive off the UI thread, and the handler shows alerts and changes the
		// button, so it is queued to the main thread.
		AppMessagingService.Register(this, (_, msg) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Send the message to the internal handler
				DealWithInternalMessage(msg.Value);
			});
		});
	}

	#endregion

	/// <summary>
	/// Only acts on file-size-reached messages for VideoPhotoCapturePage. After the user dismisses
	/// the alert, it simulates a button press, which ends and saves the recording when the button
	/// shows the stop icon.
	/// </summary>
	private async void DealWithInternalMessage(TalrarelMessage message)
	{
		if(message.ControlId == "VideoPhotoCapturePage" && message.MessageType == "file-size-reached")
		{
			if(_GotSizeMessage) return;
			_GotSizeMessage = true;
			await Application.Current.MainPage.DisplayAlert(LanguageService.Instance["Notice"].ToString(), LanguageService.Instance["VideoSizeLimitReached"].ToString(), LanguageService.Instance["OK"].ToString());
			ActionButton_Clicked(null, new EventArgs());
		}
	}

	#region Event Handlers

	/// <summary>
	/// Does nothing beyond an alert when camera permission is missing. Otherwise the current icon
	/// selects the action, so the icon must be kept in step with the recording state.
	/// </summary>
	private void ActionButton_Clicked(object s, EventArgs e)
	{
		// Ensure camera permissions
		if (!_cameraView.HaveCameraPermissions)
		{
			Application.Current.MainPage.DisplayAlert(
				LanguageService.Instance["CameraPermissions"].ToString(), 
				LanguageService.Instance["AllowCameraPermissions"].ToString(), 
				LanguageService.Instance["Dismiss"].ToString());
			return;
		}

		// Take the photo
		if (_actionButton.Icon == IconSet.fas_Camera)
		{
			// The native view reports the saved path through this callback, which may run off the
			// UI thread, so the event is raised on the main thread.
			_cameraView.TakePhoto.Invoke(savedPath =>
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					TookPhoto?.Invoke(savedPath);
				});
			});
		}
		// Start Video Recording
		else if(_actionButton.Icon == IconSet.fas_Video)
		{
			_GotSizeMessage = false;
			_actionButton.Icon = IconSet.fas_Stop;
			_actionButton.BackgroundColor = Colors.DarkRed;
			_recordingTimer.Start();
			_cameraView.StartVideoRecording.Invoke();
		}
		// Save Video Recording
		else if (_actionButton.Icon == IconSet.fas_Stop)
		{
			_recordingTimer.Stop();
			// Resets the counter and the label before the next recording, so the timer starts
			// again from 00:00:00.
			_recordingTime = 0;
			_recordingTimeLabel.Text = "00:00:00";
			_actionButton.Icon = IconSet.fas_Video;
			_actionButton.BackgroundColor = Colors.Red;
			_cameraView.EndVideoRecording.Invoke(savedPath =>
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					TookVideo?.Invoke(savedPath);
				});
			});
		}
	}

	private void _recordingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		_recordingTime++;
		MainThread.BeginInvokeOnMainThread(() =>
		{
			// Formats the total seconds as a clock. For example, 3725 seconds gives 01:02:05.
			_recordingTimeLabel.Text = TimeSpan.FromSeconds(_recordingTime).ToString(@"hh\:mm\:ss");
		});
	}

	/// <summary>
	/// Toggles between the two positions. Any position other than front-facing switches to
	/// front-facing.
	/// </summary>
	private void SwitchCameraPostision_Clicked(object sender, EventArgs e)
	{
		if(_cameraView.CameraPosition == CameraPosition.FrontFacing)
			_cameraView.CameraPosition = CameraPosition.RearFacing;
		else
			_cameraView.CameraPosition = CameraPosition.FrontFacing;
	}

	#endregion
}
