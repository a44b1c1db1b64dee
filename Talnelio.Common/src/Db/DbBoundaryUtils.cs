/*
 * Chooses one of two embedded database back ends and builds the matching DbBoundary. The type
 * comes either from the first 16 bytes of an existing file or from the StatusDbType app setting,
 * and GetDbBoundary then constructs a SQLite or SqlCe boundary for it.
 */
using System;
using System.Configuration;
using System.IO;

namespace Talnelio.Common.Db
{
    public static class DbBoundaryUtils
    {
        #region BackEndDb Enum

        public enum BackEndDbType { SqlCe, SqLite };

        #endregion

        #region Public Static Functions

        public static BackEndDbType GetDbTypeFromFileHeader(string filePath)
        {
            byte[] buffer = new byte[16];
            using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // The count returned by Read is ignored, so any bytes not read stay zero.
                fileStream.Read(buffer, 0, 16);
                fileStream.Close();
            }
            // BitConverter.ToString writes bytes as uppercase hex pairs joined by dashes, so this
            // is an exact match against a fixed 16-byte signature; anything else, including an
            // empty file, is treated as SqlCe.
            if (BitConverter.ToString(buffer) == "53-51-4C-69-74-65-20-66-6F-72-6D-61-74-20-33-00")
            {
                return BackEndDbType.SqLite;
            }
            else
            {
                return BackEndDbType.SqlCe;
            }
        }

        public static DbBoundary GetDbBoundary(string filePath, string password, BackEndDbType dbType)
        {
            DbBoundary dbBoundary = null;
            try
            {
                if (dbType == BackEndDbType.SqLite)
                {
                    dbBoundary = new SQLiteDbBoundary(filePath, password);
                    Log.WriteLine(LogLevel.Normal, "Export database type: SQLite");
                }
                else
                {
                    dbBoundary = new SqlCeDbBoundary(filePath, password);
                    Log.WriteLine(LogLevel.Normal, "Export database type: SqlCe");
                }
                
            }
            catch (Exception ex)
            {
                // Construction errors are logged and turned into a null return, so callers must
                // check for null.
                Log.WriteLine(LogLevel.Normal, "Error getting the DbBoundary: {0}", ex);
                return null;
            }
            return dbBoundary;
        }

        public static BackEndDbType BackEndDbTypeFromConfiguration
        {
            get
            {
                try
                {
                    string dbType = ConfigurationManager.AppSettings["StatusDbType"];
                    // Parsing ignores case and surrounding spaces, so " sqlite " gives SqLite; a
                    // missing setting or an unknown name falls through to SqlCe.
                    return
                        (BackEndDbType)Enum.Parse(typeof(BackEndDbType), dbType.Trim(), true);
                }
                catch (Exception)
                {
                }
                return BackEndDbType.SqlCe;
            }
        }

        #endregion
    }
}
