using System.Runtime.CompilerServices;
using SQLite;

namespace Aspire.Common.Services
{
    /// <summary>
    /// sqlite-net starts on the plain SQLite library; DatabaseService opens its file with a key and a SQLCipher
    /// pragma, so once sqlite-net has started the SQLite3 Multiple Ciphers library (which encrypts) takes over.
    /// </summary>
    static class DatabaseCipher
    {
        /// <summary>
        /// Runs when the assembly loads, before any database code runs.
        /// </summary>
        [ModuleInitializer]
        internal static void UseCipherLibrary()
        {
            // sqlite-net's static setup has to finish first, so the Init call below is the one
            // that stays in effect.
            RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
            SQLitePCL.Batteries_V2.Init();
        }
    }
}
