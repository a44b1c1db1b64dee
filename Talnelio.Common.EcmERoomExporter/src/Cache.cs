/*
 * Keeps exported users and groups in a temporary ESENT database so they can be looked up again by
 * id. The constructor picks a per-process folder under the temp path and calls CreateDatabase,
 * which builds both tables and stores their column ids in fields. Every later call goes through
 * one shared Session from GetSession and a database id that GetDatabaseId attaches and opens on
 * first use. Entities are stored as BinaryFormatter bytes keyed by their Id, and each public
 * method locks the shared session so that calls run one at a time. Dispose closes the session,
 * then the instance, and then removes the folder.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Microsoft.Isam.Esent.Interop;
using Talnelio.Common.EcmExporter;
using JET_COLUMNDEF = Microsoft.Isam.Esent.Interop.JET_COLUMNDEF;
using JET_COLUMNID = Microsoft.Isam.Esent.Interop.JET_COLUMNID;
using JET_coltyp = Microsoft.Isam.Esent.Interop.JET_coltyp;
using JET_CP = Microsoft.Isam.Esent.Interop.JET_CP;
using JET_DBID = Microsoft.Isam.Esent.Interop.JET_DBID;
using JET_INSTANCE = Microsoft.Isam.Esent.Interop.JET_INSTANCE;
using JET_prep = Microsoft.Isam.Esent.Interop.JET_prep;
using JET_TABLEID = Microsoft.Isam.Esent.Interop.JET_TABLEID;
using MakeKeyGrbit = Microsoft.Isam.Esent.Interop.MakeKeyGrbit;
using OpenDatabaseGrbit = Microsoft.Isam.Esent.Interop.OpenDatabaseGrbit;
using OpenTableGrbit = Microsoft.Isam.Esent.Interop.OpenTableGrbit;
using SeekGrbit = Microsoft.Isam.Esent.Interop.SeekGrbit;
using Table = Microsoft.Isam.Esent.Interop.Table;
using Update = Microsoft.Isam.Esent.Interop.Update;

#endregion

namespace Talnelio.Common.EcmERoomExporter
{
    internal partial class Cache : IDisposable
    {
        const string INSTANCE_NAME = "eRoomExporterCacheInstance";
        const string DATABASE_NAME = "TalnelioeRoomExporter.db";
        const string DATABASE_FOLDER_NAME = "TzeRoomExporterTmpDB";
        
        const string USERS_TABLE_NAME = "Users";
        const string GROUPS_TABLE_NAME = "Groups";

        /// <summary>
        /// ESENT index key string: '+' makes the key column ascending, and the definition ends in
        /// two null characters. Its full length, nulls included, is passed to JetCreateIndex.
        /// </summary>
        const string INDEX_DEFINITION = "+key\0\0";

        Instance _instance;
        Session _session;
        /// <summary>
        /// Nil until GetDatabaseId attaches and opens the database; Dispose sets it back to Nil.
        /// </summary>
        JET_DBID _dbid = JET_DBID.Nil;
        /// <summary>
        /// Column ids captured when the tables are created in CreateDatabase, then used to set and
        /// read columns on every table opened later by name.
        /// </summary>
        JET_COLUMNID _usersKey;
        JET_COLUMNID _usersData;
        JET_COLUMNID _groupsKey;
        JET_COLUMNID _groupsData;
        JET_TABLEID _usersTableId;
        JET_TABLEID _groupsTableId;

        readonly string _databaseFolderName;
        readonly string _databaseName;
        DirectoryInfo _databaseDirectory;
        bool _disposed;


        public Cache()
        {
            // The process id prefix gives each running process its own folder, e.g.
            // 1234_TzeRoomExporterTmpDB under the temp path.
            _databaseFolderName = Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().Id + "_" + DATABASE_FOLDER_NAME);

            if (Directory.Exists(_databaseFolderName))
            {
                int i = 1;
                string tmpDatabaseFolder = _databaseFolderName;
                // A leftover folder at this path is deleted. If the delete throws, the path moves
                // to a numbered subfolder of the original folder (…\1, then …\2), and the loop
                // retries until it reaches a path that does not exist.
                while (Directory.Exists(_databaseFolderName))
                {
                    try
                    {
                        Directory.Delete(_databaseFolderName, true);
                    }
                    catch
                    {
                        _databaseFolderName = Path.Combine(tmpDatabaseFolder, (i++).ToString());
                    }
                }
            }

            // The database file lives inside the chosen folder, so Dispose can remove everything
            // by deleting this one directory.
            _databaseDirectory = Directory.CreateDirectory(_databaseFolderName);
            _databaseName = Path.Combine(_databaseFolderName, DATABASE_NAME);
            CreateDatabase();
        }

        void CreateDatabase()
        {
            _instance = new Instance(INSTANCE_NAME);
            // Log, system and temp files of the ESENT instance are all placed in the same folder
            // as the database. The parameters are set before Init, which must run before any
            // session can be opened.
            var instanceParameters = new InstanceParameters(_instance)
                                         {
                                             LogFileDirectory = _databaseFolderName,
                                             SystemDirectory = _databaseFolderName,
                                             TempDirectory = _databaseFolderName
                                         };
            _instance.Init();

            // This short-lived session only builds the schema and is disposed at the end of the
            // block; later work uses the separate session from GetSession.
            using (var session = new Session(_instance))
            {
                JET_DBID dbid;
                // OverwriteExisting replaces any database file already at the same path.
                Api.JetCreateDatabase(session, _databaseName, null, out dbid,
                                      CreateDatabaseGrbit.OverwriteExisting);

                // Both tables and their indexes are created in one transaction. If any call
                // throws, the transaction is disposed without Commit and rolled back, so no
                // partial schema is kept.
                using (var transaction = new Microsoft.Isam.Esent.Interop.Transaction(session))
                {
                    // Each table gets a Unicode text key column and a long binary data column for
                    // the serialized entity. The primary index on key makes a lookup by id a
                    // single seek, and it rejects a second row with the same key.
                    Api.JetCreateTable(session, dbid, USERS_TABLE_NAME, 16, 100, out _usersTableId);
                    var columndef = new JET_COLUMNDEF { coltyp = JET_coltyp.Text, cp = JET_CP.Unicode };
                    Api.JetAddColumn(session, _usersTableId, "key", columndef, null, 0, out _usersKey);
                    columndef = new JET_COLUMNDEF { coltyp = JET_coltyp.LongBinary, cp = JET_CP.Unicode };
                    Api.JetAddColumn(session, _usersTableId, "data", columndef, null, 0, out _usersData);
                    Api.JetCreateIndex(session, _usersTableId, "primaryUsers", CreateIndexGrbit.IndexPrimary, INDEX_DEFINITION, INDEX_DEFINITION.Length, 100);
                    // The table handle is closed once the schema is built; reads and writes reopen
                    // the table by name.
                    Api.JetCloseTable(session, _usersTableId);

                    Api.JetCreateTable(session, dbid, GROUPS_TABLE_NAME, 16, 100, out _groupsTableId);
                    columndef = new JET_COLUMNDEF { coltyp = JET_coltyp.Text, cp = JET_CP.Unicode };
                    Api.JetAddColumn(session, _groupsTableId, "key", columndef, null, 0, out _groupsKey);
                    columndef = new JET_COLUMNDEF { coltyp = JET_coltyp.LongBinary, cp = JET_CP.Unicode };
                    Api.JetAddColumn(session, _groupsTableId, "data", columndef, null, 0, out _groupsData);
                    Api.JetCreateIndex(session, _groupsTableId, "primaryGroups", CreateIndexGrbit.IndexPrimary, INDEX_DEFINITION, INDEX_DEFINITION.Length, 100);
                    Api.JetCloseTable(session, _groupsTableId);
                    // LazyFlush commits without waiting for the log to be written to disk.
                    transaction.Commit(CommitTransactionGrbit.LazyFlush);
                }
            }
        }

        /// <summary>
        /// Creates the instance only if it is null, and creates the session on the first call.
        /// Every later call returns the same Session object, which the public methods lock on.
        /// </summary>
        Session GetSession()
        {
            if (_instance == null)
            {
                _instance = new Instance(INSTANCE_NAME);
                _instance.Init();
            }
            if (_session == null)
            {
                _session = new Session(_instance);
            }
            return _session;
        }

        /// <summary>
        /// Attaches and opens the database file once, on the first call, and caches the id. The
        /// session from GetSession is the one that holds the database open.
        /// </summary>
        JET_DBID GetDatabaseId()
        {
            if (_dbid == JET_DBID.Nil)
            {
                var session = GetSession();
                Api.JetAttachDatabase(session, _databaseName, AttachDatabaseGrbit.None);
                Api.JetOpenDatabase(session, _databaseName, null, out _dbid, OpenDatabaseGrbit.None);
            }
            return _dbid;
        }

        /// <summary>
        /// Inserts one user row keyed by user.Id in Unicode, with the serialized user as its data.
        /// Because the key is the primary index, an id that is already present makes update.Save
        /// throw. The Update and the transaction are then disposed without saving or committing, so
        /// no row is written.
        /// </summary>
        public void AddUserToCache(User user)
        {
            var session = GetSession();
            // The lock makes cache calls on the shared session run one at a time, since every
            // caller uses that same session.
            lock (session)
            {
                var dbid = GetDatabaseId();
                using (var table = new Table(session, dbid, USERS_TABLE_NAME, OpenTableGrbit.None))
                {
                    using (var transaction = new Microsoft.Isam.Esent.Interop.Transaction(session))
                    {
                        using (var update = new Update(session, table, JET_prep.Insert))
                        {
                            Api.SetColumn(session, table, _usersKey, user.Id, Encoding.Unicode);
                            byte[] data = GetData(user);
                            Api.SetColumn(session, table, _usersData, data);
                            update.Save();
                        }
                        transaction.Commit(CommitTransactionGrbit.LazyFlush);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the user stored under id, or null when no row matches or when the seek or the
        /// deserialization throws.
        /// </summary>
        public User GetUserFromCache(string id)
        {
            var session = GetSession();
            lock (session)
            {
                var dbid = GetDatabaseId();
                using (var table = new Table(session, dbid, USERS_TABLE_NAME, OpenTableGrbit.ReadOnly))
                {
                    // A null index name selects the primary index, so the key built next is
                    // matched against the key column.
                    Api.JetSetCurrentIndex(session, table, null);
                    // NewKey starts a fresh search key from id, encoded as Unicode like the stored
                    // key.
                    Api.MakeKey(session, table, id, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    try
                    {
                        if (Api.TrySeek(session, table, SeekGrbit.SeekEQ))
                        {
                            return FromData<User>(Api.RetrieveColumn(session, table, _usersData));
                        }
                        return null;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddUserToCache but writes to the Groups table with its column ids; a
        /// duplicate group.Id also throws on save.
        /// </summary>
        public void AddGroupToCache(Group group)
        {
            var session = GetSession();
            lock (session)
            {
                var dbid = GetDatabaseId();
                using (var table = new Table(session, dbid, GROUPS_TABLE_NAME, OpenTableGrbit.None))
                {
                    using (var transaction = new Microsoft.Isam.Esent.Interop.Transaction(session))
                    {
                        using (var update = new Update(session, table, JET_prep.Insert))
                        {
                            Api.SetColumn(session, table, _groupsKey, group.Id, Encoding.Unicode);
                            byte[] data = GetData(group);
                            Api.SetColumn(session, table, _groupsData, data);
                            update.Save();
                        }
                        transaction.Commit(CommitTransactionGrbit.LazyFlush);
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as GetUserFromCache, run against Groups. A missing id, a failed seek, or a
        /// stored object that is not a Group all yield null; the last case fails on the cast in
        /// FromData.
        /// </summary>
        public Group GetGroupFromCache(string id)
        {
            var session = GetSession();
            lock (session)
            {
                var dbid = GetDatabaseId();
                using (var table = new Table(session, dbid, GROUPS_TABLE_NAME, OpenTableGrbit.ReadOnly))
                {
                    Api.JetSetCurrentIndex(session, table, null);
                    Api.MakeKey(session, table, id, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    try
                    {
                        if (Api.TrySeek(session, table, SeekGrbit.SeekEQ))
                        {
                            return FromData<Group>(Api.RetrieveColumn(session, table, _groupsData));
                        }
                        return null;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes a SecurityEntity with BinaryFormatter into the byte array stored in the data
        /// column; FromData reverses it.
        /// </summary>
        static byte[] GetData(SecurityEntity entity)
        {
            var binaryFormatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                binaryFormatter.Serialize(stream, entity);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes bytes written by GetData and casts them to T; a stored object of another
        /// type throws InvalidCastException.
        /// </summary>
        static T FromData<T>(byte[] data) where T : SecurityEntity
        {
            var binaryFormatter = new BinaryFormatter();
            using (var stream = new MemoryStream(data))
            {
                return (T)binaryFormatter.Deserialize(stream);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Runs once: _disposed makes any repeat call return at once. The session is disposed
        /// before the instance that owns it, and the folder is deleted last, after the instance is
        /// shut down. Any error from the delete is swallowed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _dbid = JET_DBID.Nil;
            if (_session != null)
            {
                _session.Dispose();
                _session = null;
            }
            if (_instance != null)
            {
                _instance.Dispose();
                _instance = null;
            }

            _disposed = true;
            try
            {
                _databaseDirectory.Delete(true);
            }
            catch
            {
            }
        }
        #endregion
    }
}
