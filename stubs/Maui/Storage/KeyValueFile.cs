// Stand-in plumbing (not a MAUI type): a string dictionary kept as a JSON file in the app data folder, under
// Preferences and SecureStorage. The file is read on every call, so a new ASPIRE_DATA_DIR takes effect at once.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

sealed class KeyValueFile(string fileName)
{
    readonly object _lock = new();

    string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

    public T Use<T>(Func<Dictionary<string, string>, T> use, bool write)
    {
        lock (_lock)
        {
            var values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new()
                : new Dictionary<string, string>();
            var result = use(values);
            if (write)
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            return result;
        }
    }
}
