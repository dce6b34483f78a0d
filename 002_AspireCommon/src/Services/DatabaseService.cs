/*
 * Keeps one encrypted SQLite connection to a file in the app data folder and offers generic
 * operations on tables of models that carry a DecRosterID. Rows for different roster ids share the
 * file, but reads return only the current session's rows. The key comes from SessionService.DBKey.
 * When no key is stored, a new one is generated and any old file is deleted before the connection
 * is opened. Every operation first ensures the table for T exists, so callers need no separate
 * setup step.
 */
using Aspire.Common.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Aspire.Common.Utilities;

namespace Aspire.Common.Services
{
    public class DatabaseService
    {
        public static DatabaseService Current = new DatabaseService();
        public SQLiteAsyncConnection Connection;

        public string DBPath = string.Empty;

        public DatabaseService()
        {
            DBPath = Path.Combine(FileSystem.AppDataDirectory, "data.db3");

            if(string.IsNullOrEmpty(SessionService.DBKey))
            {
                // The new key is the Base64 of the text of a fresh GUID, stored so later launches
                // reopen the same file.
                SessionService.DBKey = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{Guid.NewGuid()}")); ;
                File.Delete(DBPath); // a file left under a cleared key cannot be opened with the new one
            }

            // The arguments are the path, storing DateTimes as ticks, the key (the decoded GUID
            // text between fixed markers), no pre-key action, a post-key action that sets
            // SQLCipher compatibility mode 3, and no VFS name.
            SQLiteConnectionString _options = new SQLiteConnectionString(
                DBPath, 
                true, 
                $"_##{System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(SessionService.DBKey))}##_",
                null,
                (c) => { c.Execute("PRAGMA cipher_compatibility = 3"); },
                null
                );            
            Connection = new SQLiteAsyncConnection(_options);
        }

        public async Task<List<T>> Get<T>() where T : IBaseModel, new()
        {
            await Connection.CreateTableAsync<T>();
            var items = await Connection.Table<T>().ToListAsync();
            // Every row of the table is loaded and then filtered in memory, so only rows stamped
            // with the current SessionService.RosterID come back; a roster id of 0 matches rows
            // stamped 0.
            return items.Where(i => i.DecRosterID == SessionService.RosterID).ToList();
        }

        public async Task<int> Insert<T>(T item) where T : IBaseModel, new()
        {
            // Stamps the row with the current roster id before insertion, which is what lets Get
            // find it later.
            item.DecRosterID = SessionService.RosterID;
            await Connection.CreateTableAsync<T>();
            return await Connection.InsertAsync(item);
        }

        public async Task<int> Update<T>(T item) where T : IBaseModel, new()
        {
            await Connection.CreateTableAsync<T>();
            // Unlike Insert, this does not restamp DecRosterID, so the row keeps whatever roster
            // id it already carries.
            return await Connection.UpdateAsync(item);
        }

        public async Task<int> Delete<T>(T item) where T : IBaseModel, new()
        {
            await Connection.CreateTableAsync<T>();
            return await Connection.DeleteAsync(item);
        }

        public async Task Clear<T>() where T : IBaseModel, new()
        {
            await Connection.CreateTableAsync<T>();
            // Removes every row in the table, whatever roster id it carries.
            await Connection.DeleteAllAsync<T>();
        }

        public async Task CreateTable<T>() where T : IBaseModel, new()
        {
            await Connection.CreateTableAsync<T>();
        }
    }

}
