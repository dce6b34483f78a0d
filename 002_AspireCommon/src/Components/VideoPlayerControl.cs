/*
 * Shows a looping, control-less MediaElement in a flexible top row and a fixed 70-unit bottom row
 * holding rewind, play/pause and forward buttons. The bindable Source string is passed to the
 * media element whenever it changes. Whether the video is playing is read from the play/pause
 * button's icon, so every path that plays or pauses also sets that icon. Both seek handlers clamp
 * the target to the media's length.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Aspire.Common.Utilities;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Components;

public class VideoPlayerControl : Grid
{
	private readonly MediaElement _VideoPreview = new ()
	{ 
		ShouldShowPlaybackControls = false,
		HorizontalOptions = DeviceInfo.Current.Platform == DevicePlatform.iOS
			? LayoutOptions.Fill
			: LayoutOptions.Center,
		VerticalOptions = LayoutOptions.Fill,
		ShouldLoopPlayback = true 
	};

	private readonly FlexLayout _PlaybackControlsContainer = new()
	{
		Direction = FlexDirection.Row,
		JustifyContent = FlexJustify.Center,
		AlignItems = FlexAlignItems.Center
	};

	private readonly FAB _RewindTenSeconds = new ()
	{
		Icon = IconSet.fas_Rotate_Left,
		ForegroundColor = Colors.White,
		BackgroundColor = ColorUtils.AppColor("CaldanexBlue"),
		ButtonType = FABType.Small,
		Margin = new Microsoft.Maui.Thickness(0, 0, 8, 0)
	};

	private readonly FAB _ForwardTenSeconds = new()
	{
		Icon = IconSet.fas_Rotate_Right,
		ForegroundColor = Colors.White,
		BackgroundColor = ColorUtils.AppColor("CaldanexBlue"),
		ButtonType = FABType.Small,
		Margin = new Microsoft.Maui.Thickness(8, 0, 0, 0)
	};

	private readonly FAB _PlayPause = new()
	{
		Icon = IconSet.fas_Play,
		ForegroundColor = Colors.White,
		BackgroundColor = ColorUtils.AppColor("CaldanexBlue"),
		ButtonType = FABType.Regular
	};

	public VideoPlayerControl()
	{
		// The star row takes whatever height the fixed 70-unit controls row leaves.
		RowDefinitions = Rows.Define(Star, 70);

		Children.Add(_VideoPreview.Row(0));
		Children.Add(_PlaybackControlsContainer.Row(1));

		_PlaybackControlsContainer.Children.Add(_RewindTenSeconds);
		_PlaybackControlsContainer.Children.Add(_PlayPause);
		_PlaybackControlsContainer.Children.Add(_ForwardTenSeconds);

	    // Handlers are attached once here and detached only in the finalizer below.
	    _PlayPause.Clicked += PlayPauseClick;
	    _RewindTenSeconds.Clicked += RewindTenSeconds;
	    _ForwardTenSeconds.Clicked += FastForwardTenSeconds;
	}
    
	public static BindableProperty SourceProperty = BindableProperty.Create(nameof(Source),
		typeof(string),
		typeof(VideoPlayerControl));

	public string Source
	{
		get => (string) GetValue(SourceProperty);
		set => SetValue(SourceProperty, value);
	}

	/// <summary>
	/// Runs only when the garbage collector finalizes this control, not when it leaves the page.
	/// </summary>
	~VideoPlayerControl()
	{
		_PlayPause.Clicked -= PlayPauseClick;
		_RewindTenSeconds.Clicked -= RewindTenSeconds;
		_ForwardTenSeconds.Clicked -= FastForwardTenSeconds;
	}

	private void FastForwardTenSeconds(object? sender, EventArgs e)
	{
		// Near the end, seeks to 1 ms before Duration instead: at 55 s of a 60 s clip, 65 > 60, so
		// it seeks to 59.999 s.
		if (_VideoPreview.Position.TotalSeconds + 10 > _VideoPreview.Duration.TotalSeconds)
		{
			_VideoPreview.SeekTo(
				_VideoPreview.Duration.Subtract(TimeSpan.FromMilliseconds(1)),
				CancellationToken.None);
				
			return;
		}

		_VideoPreview.SeekTo(_VideoPreview.Position.Add(TimeSpan.FromSeconds(10)), CancellationToken.None);
	}

	private void RewindTenSeconds(object? sender, EventArgs e)
	{
		// Below 10 s the target is clamped to zero: at 4 s, 4 - 10 = -6, so it seeks to 0. At 25 s
		// it seeks to 15 s.
		switch (_VideoPreview.Position.TotalSeconds - 10)
		{
			case < 0:
				_VideoPreview.SeekTo(TimeSpan.FromSeconds(0), CancellationToken.None);
				return;
			default:
				_VideoPreview.SeekTo(_VideoPreview.Position.Subtract(TimeSpan.FromSeconds(10)), CancellationToken.None);
				break;
		}
	}

	private void PlayPauseClick(object? sender, EventArgs e)
	{
		// The Play icon means playback is currently paused, so a click starts playing and shows
		// Pause.
		if (_PlayPause.Icon == IconSet.fas_Play)
		{
			_VideoPreview.Play();
			_PlayPause.Icon = IconSet.fas_Pause;
		}
		else
		{
			_VideoPreview.Pause();
			_PlayPause.Icon = IconSet.fas_Play;
		}
	}

	/// <summary>
	/// Lets outside code stop playback while keeping the icon in step, so the next click plays
	/// again.
	/// </summary>
	public void Pause()
	{
		_VideoPreview.Pause();
		_PlayPause.Icon = IconSet.fas_Play;
	}

	protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
	{
		base.OnPropertyChanged(propertyName);
		if (propertyName == SourceProperty.PropertyName)
		{
			// Converts the string to a MediaSource through a cast.
			_VideoPreview.Source = (MediaSource?) Source;
		}
	}
}
