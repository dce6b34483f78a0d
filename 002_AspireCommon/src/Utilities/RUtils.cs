/*
 * Reads application resources by key as text; GetInt returns 0 when that text isn't an integer or
 * no current application exists.
 */
namespace Aspire.Common.Utilities
{
    public static class RUtils
    {
        public static int GetInt(string key)
        {
            return int.TryParse($"{Application.Current?.Resources[key]}", out int value)
                ? value
                : 0;
        }

        public static string GetString(string key)
        {
            return $"{Application.Current?.Resources[key]}" ?? "";
        }
    }
}
