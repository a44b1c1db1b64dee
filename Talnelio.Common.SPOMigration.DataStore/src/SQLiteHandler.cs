/*
 * Holds one process-wide SQLite connection and a cooperative lock flag around it. On first use,
 * the configured connection string is pointed at a file in the shared data folder, which is copied
 * from a template beside the assembly when absent. The connection is then opened and the
 * MigrationPackage table gains newer columns. Subclasses reach the connection through the
 * protected property. Callers coordinate with LockConnection and ReleaseLockedConnection, while
 * ExecuteExtension serializes single statements on LockObject.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Threading;
using Dapper;

namespace Talnelio.Common.SPOMigration.DataStore
{
    public class SQLiteHandler
    {
        /// <summary>
        /// Guards the flag's check-and-set and every ExecuteExtension call; it is protected, so
        /// subclasses can share it.
        /// </summary>
        protected static object LockObject = new object();
        static private volatile bool _isConnectionLocked;

        /// <summary>
        /// Creates the Talnelio and "Talnelio SPO Migration" folders as needed. Without a common data
        /// folder it falls back to the assembly's folder, and on any failure it returns empty.
        /// </summary>
        static private string FolderPath
        {
            get
            {
                try
                {
                    string databaseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                    if (string.IsNullOrEmpty(databaseFilePath))
                        return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );

                    databaseFilePath = Path.Combine(databaseFilePath, "Talnelio");
                    if (!Directory.Exists(databaseFilePath))
                    {
                        Directory.CreateDirectory(databaseFilePath);
                    }

                    databaseFilePath = Path.Combine(databaseFilePath, "Talnelio SPO Migration");
                    if (!Directory.Exists(databaseFilePath))
                    {
                        Directory.CreateDirectory(databaseFilePath);
                    }
                    return databaseFilePath;
                }
                catch
                {
                    // Ignore the exception and return empty string
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Extracts the path between the first '=' and the next ';', or the end of the string. For
        /// "Data Source=reports.db3;Version=3", the path is "reports.db3", the database becomes
        /// that name under FolderPath, and the template is "reports.db3_Tmpl" beside the assembly.
        /// An existing database is kept; a missing template throws FileNotFoundException.
        /// </summary>
        public static string CheckDbFileAndGetConnString(string connectionString)
        {
            // Without a usable folder, the configured string is returned untouched and no template
            // check is made.
            if (string.IsNullOrEmpty(FolderPath))
                return connectionString;

            int start = connectionString.IndexOf('=') + 1;
            int end = connectionString.IndexOf(';', start);

            int lenghtToGet = end == -1 ? (connectionString.Length - start) : (end - start);

            string sFilePath = connectionString.Substring(start, lenghtToGet);
            int lastIndexOfSlash = sFilePath.LastIndexOf(@"\");
            // Only the segment after the last backslash names the template; a path with no
            // backslash, or with one only at index 0, is used whole.
            string sFileName = lastIndexOfSlash > 0 ? sFilePath.Substring(lastIndexOfSlash + 1, sFilePath.Length - lastIndexOfSlash - 1) : sFilePath;
            // Path.Combine returns a rooted data source unchanged, so an absolute path bypasses
            // the shared folder.
            string databasePath = Path.Combine(FolderPath, sFilePath);

            var sTemplatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase), string.Format(sFileName, @"\") + "_Tmpl");
            sTemplatePath = sTemplatePath.Substring(Path.DirectorySeparatorChar == '/' ? 5 : 6); // Remove file: prefix ("file:/dir" here, "file:\C:\dir" on Windows)

            var templateFile = new FileInfo(string.Format(sTemplatePath, new object[] { }));
            if (!templateFile.Exists)
                throw new FileNotFoundException("Database file could not be found. Try reinstalling Talnelio SPO Migration Api Service.");

            var databaseFile = new FileInfo(databasePath);
            if (!databaseFile.Exists)
                templateFile.CopyTo(databasePath);

            return connectionString.Replace(sFilePath, databasePath);
        }

        /// <summary>
        /// Blocks, polling once a second, until any holder releases, then takes the lock. The check
        /// and the set are made atomic under LockObject.
        /// </summary>
        public static void LockConnection()
        {
            while (true)
            {
                WaitForReleasingConnection();
                lock (LockObject)
                {
                    if (!_isConnectionLocked)
                    {
                        _isConnectionLocked = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Holds LockObject for the whole statement, so concurrent callers run one at a time; it
        /// does not consult the flag set by LockConnection.
        /// </summary>
        public static int ExecuteExtension(string query, object parameter)
        {
            lock (LockObject)
                return SQLiteConnection.Execute(query, parameter);
        }

        /// <summary>
        /// Clears the flag without taking LockObject or checking who set it.
        /// </summary>
        static public void ReleaseLockedConnection()
        {
            _isConnectionLocked = false;
        }

        /// <summary>
        /// Polls the flag once a second and returns true once it is clear; it never returns false.
        /// </summary>
        static public bool WaitForReleasingConnection()
        {
            while (_isConnectionLocked)
                Thread.Sleep(1000);

            return true;
        }

        static private SQLiteConnection _sqliteConnection;
        /// <summary>
        /// Built once and shared by every instance; later calls reopen it when it is closed or
        /// broken. The ALTER statements run only on first creation; an error from one, such as the
        /// column already existing, is ignored so the others still run. They add the columns that
        /// SQLiteDbReader maps onto ReportingQueueSasUrl, IsSPOProvidedAzure and EncryptionKey. Any
        /// failure, including an absent configuration entry, surfaces as an Exception wrapping the
        /// cause.
        /// </summary>
        protected static SQLiteConnection SQLiteConnection
        {
            get
            {
                try
                {
                    if (_sqliteConnection == null)
                    {
                        _sqliteConnection = new SQLiteConnection(CheckDbFileAndGetConnString(ConfigurationManager.ConnectionStrings["SPOMigrationReportingSQLite"].ToString()));

                        _sqliteConnection.Open();
                        try
                        {
                            _sqliteConnection.Execute("ALTER TABLE MigrationPackage ADD COLUMN ReportingQueueSasUrl TEXT DEFAULT ''");
                        }
                        catch
                        {
                        }

                        try
                        {
                            _sqliteConnection.Execute("ALTER TABLE MigrationPackage ADD COLUMN IsSPOProvidedAzure TEXT Default 'False'");
                        }
                        catch
                        {
                        }

                        try
                        {
                            _sqliteConnection.Execute("ALTER TABLE MigrationPackage ADD COLUMN EncryptionKey TEXT DEFAULT ''");
                        }
                        catch
                        {
                        }
                    }

                    if (_sqliteConnection.State == ConnectionState.Broken || _sqliteConnection.State == ConnectionState.Closed)
                    {
                        _sqliteConnection.Open();
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to open connection.", e);
                }

                return _sqliteConnection;
            }
        }
    }
}
