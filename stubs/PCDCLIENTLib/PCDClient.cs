// Stand-in for the DM5 PCD client library (PCDCLIENTLib): login, SQL and search objects. A library is a
// SQLite database "<library>.db" in the folder named by the setting "DM5StandInFolder" (appSettings; else
// the environment variable DM5_STANDIN_FOLDER), holding the DM tables the exporter reads (docsadm.PROFILE,
// VERSIONS, COMPONENTS, PEOPLE, ...; the schema is attached as "docsadm" so the exporter's SQL runs as
// written). Files named in COMPONENTS.PATH are relative to that folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace PCDCLIENTLib
{
    /// <summary>The stand-in's store: the content folder, its libraries and their databases.</summary>
    public static class DM5LibraryStore
    {
        public const string FolderSetting = "DM5StandInFolder";
        public const string FolderVariable = "DM5_STANDIN_FOLDER";

        /// <summary>The library and user of the last successful login (the DM extension's current login).</summary>
        public static string CurrentLibrary { get; set; }
        public static string CurrentUser { get; set; }

        public static string Folder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings[FolderSetting];
                if (string.IsNullOrEmpty(folder))
                    folder = Environment.GetEnvironmentVariable(FolderVariable);
                return folder;
            }
        }

        public static string[] Libraries()
        {
            string folder = Folder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
        }

        public static bool Exists(string library)
        {
            return !string.IsNullOrEmpty(library) && Libraries().Any(l => string.Equals(l, library, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs a query on the library's database; values are bound as @p0, @p1, ...</summary>
        public static List<object[]> Query(string library, string sql, params object[] values)
        {
            if (!Exists(library))
                throw new InvalidOperationException("Library not found: " + library);
            string path = Path.Combine(Folder, library + ".db");
            using (var connection = new SQLiteConnection("Data Source=" + path + ";Read Only=True;Pooling=False;Enlist=False"))
            {
                connection.Open();
                using (var attach = connection.CreateCommand())
                {
                    attach.CommandText = "ATTACH DATABASE @path AS docsadm";
                    attach.Parameters.AddWithValue("@path", path);
                    attach.ExecuteNonQuery();
                }
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    var rows = new List<object[]>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return rows;
                }
            }
        }

        public static bool HasTable(string library, string table)
        {
            return Query(library, "SELECT name FROM sqlite_master WHERE type='table' AND name = @p0 COLLATE NOCASE", table).Count > 0;
        }

        /// <summary>Checks a user against docsadm.PEOPLE (USER_ID, and USER_PASSWORD when the table has it).</summary>
        public static string CheckLogin(string library, string user, string password)
        {
            if (!Exists(library))
                return "Library " + library + " was not found.";
            List<object[]> rows = Query(library, "SELECT * FROM docsadm.PEOPLE WHERE USER_ID = @p0 COLLATE NOCASE", user ?? "");
            if (rows.Count == 0)
                return "Unknown user " + user + ".";
            bool hasPassword = Query(library, "SELECT 1 FROM pragma_table_info('PEOPLE') WHERE name = 'USER_PASSWORD' COLLATE NOCASE").Count > 0;
            if (hasPassword)
            {
                object stored = Query(library, "SELECT USER_PASSWORD FROM docsadm.PEOPLE WHERE USER_ID = @p0 COLLATE NOCASE", user)[0][0];
                if (!string.Equals(stored == null ? "" : stored.ToString(), password ?? ""))
                    return "Invalid password for user " + user + ".";
            }
            return null;
        }
    }

    public interface PCDSQL
    {
        void SetLibrary(string library);
        void SetDST(string dst);
        int Execute(string sql);
        int GetRowCount();
        object GetColumnValue(int column);
        int NextRow();
        int GetDBVendor();
        string ErrDescription { get; }
        int ErrNumber { get; }
    }

    /// <summary>Runs SQL on the library's database; the first row is current after Execute, columns count from 1.</summary>
    public class PCDSQLClass : PCDSQL
    {
        string _library;
        List<object[]> _rows = new List<object[]>();
        int _row;

        public void SetLibrary(string library) { _library = library; }
        public void SetDST(string dst) { }

        public int Execute(string sql)
        {
            _rows = new List<object[]>();
            _row = 0;
            ErrDescription = string.Empty;
            ErrNumber = 0;
            try
            {
                _rows = DM5LibraryStore.Query(_library, sql);
            }
            catch (Exception e)
            {
                ErrDescription = e.Message;
                ErrNumber = -1;
            }
            return ErrNumber;
        }

        public int GetRowCount() { return _rows.Count; }

        public object GetColumnValue(int column)
        {
            if (_row >= _rows.Count || column < 1 || column > _rows[_row].Length)
                return null;
            return _rows[_row][column - 1];
        }

        public int NextRow()
        {
            if (_row < _rows.Count) _row++;
            return _row < _rows.Count ? 1 : 0;
        }

        /// <summary>The vendor code of SQLite here; the exporter only tells Oracle (5) apart.</summary>
        public int GetDBVendor() { return 0; }
        public string ErrDescription { get; private set; }
        public int ErrNumber { get; private set; }
    }

    public interface IPCDSearch
    {
        void SetDST(string dst);
        void AddSearchLib(string library);
        void SetSearchObject(string searchObject);
        void AddSearchCriteria(string property, object value);
        void AddReturnProperty(string property);
        void AddOrderByProperty(string property, int ascending);
        int Execute();
        int GetRowsFound();
        int NextRow();
        object GetPropertyValue(string property);
        void ReleaseResults();
    }

    public interface PCDSearch : IPCDSearch { }

    /// <summary>
    /// A search over docsadm.PROFILE: each criterion is a PROFILE column that must equal its value, the
    /// return properties are PROFILE columns. Properties that are no PROFILE column make the search fail
    /// (no rows).
    /// </summary>
    public class PCDSearchClass : PCDSearch
    {
        string _library;
        readonly List<KeyValuePair<string, object>> _criteria = new List<KeyValuePair<string, object>>();
        readonly List<string> _returns = new List<string>();
        readonly List<string> _orderBy = new List<string>();
        List<object[]> _rows = new List<object[]>();
        int _row = -1;

        public void SetDST(string dst) { }
        public void AddSearchLib(string library) { _library = library; }
        public void SetSearchObject(string searchObject) { }
        public void AddSearchCriteria(string property, object value) { _criteria.Add(new KeyValuePair<string, object>(property, value)); }
        public void AddReturnProperty(string property) { _returns.Add(property); }
        public void AddOrderByProperty(string property, int ascending) { _orderBy.Add(property + (ascending != 0 ? " ASC" : " DESC")); }

        static string Name(string property)
        {
            if (!property.All(c => char.IsLetterOrDigit(c) || c == '_'))
                throw new ArgumentException("Not a profile column: " + property);
            return property;
        }

        public int Execute()
        {
            _rows = new List<object[]>();
            _row = -1;
            try
            {
                string sql = "SELECT " + (_returns.Count == 0 ? "DOCNUMBER" : string.Join(",", _returns.Select(Name))) + " FROM docsadm.PROFILE";
                if (_criteria.Count > 0)
                    sql += " WHERE " + string.Join(" AND ", _criteria.Select((c, i) => Name(c.Key) + " = @p" + i));
                if (_orderBy.Count > 0)
                    sql += " ORDER BY " + string.Join(",", _orderBy.Select(o => Name(o.Split(' ')[0]) + " " + o.Split(' ')[1]));
                _rows = DM5LibraryStore.Query(_library, sql, _criteria.Select(c => c.Value).ToArray());
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int GetRowsFound() { return _rows.Count; }
        public int NextRow() { _row++; return _row < _rows.Count ? 1 : 0; }

        public object GetPropertyValue(string property)
        {
            int index = _returns.FindIndex(r => string.Equals(r, property, StringComparison.OrdinalIgnoreCase));
            return index < 0 || _row < 0 || _row >= _rows.Count ? null : _rows[_row][index];
        }

        public void ReleaseResults() { _rows = new List<object[]>(); }
    }

    public interface IPCDLogin
    {
        void AddLogin(int network, string library, string user, string password);
        int Execute();
        string GetDST();
        int ErrNumber { get; }
        string ErrDescription { get; }
    }

    public interface PCDLogin : IPCDLogin { }

    public class PCDLoginClass : PCDLogin
    {
        string _library, _user, _password, _dst;

        public void AddLogin(int network, string library, string user, string password)
        {
            _library = library;
            _user = user;
            _password = password;
        }

        public int Execute()
        {
            string error = DM5LibraryStore.CheckLogin(_library, _user, _password);
            ErrDescription = error ?? string.Empty;
            ErrNumber = error == null ? 0 : -1;
            _dst = error == null ? "DST:" + _library + ":" + _user : null;
            return ErrNumber;
        }

        public string GetDST() { return _dst; }
        public int ErrNumber { get; private set; }
        public string ErrDescription { get; private set; }
    }
}
