// Stand-in for Microsoft.Maui.Storage.Preferences (MAUI Essentials): string preferences kept in
// preferences.json in the app data folder.
namespace Microsoft.Maui.Storage;

public static class Preferences
{
    static readonly KeyValueFile Store = new("preferences.json");

    public static string Get(string key, string defaultValue) =>
        Store.Use(values => values.TryGetValue(key, out var value) ? value : defaultValue, false);

    public static void Set(string key, string? value) =>
        Store.Use(values => { if (value == null) values.Remove(key); else values[key] = value; return true; }, true);

    public static void Remove(string key) => Store.Use(values => values.Remove(key), true);

    public static void Clear() => Store.Use(values => { values.Clear(); return true; }, true);
}
