// Stand-in for ManagedEsent (Microsoft.Isam.Esent.Interop): ESENT is a Windows native database engine.
// This keeps each database (by file path) as tables of rows in memory, with one text key column used by
// the primary index; only the calls the eRoom exporter's user/group cache makes. Transactions write
// straight through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Isam.Esent.Interop
{
    public enum JET_coltyp { Text, LongBinary }
    public enum JET_CP { Unicode }
    public enum JET_prep { Insert }
    public enum CreateDatabaseGrbit { None, OverwriteExisting }
    public enum AttachDatabaseGrbit { None }
    public enum OpenDatabaseGrbit { None }
    public enum OpenTableGrbit { None, ReadOnly }
    public enum CreateIndexGrbit { None, IndexPrimary }
    public enum CommitTransactionGrbit { None, LazyFlush }
    public enum MakeKeyGrbit { None, NewKey }
    public enum SeekGrbit { SeekEQ }

    public class JET_COLUMNDEF
    {
        public JET_coltyp coltyp;
        public JET_CP cp;
    }

    public struct JET_DBID
    {
        internal string Path;
        public static readonly JET_DBID Nil = new JET_DBID();
        public static bool operator ==(JET_DBID a, JET_DBID b) { return a.Path == b.Path; }
        public static bool operator !=(JET_DBID a, JET_DBID b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is JET_DBID && this == (JET_DBID)obj; }
        public override int GetHashCode() { return Path == null ? 0 : Path.GetHashCode(); }
    }

    public struct JET_INSTANCE { }

    public struct JET_COLUMNID
    {
        internal int Index;
    }

    public struct JET_TABLEID
    {
        internal Cursor Cursor;
    }

    internal class TableData
    {
        public readonly List<string> Columns = new List<string>();
        public int KeyColumn = -1;
        public readonly List<byte[][]> Rows = new List<byte[][]>();
    }

    internal class Cursor
    {
        public TableData Table;
        public byte[] Key;
        public byte[][] Current;
        public byte[][] Pending;
    }

    public class Instance : IDisposable
    {
        public Instance(string name) { Name = name; }
        public string Name { get; private set; }
        public void Init() { }
        public void Dispose() { }
    }

    public class InstanceParameters
    {
        public InstanceParameters(Instance instance) { }
        public string LogFileDirectory { get; set; }
        public string SystemDirectory { get; set; }
        public string TempDirectory { get; set; }
    }

    public class Session : IDisposable
    {
        public Session(Instance instance) { }
        public void Dispose() { }
    }

    public class Transaction : IDisposable
    {
        public Transaction(Session session) { }
        public void Commit(CommitTransactionGrbit grbit) { }
        public void Dispose() { }
    }

    public class Table : IDisposable
    {
        readonly JET_TABLEID _id;

        public Table(Session session, JET_DBID dbid, string name, OpenTableGrbit grbit)
        {
            Api.JetOpenTable(session, dbid, name, out _id);
        }

        public static implicit operator JET_TABLEID(Table table) { return table._id; }
        public void Dispose() { }
    }

    public class Update : IDisposable
    {
        readonly Cursor _cursor;

        public Update(Session session, JET_TABLEID table, JET_prep prep)
        {
            _cursor = table.Cursor;
            _cursor.Pending = new byte[_cursor.Table.Columns.Count][];
        }

        public void Save()
        {
            TableData t = _cursor.Table;
            byte[][] row = _cursor.Pending;
            if (t.KeyColumn >= 0 && t.Rows.Any(r => Same(r[t.KeyColumn], row[t.KeyColumn])))
                throw new InvalidOperationException("Illegal duplicate key");
            t.Rows.Add(row);
            _cursor.Current = row;
            _cursor.Pending = null;
        }

        internal static bool Same(byte[] a, byte[] b)
        {
            return a == null ? b == null : b != null && a.SequenceEqual(b);
        }

        public void Dispose() { _cursor.Pending = null; }
    }

    public static class Api
    {
        static readonly Dictionary<string, Dictionary<string, TableData>> Databases =
            new Dictionary<string, Dictionary<string, TableData>>(StringComparer.OrdinalIgnoreCase);

        static Dictionary<string, TableData> Db(JET_DBID dbid)
        {
            lock (Databases)
            {
                Dictionary<string, TableData> db;
                if (dbid.Path == null || !Databases.TryGetValue(dbid.Path, out db))
                    throw new InvalidOperationException("Database not found");
                return db;
            }
        }

        public static void JetCreateDatabase(Session session, string database, string connect, out JET_DBID dbid, CreateDatabaseGrbit grbit)
        {
            string path = Path.GetFullPath(database);
            lock (Databases)
            {
                if (Databases.ContainsKey(path) && grbit != CreateDatabaseGrbit.OverwriteExisting)
                    throw new InvalidOperationException("Database already exists");
                Databases[path] = new Dictionary<string, TableData>();
            }
            File.WriteAllBytes(path, new byte[0]);
            dbid = new JET_DBID { Path = path };
        }

        public static void JetAttachDatabase(Session session, string database, AttachDatabaseGrbit grbit)
        {
            Db(new JET_DBID { Path = Path.GetFullPath(database) });
        }

        public static void JetOpenDatabase(Session session, string database, string connect, out JET_DBID dbid, OpenDatabaseGrbit grbit)
        {
            dbid = new JET_DBID { Path = Path.GetFullPath(database) };
            Db(dbid);
        }

        public static void JetCreateTable(Session session, JET_DBID dbid, string table, int pages, int density, out JET_TABLEID tableid)
        {
            var data = new TableData();
            Db(dbid)[table] = data;
            tableid = new JET_TABLEID { Cursor = new Cursor { Table = data } };
        }

        internal static void JetOpenTable(Session session, JET_DBID dbid, string table, out JET_TABLEID tableid)
        {
            TableData data;
            if (!Db(dbid).TryGetValue(table, out data))
                throw new InvalidOperationException("Table not found: " + table);
            tableid = new JET_TABLEID { Cursor = new Cursor { Table = data } };
        }

        public static void JetAddColumn(Session session, JET_TABLEID tableid, string column, JET_COLUMNDEF columndef, byte[] defaultValue, int defaultValueSize, out JET_COLUMNID columnid)
        {
            tableid.Cursor.Table.Columns.Add(column);
            columnid = new JET_COLUMNID { Index = tableid.Cursor.Table.Columns.Count - 1 };
        }

        /// <summary>The key is "+column\0\0": the primary index on that one column.</summary>
        public static void JetCreateIndex(Session session, JET_TABLEID tableid, string indexName, CreateIndexGrbit grbit, string keyDescription, int keyDescriptionLength, int density)
        {
            string column = keyDescription.TrimEnd('\0').TrimStart('+', '-');
            tableid.Cursor.Table.KeyColumn = tableid.Cursor.Table.Columns.IndexOf(column);
        }

        public static void JetCloseTable(Session session, JET_TABLEID tableid) { }

        public static void JetSetCurrentIndex(Session session, JET_TABLEID tableid, string index) { }

        public static void SetColumn(Session session, JET_TABLEID tableid, JET_COLUMNID columnid, string data, Encoding encoding)
        {
            SetColumn(session, tableid, columnid, data == null ? null : encoding.GetBytes(data));
        }

        public static void SetColumn(Session session, JET_TABLEID tableid, JET_COLUMNID columnid, byte[] data)
        {
            if (tableid.Cursor.Pending == null)
                throw new InvalidOperationException("Not in an update");
            tableid.Cursor.Pending[columnid.Index] = data;
        }

        public static void MakeKey(Session session, JET_TABLEID tableid, string data, Encoding encoding, MakeKeyGrbit grbit)
        {
            tableid.Cursor.Key = encoding.GetBytes(data ?? "");
        }

        public static bool TrySeek(Session session, JET_TABLEID tableid, SeekGrbit grbit)
        {
            Cursor c = tableid.Cursor;
            c.Current = c.Table.Rows.FirstOrDefault(r => Update.Same(r[c.Table.KeyColumn], c.Key));
            return c.Current != null;
        }

        public static byte[] RetrieveColumn(Session session, JET_TABLEID tableid, JET_COLUMNID columnid)
        {
            if (tableid.Cursor.Current == null)
                throw new InvalidOperationException("No current record");
            return tableid.Cursor.Current[columnid.Index];
        }
    }
}
