// Stand-in for Microsoft.Maui.Storage.FileSystem (MAUI Essentials): the app's data folder is the folder that
// the setting ASPIRE_DATA_DIR names (default ~/.aspire); the cache is a "cache" folder inside it.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory
    {
        get
        {
            var folder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".aspire");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public static IFileSystem Current { get; } = new FileSystemImplementation();

    public interface IFileSystem
    {
        string CacheDirectory { get; }
        string AppDataDirectory { get; }
    }

    class FileSystemImplementation : IFileSystem
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;

        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "cache")).FullName;
    }
}
