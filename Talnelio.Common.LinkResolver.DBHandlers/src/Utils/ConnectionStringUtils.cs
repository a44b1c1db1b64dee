/*
 * Locates the SQLite data folder and builds connection strings for database files in it. Every
 * public method finds the folder through GetDatabasePath, which reads the DatabaseLocation app
 * setting, falls back to a folder under the common application data directory and creates the
 * folder if it is missing, so each call can touch the file system. The main database is
 * Redirector.db3; other .db3 files in the same folder can be listed and opened by name.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.SQLite;
    using System.IO;

    using Talnelio.LinkResolver.Common.Logging;

    /// <summary>
    /// A utility class that wil provide SQLite database to connect to.
    /// </summary>
    public static class ConnectionStringUtils
    {
        private const string _databasePathConfigName = "DatabaseLocation";

        private const string _databaseName = "Redirector.db3";

        private const string _databaseExtension = ".db3";

        public static string GetDatabasePath()
        {
            // A missing or whitespace setting falls back to the default location. A set value is
            // used as given, because Path.Combine with one argument returns it unchanged.
            string databasePath = ConfigurationManager.AppSettings[_databasePathConfigName];

            if (!string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(databasePath);
            }
            else
            {
                databasePath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Talnelio\Talnelio Link Resolver");
            }

            // Runs on every call, so the folder exists before any caller builds a file path inside
            // it.
            EnsureDatabasePathExists(databasePath);

            return databasePath;
        }

        #region Methods
        public static string GetDatabaseFilePath()
        {
            return Path.Combine(GetDatabasePath(), _databaseName);
        }

        private static void EnsureDatabasePathExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Log.Information("Directory path does not exist.");
                Log.Information("Creating directory path at '{0}'", path);
                // CreateDirectory also creates any missing parent folders along the path.
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Builds a read-write, pooled connection string; databaseName defaults to the main file
        /// and is joined to the data folder.
        /// </summary>
        public static string GetSQLiteConnectionString(string databaseName = _databaseName)
        {
            SQLiteConnectionStringBuilder databaseBuilder = new SQLiteConnectionStringBuilder();
            var databaseLocation = GetDatabasePath();
            databaseBuilder.DataSource = Path.Combine(databaseLocation, databaseName);
            databaseBuilder.Version = 3;
            databaseBuilder.Pooling = true;
            databaseBuilder.ReadOnly = false;

            return databaseBuilder.ConnectionString;
        }

        /// <summary>
        /// Builds a read-only connection string with pooling turned off, for the named file in the
        /// same data folder.
        /// </summary>
        public static string GetReadOnlySQLiteConnectionString(string databaseName = _databaseName)
        {
            var databaseBuilder = new SQLiteConnectionStringBuilder();
            var databaseLocation = GetDatabasePath();
            databaseBuilder.DataSource = Path.Combine(databaseLocation, databaseName);
            databaseBuilder.Version = 3;
            databaseBuilder.ReadOnly = true;
            databaseBuilder.Pooling = false;

            return databaseBuilder.ConnectionString;
        }

        public static IEnumerable<string> GetDatabasesNameFromDataFolder()
        {
            List<string> files = new List<string>();
            foreach (var filePath in Directory.GetFiles(GetDatabasePath(), "*.db3"))
            {
                var fileName = Path.GetFileName(filePath);
                // A '*.db3' search pattern can also match longer extensions such as '.db3x', so
                // the extension is checked again here. The main database is left out, and only
                // file names, not full paths, are returned.
                if (!fileName.Equals(_databaseName, StringComparison.OrdinalIgnoreCase) && Path.GetExtension(filePath).Equals(_databaseExtension, StringComparison.OrdinalIgnoreCase))
                {
                    files.Add(fileName);
                }
            }

            return files;
        }
        #endregion
    }
}
