using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Talnelio.LinkResolver.Common.Logging;

namespace Talnelio.Common.SPS2007LinkResolverService
{
    /// <summary>
    ///  Helper class to split Sqlite database into multiple speperate Sqlite database
    /// </summary>
    public class SqliteDBSplitter
    {
        private string _databasePath;
        /// <summary>
        /// Numbers of records that can be contained in single database.
        /// </summary>
        public decimal numofRecordsPerDB;
        /// <summary>
        /// Total number of records present in the database.
        /// </summary>
        public long recordCount;
        /// <summary>
        /// Maximum number of records that can be accessed per split.
        /// </summary>
        public long maxNumberOfRecordsPerSplit;
        /// <summary>
        /// Suggested number of split required to make database access faster.
        /// </summary>
        public decimal numOfSplitSuggested;
        /// <summary>
        /// Holds database size in readable format.
        /// </summary>
        public string readableSize;

        public List<int> validNames;

        /// <summary>
        /// Fields are reset to defaults before the path is stored, so every instance starts with
        /// zero counts and a fixed cap of 3,000,000 records per split.
        /// </summary>
        public SqliteDBSplitter(string databasePath)
        {
            _databasePath = string.Empty;
            numofRecordsPerDB = 0;
            recordCount = 0;
            numOfSplitSuggested = 0;
            readableSize = string.Empty;
            validNames = new List<int>();
            maxNumberOfRecordsPerSplit = 3000000;
            _databasePath = databasePath;
        }

        /// <summary>
        /// This method splits database into n numbers of databases if required, If need arises.
        /// </summary>
        /// <returns></returns>
        public async Task SplitDatabaseIfRequired()
        {
            // The split only runs after LoadDatabase has filled recordCount, numOfSplitSuggested
            // and numofRecordsPerDB; a fault in LoadDatabase does not stop SplitDatabase from
            // running.
            await Task.Run(() => LoadDatabase())
                .ContinueWith((t) => SplitDatabase());
        }

        /// <summary>
        /// Splits database based on the splitting criteria.
        /// </summary>
        private void SplitDatabase()
        {
            // Reserved names are checked first so that no existing numbered database or backup
            // gets overwritten or renamed over.
            if (AnyFileTakingReservename())
            {
                Log.Information("Splitting Skipped! There are some files with reserved names starting with \"Redirector\" and ending with numberic suffix ranging from 0 to 10 and extension\".db3_back\".");
                return;
            }
            // With zero or one suggested split the database is left alone, so databases of up to
            // 3,000,000 records are never split.
            if (numOfSplitSuggested <= 1)
            {
                Log.Information("Splitting Skipped! Suggested number of split is one.");
                return;
            }
            // The loop runs numOfSplitSuggested + 1 times: file 0 takes every table except UrlMap,
            // and files 1..n each take one slice of UrlMap.
            for (int i = 0; i <= numOfSplitSuggested; i++)
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + _databasePath))
                {
                    try
                    {
                        // The index goes just before the extension, e.g. Redirector.db3 becomes
                        // Redirector0.db3, Redirector1.db3 and so on.
                        var newDbPath = _databasePath.Replace(Path.GetExtension(_databasePath), i.ToString() + Path.GetExtension(_databasePath));

                        if (string.IsNullOrEmpty(newDbPath))
                        {
                            Log.Information("Maximum supported number of split already done so split skipped");
                            break;
                        }
                        var sourceDatabase = Path.Combine(AssemblyDirectory, "Redirector.db3_Tmpl");
                        // A new file is copied from the template only when it does not already
                        // exist; an existing file is attached and appended to as it stands.
                        if (!File.Exists(newDbPath))
                        {
                            File.Copy(sourceDatabase, newDbPath);
                        }
                        // The target is attached under a fixed alias so that a single INSERT ...
                        // SELECT can copy rows across both files on one connection.
                        var attachQuery = "ATTACH @dbPath AS attacheddb";
                        SQLiteCommand attachCommand = new SQLiteCommand(attachQuery);
                        attachCommand.Parameters.AddWithValue("@dbPath", newDbPath);
                        attachCommand.Connection = connection;
                        connection.Open();
                        try
                        {
                            attachCommand.ExecuteNonQuery();
                        }
                        catch (Exception exx)
                        {
                            throw new Exception("Error occured while attaching database. " + exx.Message);
                        }
                        finally
                        {
                            attachCommand.Dispose();
                        }
                        if (i == 0)
                        {
                            // Tables are listed after the attach, so sqlite_master here is that of
                            // the main database, the source.
                            var lstExistingTables = GetExistingTablesFromDatabase(connection);
                            foreach (var table in lstExistingTables)
                            {
                                if (!table.Equals("UrlMap", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Embedded double quotes are doubled so that any table name
                                    // can be used as a quoted identifier.
                                    var insertCommand = new SQLiteCommand(string.Format("INSERT INTO attacheddb.\"{0}\" SELECT * FROM \"{0}\"", table.Replace("\"", "\"\"")));
                                    insertCommand.Connection = connection;
                                    try
                                    {
                                        insertCommand.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception("Error occured while inserting data on other tables. " + ex.Message);
                                    }
                                    finally
                                    {
                                        insertCommand.Dispose();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Slice i takes rows (i-1)*per through i*per-1. For example, 7,000,000
                            // rows over 3 splits gives 2,333,334 per file, with offsets 0,
                            // 2,333,334 and 4,666,668.
                            var insertCommandForUrlMap = new SQLiteCommand(string.Format("INSERT INTO attacheddb.UrlMap SELECT * FROM UrlMap LIMIT {0}  OFFSET {1}", numofRecordsPerDB, (i - 1) * numofRecordsPerDB));
                            insertCommandForUrlMap.Connection = connection;
                            try
                            {
                                insertCommandForUrlMap.ExecuteNonQuery(); //Insert selected records in new database.
                            }
                            catch (Exception exb)
                            {
                                throw new Exception("Error occured while inserting data on UrlMap table. " + exb.Message);
                            }
                            finally
                            {
                                insertCommandForUrlMap.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error occured while splitting database.");
                        throw;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                // Progress counts file 0 as well. With 3 splits, iteration 0 reports ceil(100/4) =
                // 25 percent.
                var percentCompleted = Math.Ceiling(((i + 1) * 100) / (numOfSplitSuggested + 1));
                Log.Information(percentCompleted.ToString() + " percent split completed.");
            }
            // Renaming runs only after every file has been written; any exception above is
            // rethrown first, and the original file then stays in place.
            RenameRequiredDatabase();
        }

        /// <summary>
        /// Gets database properties, such as record count and suggested number of split.
        /// </summary>
        private void LoadDatabase()
        {
            // Record counting logs its own errors and returns 0, and a count of 0 leads to no
            // split.
            recordCount = GetNumberOfRecords(_databasePath);
            numOfSplitSuggested = GetSuggestedNumberOfSplits(recordCount);
            ValidateNumberOfSplit();
        }

        /// <summary>
        /// Moves already splitted database necessary so that ourt newly generated database will be used for future connection.
        /// </summary>
        private void RenameRequiredDatabase()
        {
            //// Calling all these three methods allows to release default Sqlite database file from memory
            //// and allow deletion/renaming of default database file.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SQLiteConnection.ClearAllPools();
            // The original database is kept as a backup named by appending "_back" to its full
            // file name.
            File.Move(_databasePath, _databasePath + "_back");// Move old database to a backup file
            // File 0 takes the original path, so the main database now holds only the non-UrlMap
            // tables; UrlMap rows live in the numbered files.
            File.Move(_databasePath.Replace(".db3", "0.db3"), _databasePath);// Move newly generated file to a default database path used by System.
        }

        /// <summary>
        /// Validates and adjust number of splits based on maximum split supported.
        /// </summary>
        private void ValidateNumberOfSplit()
        {
            // The cap of 10 matches the reserved suffix range 0 to 10 checked in
            // AnyFileTakingReservename.
            if (numOfSplitSuggested > 10) //10 is the maximum split supported.
            {
                numOfSplitSuggested = 10;
            }
            // When the cap applies, the per-file size goes above 3,000,000 so that all records are
            // still covered. For example, 40,000,000 rows over 10 files gives 4,000,000 per file.
            numofRecordsPerDB = Math.Ceiling((recordCount / (Convert.ToDecimal(numOfSplitSuggested))));
        }

        /// <summary>
        /// Gets current assembly directory
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so it is turned back into a local directory path with escapes
                // such as %20 decoded.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Gets suggested number of splits required based on number of records.
        /// </summary>
        /// <param name="recordCount">records count</param>
        /// <returns></returns>
        private decimal GetSuggestedNumberOfSplits(long recordCount)
        {
            // Rounds up, so 3,000,001 records gives 2 splits and 0 records gives 0.
            return Math.Ceiling(Convert.ToDecimal(recordCount) / maxNumberOfRecordsPerSplit);
        }

        /// <summary>
        /// Gets file size from fileName
        /// </summary>
        /// <param name="fileName">Filename specifies whom file size to retrieve.</param>
        /// <returns></returns>
        private string GetFileSizeFromFileName(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            long fileSizeInBytes = fileInfo.Length;

            readableSize = GetHumanReadableSize(fileSizeInBytes);
            return readableSize;
        }

        /// <summary>
        /// Gets total number of records present on a database.
        /// </summary>
        /// <param name="fileName">Database</param>
        /// <returns></returns>
        private long GetNumberOfRecords(string fileName)
        {
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + fileName);
            long countOfRecords = 0;
            try
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    String CountSql = "SELECT COUNT(SourceItemId) FROM UrlMap";

                    command.CommandText = CountSql;
                    countOfRecords = Convert.ToInt64(command.ExecuteScalar());
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while getting record count from database.");
            }
            finally
            {
                connection.Close();
            }
            return (countOfRecords);
        }

        /// <summary>
        /// Gets human readable size in the form kb, MB, GB from bytes.
        /// </summary>
        /// <param name="len"></param>
        /// <returns>string</returns>
        private string GetHumanReadableSize(double len)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            var order = 0;
            // Divides by 1024 until the value is below 1024 or the unit reaches TB. For example,
            // 1,572,864 gives "1.5 MB".
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
            // show a single decimal place, and no space.
            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        /// <summary>
        /// Gets existing tables from database.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>List of table returned from database.</returns>
        private List<string> GetExistingTablesFromDatabase(SQLiteConnection connection)
        {
            List<string> lstTables = new List<string>();
            try
            {
                var sql = "SELECT name FROM sqlite_master WHERE type='table'";
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            lstTables.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while getting tables from database.");
            }
            return lstTables;
        }

        /// <summary>
        ///  Checks whether files named as "".db3", "0.db3"...."10.bd3", "Redirector.db3_back" already exists in the same folder or not.
        ///  If so return true.
        /// </summary>
        /// <returns>boolean</returns>
        private bool AnyFileTakingReservename()
        {
            try
            {
                var directoryOldDatabase = Path.GetDirectoryName(_databasePath);
                var onlyFileName = Path.GetFileName(_databasePath);
                foreach (string original in Directory.GetFiles(directoryOldDatabase, "*.db3"))
                {
                    var nameoftheFile = Path.GetFileName(original);
                    if (nameoftheFile.Equals("Redirector.db3_back", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (!nameoftheFile.Equals(onlyFileName, StringComparison.OrdinalIgnoreCase) && Path.GetExtension(original).Equals(Path.GetExtension(_databasePath), StringComparison.OrdinalIgnoreCase))
                    {
                        // Trailing digits are read from the end of the name, e.g. "Redirector12"
                        // gives "21", which is then reversed back to "12".
                        var lstOfChars = Path.GetFileNameWithoutExtension(nameoftheFile).Reverse().TakeWhile(c => Char.IsDigit(c));
                        if (lstOfChars.Count() > 0)
                        {
                            var name = new string(lstOfChars.ToArray().Reverse().ToArray()); //TakeWhile function makes numbers to be ordered in reverse manner so we should order it into original form.
                            var parsedValue = Convert.ToInt32(name);
                            // Only suffixes 0 to 10 block the split; a name such as
                            // Redirector12.db3 is ignored.
                            if (name.Length > 0 && Enumerable.Range(0, 11).Contains(parsedValue))// extension(like .db3)'s behind number should occur maximum 10 time from 0 to 10.
                            {
                                return true;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (Path.GetExtension(nameoftheFile).EndsWith("_back", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }

            return false;
        }
    }
}
