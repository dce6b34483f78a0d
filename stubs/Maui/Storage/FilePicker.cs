// Stand-in for Microsoft.Maui.Storage.FilePicker, PickOptions, FilePickerFileType and FileResult (MAUI
// Essentials): the person at the screen types the path of the file to pick; an empty answer cancels.
namespace Microsoft.Maui.Storage;

/// <summary>
/// Unlike MAUI, picking reads a typed path from the screen, throwing FileNotFoundException when no
/// file exists, and Videos is a fixed extension list.
/// </summary>
public class FileResult(string fullPath)
{
    public string FullPath { get; } = fullPath;

    public string FileName => Path.GetFileName(FullPath);
}

public class FilePickerFileType(params string[] extensions)
{
    public static readonly FilePickerFileType Videos = new(".mp4", ".mov", ".m4v", ".avi", ".webm", ".3gp");

    public IReadOnlyList<string> Extensions { get; } = extensions;
}

public class PickOptions
{
    public FilePickerFileType? FileTypes { get; set; }

    public string? PickerTitle { get; set; }
}

public interface IFilePicker
{
    Task<FileResult?> PickAsync(PickOptions? options = null);
}

public static class FilePicker
{
    public static IFilePicker Default { get; } = new ScreenFilePicker();

    sealed class ScreenFilePicker : IFilePicker
    {
        public async Task<FileResult?> PickAsync(PickOptions? options = null)
        {
            var kinds = options?.FileTypes == null ? "" : $" ({string.Join(", ", options.FileTypes.Extensions)})";
            var path = await Screen.Ask((options?.PickerTitle ?? "Pick a file") + kinds + ": path?", null, []);
            if (string.IsNullOrWhiteSpace(path))
                return null;
            if (!File.Exists(path))
                throw new FileNotFoundException("No file to pick there.", path);
            return new FileResult(Path.GetFullPath(path));
        }
    }
}
