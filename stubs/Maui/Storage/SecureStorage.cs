// Stand-in for Microsoft.Maui.Storage.SecureStorage (MAUI Essentials): values kept in secure-storage.json in
// the app data folder (not encrypted: there is no device key store here).
namespace Microsoft.Maui.Storage;

public interface ISecureStorage
{
    Task<string?> GetAsync(string key);
    Task SetAsync(string key, string value);
    bool Remove(string key);
    void RemoveAll();
}

public static class SecureStorage
{
    public static ISecureStorage Default { get; } = new FileSecureStorage();

    sealed class FileSecureStorage : ISecureStorage
    {
        readonly KeyValueFile _store = new("secure-storage.json");

        /// <summary>
        /// A whitespace key works in this stub, unlike MAUI, which throws ArgumentNullException.
        /// </summary>
        public Task<string?> GetAsync(string key) =>
            Task.FromResult(_store.Use(values => values.TryGetValue(key, out var value) ? value : null, false));

        public Task SetAsync(string key, string value)
        {
            ArgumentNullException.ThrowIfNull(value);
            _store.Use(values => values[key] = value, true);
            return Task.CompletedTask;
        }

        public bool Remove(string key) => _store.Use(values => values.Remove(key), true);

        public void RemoveAll() => _store.Use(values => { values.Clear(); return true; }, true);
    }
}
