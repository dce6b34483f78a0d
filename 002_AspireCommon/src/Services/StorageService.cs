/*
 * Thin wrappers around MAUI Preferences for plain string settings and SecureStorage for secrets,
 * so the rest of the app uses one entry point. A missing preference reads as "", while a missing
 * secure entry reads as null. Clearing preferences does not touch secure storage, so tokens are
 * removed key by key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services
{
    public static class StorageService
    {
        public static string GetPreferences(string key)
        {
            return Microsoft.Maui.Storage.Preferences.Get(key, "");
        }
        public static void SavePreferences(string key, string value)
        {
            Microsoft.Maui.Storage.Preferences.Set(key, value);
        }
        public static void RemovePreferences(string key)
        {
            Microsoft.Maui.Storage.Preferences.Remove(key);
        }
        public static void RemoveAllPreferences()
        {
            Microsoft.Maui.Storage.Preferences.Clear();
        }

        public static async Task<string> GetSecureStorage(string key)
        {
            return await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(key);
        }
        public static async Task SaveSecureStorage(string key, string value)
        {
            await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(key, value);
        }
        /// <summary>
        /// Returns whether the key was removed.
        /// </summary>
        public static bool RemoveSecureStorage(string key)
        {
            return Microsoft.Maui.Storage.SecureStorage.Default.Remove(key);
        }
        public static void RemoveAllSecureStorage()
        {
            Microsoft.Maui.Storage.SecureStorage.Default.RemoveAll();
        }
    }
}
