using SQLite;
using SQLiteNetExtensionsAsync;
using Obbezo.WM.Models.SQLite;
using Microsoft.Extensions.DependencyInjection;

namespace Obbezo.WM.Droid.Dependencies
{
    public class SQLite_Android : ISQLite
    {
        #region Path

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <returns></returns>
        private string GetPath()
        {
            string filename = "ObbezoWH.db3";
            // The database is the file ObbezoWH.db3 in the app's private data folder. Both
            // connection methods open this same file.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), filename);
            return path;
        }

        #endregion

        #region Flags

        /// <summary>
        /// SharedCache lets connections within the process share one page cache.
        /// </summary>
        public SQLiteOpenFlags Flags =
          // open the database in read/write mode
          SQLiteOpenFlags.ReadWrite |
          // create the database if it doesn't exist
          SQLiteOpenFlags.Create |
          // enable multi-threaded database access
          SQLiteOpenFlags.SharedCache;
           

        #endregion

        #region GetAsyncConnection

        /// <summary>
        /// Gets the async connection.
        /// </summary>
        /// <returns></returns>
        public SQLiteAsyncConnection GetAsyncConnection()
        {
            // The third argument stores DateTime values as ticks. The sync and async connections
            // must agree on it so dates read back the same.
            var asyncConnection = new SQLiteAsyncConnection(GetPath(), Flags, true);
         
            return asyncConnection;
        }

        #endregion

        #region GetSynchConnection

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <returns></returns>
        public SQLiteConnection GetConnection()
        {
            // Each call returns a new connection, which the caller must close.
            var SQLiteConnection = new SQLiteConnection(GetPath(), Flags, true);

            return SQLiteConnection;
        }

        #endregion
    }
}
