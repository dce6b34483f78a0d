// Stands in for CommunityToolkit.Maui.Views.MediaElement: nothing is drawn or heard, but a source plays for its
// length (read from a WAV header or an MP4 movie header) as time passes: Position moves while playing, stops at
// Duration, or starts again when looping.
using System.Diagnostics;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Media;

namespace CommunityToolkit.Maui.Views;

public class MediaElement : View
{
	public static readonly BindableProperty SourceProperty =
		BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement), null,
			propertyChanged: (bindable, oldValue, newValue) => ((MediaElement)bindable).Load((MediaSource?)newValue));

	readonly Stopwatch _clock = new();
	TimeSpan _from;
	long _durationTicks;
	int _loads;

	public MediaSource? Source
	{
		get => (MediaSource?)GetValue(SourceProperty);
		set => SetValue(SourceProperty, value);
	}

	public bool ShouldShowPlaybackControls { get; set; } = true;

	public bool ShouldLoopPlayback { get; set; }

	public TimeSpan Duration => TimeSpan.FromTicks(Interlocked.Read(ref _durationTicks));

	public TimeSpan Position
	{
		get
		{
			var position = _from + _clock.Elapsed;
			var duration = Duration;
			if (position < duration)
				return position;
			if (ShouldLoopPlayback && duration > TimeSpan.Zero)
				return TimeSpan.FromTicks(position.Ticks % duration.Ticks);
			_clock.Reset();
			_from = duration;
			return duration;
		}
	}

	/// <summary>Playing from Play until Pause or the end (a source still being read plays once read); reading it moves nothing.</summary>
	public MediaElementState CurrentState =>
		_clock.IsRunning && (ShouldLoopPlayback || Duration == TimeSpan.Zero || _from + _clock.Elapsed < Duration) ? MediaElementState.Playing : MediaElementState.Paused;

	public void Play()
	{
		var position = Position;
		_from = position >= Duration ? TimeSpan.Zero : position;
		_clock.Restart();
	}

	public void Pause()
	{
		_from = Position;
		_clock.Reset();
	}

	public Task SeekTo(TimeSpan position, CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();
		_from = position < TimeSpan.Zero ? TimeSpan.Zero : position > Duration ? Duration : position;
		if (_clock.IsRunning)
			_clock.Restart();
		return Task.CompletedTask;
	}

	async void Load(MediaSource? source)
	{
		var load = ++_loads;
		_clock.Reset();
		_from = TimeSpan.Zero;
		Interlocked.Exchange(ref _durationTicks, 0);
		if (source is null)
			return;
		try
		{
			var length = MediaLength.Of(await source.ReadAsync());
			if (load == _loads)
				Interlocked.Exchange(ref _durationTicks, length.Ticks);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException or TaskCanceledException)
		{
			// A source that cannot be read plays for no time, as a failed load does.
		}
	}
}
