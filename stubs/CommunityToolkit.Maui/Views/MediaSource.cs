// Stands in for CommunityToolkit.Maui.Views.MediaSource: the file or address a MediaElement plays.
namespace CommunityToolkit.Maui.Views;

public abstract class MediaSource
{
	public static MediaSource? FromFile(string? path) => string.IsNullOrEmpty(path) ? null : new FileMediaSource(path);

	/// <summary>A web address plays from the web; anything else is a file path.</summary>
	public static implicit operator MediaSource?(string? source) =>
		Uri.TryCreate(source, UriKind.Absolute, out var uri) && !uri.IsFile ? new UriMediaSource(uri) : FromFile(source);

	/// <summary>The bytes of the media, read in full.</summary>
	internal abstract Task<byte[]> ReadAsync();
}

internal sealed class FileMediaSource(string path) : MediaSource
{
	internal override Task<byte[]> ReadAsync() => File.ReadAllBytesAsync(path);

	public override string ToString() => path;
}

internal sealed class UriMediaSource(Uri uri) : MediaSource
{
	static readonly HttpClient Client = new();

	internal override Task<byte[]> ReadAsync() => Client.GetByteArrayAsync(uri);

	public override string ToString() => uri.ToString();
}
