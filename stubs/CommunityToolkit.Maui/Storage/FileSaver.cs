// Stands in for CommunityToolkit.Maui.Storage.FileSaver: the person at the screen chooses where a file is saved.
namespace CommunityToolkit.Maui.Storage;

/// <summary>
/// Unlike the toolkit's result, this one has no EnsureSuccess, so callers read IsSuccessful and
/// Exception.
/// </summary>
public record FileSaverResult(string? FilePath, Exception? Exception)
{
	public bool IsSuccessful => Exception is null;
}

public class FileSaver
{
	public static FileSaver Default { get; } = new();

	public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
	{
		try
		{
			var path = await Screen.Ask($"Save {fileName} as", fileName, []);
			if (string.IsNullOrWhiteSpace(path))
				throw new OperationCanceledException("The person cancelled saving the file.");
			path = Path.GetFullPath(path);
			await using var file = File.Create(path);
			await stream.CopyToAsync(file, cancellationToken);
			return new FileSaverResult(path, null);
		}
		catch (Exception ex)
		{
			return new FileSaverResult(null, ex);
		}
	}
}
